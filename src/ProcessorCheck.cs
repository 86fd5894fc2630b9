/*
 * Finds the CPU generation as a string in ProcessorGen. ExecuteExeSimple fills sSilentMessage from
 * wmic filtered through findstr, or, when that prints nothing, from the registry name string and
 * then the WMI Win32_Processor class. The constructor keeps the last non-empty line. It sends
 * names containing sCoreID to the dash-number parser and names containing sXeonID to a substring
 * table. ExitCode is 1 on success and -1 otherwise. ConfigFile parses ProcessorGen as an int, so a
 * null generation makes that call throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using Microsoft.Win32;

namespace FWDetect_TGL
{
    class ProcessorCheck
    {
        private string m_exePath = string.Empty;
        string sSilentMessage;

        string sLogTitle = string.Empty;
        bool bCreateLogFile = false;

        readonly string gLabelMain = "Processor Name: ";
        readonly string sError = "Error";

        /// <summary>
        /// These substrings are compared against upper-cased names; for example, a name containing
        /// "W-1085" matches sXeonTenth and gives "10".
        /// </summary>
        readonly string sCoreID = "CORE";
        readonly string sXeonID = "XEON";
        readonly string sXeonSeventh = "E3-1";
        readonly string sXeonNinthTwentyOne = "E-21";
        readonly string sXeonNinthTwentyTwo = "E-22";
        readonly string sXeonTenth = "W-10";
        readonly string sXeonEleventh = "W-11";
        
        readonly string sGenSeven = "7";
        readonly string sGenEight = "8";
        readonly string sGenNine = "9";
        readonly string sGenTen = "10";
        readonly string sGenEleven = "11";

        readonly int iError = -1;

        public int ExitCode
        {
            get;
            set;
        }

        public string ProcessorGen
        {
            get;
            set;
        }

        public string ProcessorName
        {
            get;
            set;
        }

        public ProcessorCheck(string LogTitle = "", bool createLogFile = false)
        {
            sLogTitle = LogTitle;
            bCreateLogFile = createLogFile;

            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ExecuteExeSimple();

            string[] temp = new string[0];
            string Response = "";

            try
            {
                // If nothing was captured, the buffer is null and Split throws, so the catch sets
                // -1 and ProcessorGen stays null.
                temp = sSilentMessage.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (String s in temp)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        // The last line wins, trimmed.
                        Response = s.Trim();
                    }
                }

                if (!string.IsNullOrEmpty(Response))
                {
                    // The sCoreID test runs first, so a name containing both tokens goes to the
                    // dash-number parser.
                    if (Response.ToUpper().Contains(sCoreID))
                    {
                        ProcessorCheckISeries(Response);
                    }
                    else if (Response.ToUpper().Contains(sXeonID))
                    {
                        ProcessorCheckXEONSeries(Response);
                    }
                    else
                    {
                        ExitCode = iError;
                    }
                }
                else
                {
                    ExitCode = iError;
                }
            }
            catch (Exception ex)
            {
                LogWriter logger = new LogWriter(ex.Message + "Test G", sLogTitle, bCreateLogFile);
                ExitCode = iError;
            }
        }

        public void ProcessorCheckISeries(string sProcessor)
        {
            // Example: a name ending in "i7-10700" splits into a part before the dash and "10700";
            // the first digit is "1", so two characters are kept, giving "10". "i5-8250U" gives
            // "8". A name with no '-' makes temp[1] throw, which the constructor's catch turns
            // into -1.
            string[] temp = sProcessor.Split(new char[] { '-' });
            sProcessor = temp[1];

            string Code = sProcessor.Substring(0, 1);

            if (Code.Equals("1"))
            {
                Code = sProcessor.Substring(0, 2);
            }

            ProcessorGen = Code;
            ExitCode = 1;
        }

        public void ProcessorCheckXEONSeries(string sProcessor)
        {
            // The substrings are tested in order and the first hit wins. No match sets -1 and
            // leaves ProcessorGen null.
            if (sProcessor.ToUpper().Contains(sXeonSeventh))
            {
                ProcessorGen = sGenSeven;
            }
            else if (sProcessor.ToUpper().Contains(sXeonNinthTwentyOne) || sProcessor.ToUpper().Contains(sXeonNinthTwentyTwo))
            {
                ProcessorGen = sGenNine;
            }
            else if (sProcessor.ToUpper().Contains(sXeonTenth))
            {
                ProcessorGen = sGenTen;
            }
            else if (sProcessor.ToUpper().Contains(sXeonEleventh))
            {
                ProcessorGen = sGenEleven;
            }
            else
            {
                ExitCode = iError;
                return;
            }

            ExitCode = 1;
        }

        private int ExecuteExeSimple()
        {
            int iReturn = 0;
            Process Proc = new Process();

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/C wmic cpu get name | findstr Intel(R)",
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

                // EndOfStream waits until output arrives or the stream closes, so true here means
                // cmd printed nothing, for example because findstr matched no line.
                if (Proc.StandardOutput.EndOfStream)
                {
                    // Registry.GetValue returns null when the key or value is missing, and
                    // Convert.ToString turns null into "", which leads to the WMI query.
                    string sName = Convert.ToString(Registry.GetValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\SYSTEM\\CentralProcessor\\0", "ProcessorNameString", null));

                    if (sName.Trim() == "")
                    {
                        SelectQuery query = new SelectQuery("Win32_Processor");
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                        using (ManagementObjectCollection Processors = searcher.Get())
                        {
                            // With several processor objects, the name of the last one is kept.
                            foreach (ManagementObject mObject in Processors)
                            {
                                sName = (string)mObject["Name"];
                            }
                        }
                    }

                    // Assigns rather than appends, so the constructor sees just this one name.
                    sSilentMessage = sName;
                }
                else
                {
                    while (!Proc.StandardOutput.EndOfStream)
                    {
                        string line = Proc.StandardOutput.ReadLine();
                        sSilentMessage = sSilentMessage + Environment.NewLine + line;
                    }
                }

                Proc.WaitForExit();
                // The constructor ignores this exit code.
                iReturn = Proc.ExitCode;
            }
            catch (Exception ex)
            {
                LogWriter logger = new LogWriter(ex.Message + "Test H", sLogTitle, bCreateLogFile);
                // ProcessorName is set only here, so successful runs leave it null.
                ProcessorName = gLabelMain + sError;
            }

            Proc.Close();

            return iReturn;
        }
    }
}
