/*
 * Reads the command-line arguments into a firmware version, a firmware type and an optional log
 * file name, and exposes them through read-only properties; all of the work happens in the
 * constructor. The tags are read at fixed positions: /fw at index 0, /fwcode at index 2 and
 * /logfile at index 4, each followed by its value. The constructor then validates the version
 * string through FWVersion and prints the usage text when validation fails. It records a result
 * code and a validity flag, and Program.Main checks both before comparing versions.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Reflection;

namespace FWDetect_TGL
{
    public class ParseVersion
    {
        /// <summary>
        /// These local result codes have the same values as the GlobalVar ones, and the constructor
        /// uses them instead.
        /// </summary>
        int APPLICABLE = 0;
        int NOT_APPLICABLE = 1;
        int INVALID_PARAMETER = 723;


        public ParseVersion(string[] args) {

            // These are the argument indexes where the three tags are expected; each tag's value
            // sits at the next index.
            int iFWTag = 0;
            int iFWCodeTag = 2;
            int iLogFileTag = 4;

            bool versionisvalid = false;
            // iResult keeps only the last assignment made in the loop, so an earlier failure is
            // overwritten when a later tag parses successfully.
            int iResult = NOT_APPLICABLE;
            string sFWVersion = string.Empty;
            string FWCode = string.Empty;
            // Arguments are parsed only when there are 4 to 6 of them; any other count goes
            // straight to validation with an empty version string.
            int iParamCountWithLogFile = GlobalVar.MAX_FWDETECT_PARAM_COUNT;
            // CreateLogFile starts false, so it becomes true only when a complete /logfile pair is
            // parsed.
            CreateLogFile = false;
            if ((args.Length > 3) && (args.Length <= iParamCountWithLogFile))
            {
                //loop to all tokens to parse parameters
                for (int i = 0; i < args.Length; i++)
                {
                    if (i == iFWTag)
                    {
                        if (!String.IsNullOrEmpty(args[i]))
                        {
                            // The tag match ignores case, so /FW and /fw are both accepted.
                            if (args[i].ToLower() == "/fw")
                            {
                                i++;
                                if (i < args.Length)
                                {
                                    if (!String.IsNullOrEmpty(args[i]))
                                    {
                                        // The version is kept locally for validation below and in
                                        // FWVersionParsed, which Program.Main passes on to
                                        // FWVersion.
                                        sFWVersion = args[i];
                                        FWVersionParsed = sFWVersion;
                                        iResult = APPLICABLE;
                                    }
                                    else
                                    {
                                        iResult = NOT_APPLICABLE;
                                    }
                                }
                            }
                            else
                            {
                                iResult = NOT_APPLICABLE;
                                versionisvalid = false;
                            }
                        }
                        else
                        {
                            versionisvalid = false;
                            iResult = NOT_APPLICABLE;
                        }
                    }
                    else if (i == iFWCodeTag) {
                        if (!String.IsNullOrEmpty(args[i]))
                        {
                            if (args[i].ToLower() == "/fwcode")
                            {
                                i++;
                                if (i < args.Length)
                                {
                                    if (!string.IsNullOrEmpty(args[i]))
                                    {
                                        FWCode = args[i];
                                        // FWType becomes GlobalVar.FWType in Program.Main, where
                                        // it names the firmware in log messages and is passed to
                                        // MEFWVersionCheck.
                                        FWType = FWCode;
                                        versionisvalid = true;
                                        iResult = APPLICABLE;
                                    }
                                    else
                                    {
                                        iResult = NOT_APPLICABLE;
                                    }
                                }
                            }
                            else
                            {
                                iResult = NOT_APPLICABLE;
                                versionisvalid = false;
                            }
                        }
                        else
                        {
                            versionisvalid = false;
                            iResult = NOT_APPLICABLE;
                        }

                    }
                    else if (i == iLogFileTag)
                    {
                        // The /logfile pair is optional. When present at index 4, its value at
                        // index 5 becomes LogFileName and turns on CreateLogFile; otherwise a
                        // message is printed and iResult becomes NOT_APPLICABLE.
                        if (args[i].ToLower() == "/logfile")
                        {
                            i++;
                            if (!(i < args.Length))
                            {
                                Console.WriteLine("invalid logfile command");
                                iResult = NOT_APPLICABLE;
                            }
                            else if (!String.IsNullOrEmpty(args[i]))
                            {
                                LogFileName = args[i];
                                CreateLogFile = true;
                                iResult = APPLICABLE;
                            }
                            else
                            {
                                Console.WriteLine("invalid logfile command");
                                iResult = NOT_APPLICABLE;
                            }
                        }
                        else
                        {
                            Console.WriteLine("invalid logfile command");
                            iResult = NOT_APPLICABLE;
                        }
                    }
                    else
                    {
                        iResult = NOT_APPLICABLE;
                    }
                }
            }
            else
            {
                Console.WriteLine("Incorrect or missing paramaters.");
                iResult = NOT_APPLICABLE;
            }
            // This replaces the flag set in the loop, so the final validity depends only on
            // whether FWVersion accepts the version string, not on the tags.
            versionisvalid = this.ValidateVersion(sFWVersion);

            if (!versionisvalid)
            {
                // The usage text shows the executable's file name and file version, both read from
                // the running assembly.
                String sExeName = Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase);
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                String version = myFileVersionInfo.FileVersion;

                Console.WriteLine("\nIntel" + FWCode + " FW Version  Detection Utility " + version + "\nEvritra Confidential\nCOPYRIGHT EVRITRA 2020 ALL RIGHTS RESERVED " +
                                    "\n[Usage]\n\n\t" + sExeName + " /fw <New FW version> /fwcode <FW Type> /logfile <Log File name>" +
                                    "\n\nPerforms checking if the current FW version for the target device is less than the input FW version." +
                                    "\nReturns 0 if less than, else it will return non-zero values.\n" +
                                    "\nParameters:" +
                                    "\n<New FW version>: This is the newly released FW to be deployed by TVSU." +
                                    "\n<FW Type>: This is the FW type that user wants to check." +
                                    "\n<Log File name>: File name of log file. \"/logfile <Log File name>\" is optional.\n"
                               );
                // INVALID_PARAMETER makes Program.Main return that code instead of comparing
                // versions.
                iResult = INVALID_PARAMETER;
            }

            // ReturnCodeLog holds the loop result, or INVALID_PARAMETER when validation failed,
            // and ReturnCode holds the validation flag. Program.Main compares versions only when
            // they are APPLICABLE and true.
            ReturnCodeLog = iResult;
            ReturnCode = versionisvalid;
        }

        /// <summary>
        /// Builds a temporary FWVersion with no log file and returns its ReturnCode as the validity
        /// of sVersion.
        /// </summary>
        public bool ValidateVersion(string sVersion)
        {
            FWVersion fwCheckValidVer = new FWVersion(sVersion, "", false);

            return fwCheckValidVer.ReturnCode;
        }


        // properties
        public string FWVersionParsed
        {
            // These properties have only getters, so they can be set only in the constructor and
            // stay fixed afterwards.
            get;
        }

        /// <summary>
        /// LogFileName stays null when no /logfile pair is given.
        /// </summary>
        public string LogFileName
        {
            get;
        }
        public string FWType
        {
            get;
        }

        public bool CreateLogFile
        {
            get;
        }

        public int ReturnCodeLog
        {
            get;
        }

        public bool ReturnCode
        {
            get;
        }
    }
}
