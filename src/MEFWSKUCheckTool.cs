/*
 * Finds the firmware SKU from a digit on the "FW Status Register3" line printed by the configured
 * tool run with "-fwsts". ExitCode becomes 2 for Consumer, 3 for Corporate, 1 for unknown and -1
 * on error, and MainLabel holds "MEFW SKU: " plus the result. The detection tool runs first,
 * before checkRequiredFiles builds a ConfigFile that looks for an XML report named after that
 * tool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FWDetect_TGL
{
    public class MEFWSKUCheckTool
    {
        /// <summary>
        /// Both runs append to this one buffer, so the register line is searched in their combined
        /// output.
        /// </summary>
        string sSilentMessage;
        string meInfo;

        readonly string gLabelMain = "MEFW SKU: ";
        readonly string sConsumer = "Consumer";
        readonly string sCorporate = "Corporate";
        readonly string sUnknown = "Unknown";
        readonly string sError = "Error";

        readonly int iConsumer = 2;
        readonly int iCorporate = 3;
        readonly int iUnknown = 1;
        readonly int iError = -1;

        readonly string sRegister = "FW Status Register3";

        private string m_exePath = string.Empty;

        public string MainLabel
        {
            get;
            set;
        }

        public int ExitCode
        {
            get;
            set;
        }

        public MEFWSKUCheckTool()
        {
            // Neither the output nor the return value is checked here. If the tool is absent,
            // Start throws inside ExecuteExeSimple, which logs and sets the error label, and
            // construction continues.
            ExecuteExeSimple("CSME-Version-Detection-Tool-console.exe", "");

            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Starts at unknown (1). checkRequiredFiles lowers it to -1 when the tool file is
            // missing.
            ExitCode = iUnknown;
            string SKUQuery = "";
            string SKU = "";

            if (checkRequiredFiles())
            {
                ExecuteExeSimple(meInfo, "-fwsts");
                string[] temp = new string[0];

                try
                {
                    temp = sSilentMessage.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (String s in temp)
                    {
                        // The match ignores case, but the removal does not, and the last matching
                        // line wins.
                        if (s.ToLower().Contains(sRegister.ToLower()))
                        {
                            SKUQuery = s.Replace(sRegister, "").Trim();
                        }
                    }

                    // For example, a value of "0xAB0C0D3E" keeps all ten characters, and
                    // Substring(8, 1) takes "3", giving Corporate. An empty result shorter than
                    // nine characters makes Substring throw, and the catch then sets -1.
                    SKUQuery = System.Text.RegularExpressions.Regex.Replace(SKUQuery, "[^0-9a-zA-Z]+", "");
                    SKUQuery = SKUQuery.Trim();

                    switch (SKUQuery.Substring(8, 1))
                    {
                        case "2":
                            SKU = sConsumer;
                            ExitCode = iConsumer;
                            break;
                        case "3":
                            SKU = sCorporate;
                            ExitCode = iCorporate;
                            break;
                        default:
                            SKU = sUnknown;
                            ExitCode = iUnknown;
                            break;
                    }

                    MainLabel = gLabelMain + SKU;
                }
                catch (System.Exception ex)
                {
                    // This uses LogWriter's defaults, so it always writes FwDetectLogFile.txt.
                    LogWriter logger = new LogWriter(ex.Message + "Test C");
                    MainLabel = gLabelMain + sError;
                    ExitCode = iError;
                }
            }
            else
            {
                // ExitCode was already set to -1 inside checkRequiredFiles.
                MainLabel = gLabelMain + sError;
            }
        }

        /// <summary>
        /// Standard output is read to its end before WaitForExit. Both callers discard the returned
        /// exit code.
        /// </summary>
        private int ExecuteExeSimple(string sName, string sParams)
        {
            int iReturn = 0;
            Process Proc = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = sName,
                Arguments = sParams,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = Directory.GetCurrentDirectory(),
                RedirectStandardOutput = true
            };

            //set the Proc to use the startInfo we defined
            Proc.EnableRaisingEvents = true;
            Proc.StartInfo = startInfo;

            try
            {
                Proc.Start();

                while (!Proc.StandardOutput.EndOfStream)
                {
                    string line = Proc.StandardOutput.ReadLine();
                    sSilentMessage = sSilentMessage + Environment.NewLine + line;
                }

                Proc.WaitForExit();
                iReturn = Proc.ExitCode;
            }
            catch (System.Exception ex)
            {
                // Default title and createLogFile true, as in the constructor's catch.
                LogWriter logger = new LogWriter(ex.Message + "Test D");
                MainLabel = gLabelMain + sError;
            }

            Proc.Close();

            return iReturn;
        }

        /// <summary>
        /// The tool is looked up in the current directory, not the executable's directory.
        /// </summary>
        public bool checkRequiredFiles()
        {
            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            bool bExists = false;

            // Building ConfigFile can delete the detection report it reads, or run ProcessorCheck
            // when there is none.
            ConfigFile config = new ConfigFile(m_exePath + "\\fwdetect_Config.ini");

            // Stored so the constructor runs the same path whose existence was checked here.
            meInfo = config.MEInfo;

            // An empty MEInfo leaves only the directory plus a backslash, which File.Exists
            // reports as false.
            string FilePath = Directory.GetCurrentDirectory() + "\\" + config.MEInfo;

            if (File.Exists(FilePath))
            {
                bExists = true;
            }
            else
            {
                bExists = false;
            }

            if (!bExists)
            {
                ExitCode = iError;
                LogWriter logger = new LogWriter("The system cannot find the MEFWInfo64.exe/MEFWInfo64.exe executable file.");
            }

            return bExists;
        }
    }
}
