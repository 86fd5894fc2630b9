/*
 * Reads a firmware version by running the configured tool with "-feat" and a label chosen by
 * FWType, matched case-insensitively against "ME", "TBT" or "ISHC". The matching output line is
 * reduced to digits and dots in MEInfoVersion. ExitCode is 1 on success, and 0 when nothing is
 * found, the tool is missing or parsing throws. It is 723 for any other type. The constructor's
 * ConfigFile supplies the executable to run, while checkRequiredFiles builds its own ConfigFile to
 * test that the file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FWDetect_TGL
{
    public class MEFWVersionCheck
    {
        string sSilentMessage;

        readonly string gLabelMain = "MEFW Version: ";
        readonly string sError = "Error";
        readonly int iError = 0;

        /// <summary>
        /// Though readonly, it can be assigned in the constructor, as C# allows.
        /// </summary>
        readonly string sVersionLabel = "";
        readonly int INVALID_PARAMETER = 723;
        private string m_exePath = string.Empty;
        string sLogTitle = string.Empty;
        bool bCreateLogFile = false;
        string sFWType = string.Empty;
        

        public string MEInfoVersion
        {
            get;
            set;
        }

        public int ExitCode
        {
            get;
            set;
        }

        public MEFWVersionCheck(string LogTitle = "", bool createLogFile = false, string FWType = "")
        {
            sLogTitle = LogTitle;
            bCreateLogFile = createLogFile;
            sFWType = FWType;

            // The upper-cased comparison makes "tbt" select "TBT FW Version". Any other text,
            // including the default "", leaves the label empty and ends with 723.
            if (sFWType.ToUpper() == "ME")
            {
                sVersionLabel = "FW Version";
            }
            else if(sFWType.ToUpper() == "TBT")
            {
                sVersionLabel = "TBT FW Version";
            }
            else if (sFWType.ToUpper() == "ISHC")
            {
                sVersionLabel = "ISHC FW Version";
            }
            else
            {
                sVersionLabel = "";
            }

            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            ExitCode = 0;
            // Built before the label check, so ConfigFile's side effects (deleting the report or
            // running ProcessorCheck) happen even for an invalid type.
            ConfigFile config = new ConfigFile(m_exePath + "\\fwdetect_Config.ini");
            string CurrentVersion = "";

            if (!string.IsNullOrEmpty(sVersionLabel))
            {
                if (checkRequiredFiles())
                {
                    // The label is wrapped in quotes because it contains spaces, giving for
                    // example -feat "FW Version".
                    ExecuteExeSimple(config.MEInfo, "-feat \"" + sVersionLabel + "\"");
                    string[] temp = new string[0];

                    try
                    {
                        temp = sSilentMessage.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (String s in temp)
                        {
                            // The match ignores case, but the removal does not, and the last
                            // matching line wins.
                            if (s.ToLower().Contains(sVersionLabel.ToLower()))
                            {
                                CurrentVersion = s.Replace(sVersionLabel, "").Trim();
                            }
                        }

                        // For example, "TBT FW Version: 56.0" loses its label to ": 56.0", and the
                        // regex leaves "56.0".
                        CurrentVersion = System.Text.RegularExpressions.Regex.Replace(CurrentVersion, "[^0-9.]+", "");
                        CurrentVersion = CurrentVersion.Trim();
                        MEInfoVersion = CurrentVersion;

                        // A line without digits, or no matching line, leaves "" and gives 0.
                        ExitCode = string.IsNullOrEmpty(CurrentVersion) ? iError : 1;
                    }
                    catch (System.Exception ex)
                    {
                        LogWriter logger = new LogWriter(ex.Message + "Test E", sLogTitle, bCreateLogFile);
                        ExitCode = iError;
                    }
                }
                else
                {
                    ExitCode = iError;
                    // This placeholder distinguishes a missing tool from an empty result, even
                    // though both give ExitCode 0.
                    MEInfoVersion = "0.0.0.0";
                }
            }
            else
            {
                // MEInfoVersion stays null on this path.
                ExitCode = INVALID_PARAMETER;
            }

            
        }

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
                LogWriter logger = new LogWriter(ex.Message + "Test F", sLogTitle, bCreateLogFile);
                // With nothing read, the constructor's Split then throws, so this label remains
                // while ExitCode becomes 0.
                MEInfoVersion = gLabelMain + sError;
            }

            Proc.Close();

            return iReturn;
        }

        public bool checkRequiredFiles()
        {
            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            bool bExists = false;

            ConfigFile config = new ConfigFile(m_exePath + "\\fwdetect_Config.ini");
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
                // Unlike MEFWSKUCheckTool, this log follows the caller's title and flag.
                LogWriter logger = new LogWriter("The system cannot find the MEFWInfo64.exe/MEFWInfo64.exe executable file.", sLogTitle, bCreateLogFile);
            }

            return bExists;
        }
    }
}
