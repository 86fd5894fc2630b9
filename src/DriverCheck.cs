/*
 * Runs driverquery through cmd, keeps only lines that findstr matches, and reduces the "Module
 * Name" line to letters and digits in ModuleName. The constructor does all the work. It checks for
 * driverquery.exe at a fixed System32 path, calls ExecuteExeSimple to fill sSilentMessage, and
 * then parses it. ExitCode is 1 on success, 0x2001 if parsing throws and 0x1e if the executable is
 * absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FWDetect_TGL
{
    public class DriverCheck
    {
        private string m_exePath = string.Empty;
        /// <summary>
        /// Collects the child's output. It starts null, and each line is added after a newline.
        /// </summary>
        string sSilentMessage;

        string sLogTitle = string.Empty;
        bool bCreateLogFile = false;

        readonly string gLabelMain = "Module Name: ";
        readonly string sError = "Error";
        readonly string sModuleName = "Module Name";
        readonly int iError = 0x2001;
        readonly int driverQueryErr = 0x1e;

        public string ModuleName
        {
            get;
            set;
        }

        public DriverCheck(string LogTitle = "", bool createLogFile = false)
        {
            sLogTitle = LogTitle;
            bCreateLogFile = createLogFile;

            m_exePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string toFind = "C:\\Windows\\System32\\driverquery.exe";

            // Only this exact path is tested; the command itself resolves driverquery through cmd.
            if (System.IO.File.Exists(toFind))
            {
                ExecuteExeSimple();
                string[] temp = new string[0];
                string sModuleNameCorrected = "";

                try
                {
                    // With no output, sSilentMessage is still null and Split throws, which ends in
                    // the catch with 0x2001. Splitting on '\r' and '\n' with RemoveEmptyEntries
                    // drops the blanks that CRLF and the leading newline produce.
                    temp = sSilentMessage.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (String s in temp)
                    {
                        // The match ignores case, but Replace does not, so the label is removed
                        // only when spelled exactly "Module Name". The last matching line wins;
                        // with no match the name stays "".
                        if (s.ToLower().Contains(sModuleName.ToLower()))
                        {
                            sModuleNameCorrected = s.Replace(sModuleName, "").Trim();
                        }
                    }

                    // For example, "Module Name:  ABC_x64" loses its label, then the regex strips
                    // ':', spaces and '_', giving "ABCx64".
                    sModuleNameCorrected = System.Text.RegularExpressions.Regex.Replace(sModuleNameCorrected, "[^0-9a-zA-Z]+", "");
                    sModuleNameCorrected = sModuleNameCorrected.Trim();

                    ModuleName = sModuleNameCorrected;
                    // Set to 1 even when no line matched and ModuleName is empty.
                    ExitCode = 1;
                }
                catch (System.Exception ex)
                {
                    LogWriter logger = new LogWriter(ex.Message + "Test A", sLogTitle, bCreateLogFile);
                    ExitCode = iError;
                    System.Console.WriteLine("Test A");
                }

            }
            else
            {
                //specific driver query is not existing
                // and file name may be changed.
                ExitCode = driverQueryErr;
            }

        }

        public int ExitCode
        {
            get;
            set;
        }

        /// <summary>
        /// Standard output is read to its end before WaitForExit, so a full pipe cannot stall the
        /// wait. The constructor ignores the returned cmd exit code.
        /// </summary>
        private int ExecuteExeSimple()
        {
            int iReturn = 0;
            Process Proc = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/C driverquery /fo list | findstr MEIx64",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = Directory.GetCurrentDirectory(),
                RedirectStandardOutput = true,
                RedirectStandardError = true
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
                // If the start fails, the buffer stays null and the constructor's Split throws, so
                // this label remains alongside ExitCode 0x2001.
                LogWriter logger = new LogWriter(ex.Message + "Test B", sLogTitle, bCreateLogFile);
                ModuleName = gLabelMain + sError;
            }

            Proc.Close();

            return iReturn;
        }
    }
}
