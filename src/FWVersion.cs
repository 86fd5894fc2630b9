/*
 * Parses a dotted four-part version string into integer Major, Minor, Hotfix and Build. ReturnCode
 * tells whether parsing succeeded, and ErrorMessage names the failing part. A wrong part count is
 * logged through LogWriter, while a non-numeric part is printed to the console instead.
 */
using System;

namespace FWDetect_TGL
{
    public class FWVersion
    {
        /// <summary>
        /// The exact number of dot-separated parts required, so "1.2.3" and "1.2.3.4.5" are
        /// rejected before any parsing.
        /// </summary>
        int iTokenCount = 4;

        public int Major
        {
            get;
        }

        public int Minor
        {
            get;
        }

        public int Hotfix
        {
            get;
        }

        public int Build
        {
            get;
        }

        public bool ReturnCode
        {
            get;
        }

        public string ErrorMessage
        {
            get;
        }

        public FWVersion(string sVersion, string sLogTitle = "", bool createLogFile = false)
        {
            // A null input makes Split throw. An empty string yields one part and fails the count
            // check.
            string[] sVersions = sVersion.Split('.');
            int iFailed = 0;

            if (sVersions.Length == iTokenCount)
            {
                // Parts are parsed left to right, and the loop stops at the first failure, so
                // earlier fields keep their values and later ones stay 0. For example, "16.x.25.1"
                // sets Major to 16, fails at index 1, and leaves Minor, Hotfix and Build at 0.
                for (int iTokenIndex = 0; iTokenIndex <= (iTokenCount - 1); iTokenIndex++)
                {
                    int v;
                    // TryParse with default styles accepts surrounding spaces and a leading sign,
                    // so " -1" parses; a value outside the int range fails like text.
                    if (int.TryParse(sVersions[iTokenIndex], out v))
                    {
                        switch (iTokenIndex)
                        {
                            case 0:
                                Major = v;
                                ReturnCode = true;
                                break;
                            case 1:
                                Minor = v;
                                ReturnCode = true;
                                break;
                            case 2:
                                Hotfix = v;
                                ReturnCode = true;
                                break;
                            case 3:
                                Build = v;
                                ReturnCode = true;
                                break;
                            default:
                                ReturnCode = true;
                                break;
                        }
                    }
                    else
                    {
                        iFailed = iTokenIndex;
                        ErrorMessage = "\nIncorrect or missing paramaters.";
                        ReturnCode = false;
                        break;
                    }
                }

                // ReturnCode stays true only when all four parts parsed. On failure, iFailed
                // selects a specific message that replaces the generic text set inside the loop.
                if (!ReturnCode)
                {
                    switch (iFailed)
                    {
                        case 0:
                            ErrorMessage = "\nInvalid FW format! Please check major version.";
                            Console.WriteLine("\nInvalid FW format! Please check major version.");
                            ReturnCode = false;
                            break;
                        case 1:
                            ErrorMessage = "\nInvalid FW format! Please check minor version.";
                            Console.WriteLine("\nInvalid FW format! Please check minor version.");
                            ReturnCode = false;
                            break;
                        case 2:
                            ErrorMessage = "\nInvalid FW format! Please check hotfix version.";
                            Console.WriteLine("\nInvalid FW format! Please check hotfix version.");
                            ReturnCode = false;
                            break;
                        case 3:
                            ErrorMessage = "\nInvalid FW format! Please check build version.";
                            Console.WriteLine("\nInvalid FW format! Please check build version.");
                            ReturnCode = false;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Only this branch writes to the log, and with the default createLogFile of false,
                // LogWriter writes nothing.
                ErrorMessage = "\nIncorrect or missing paramaters.";
                ReturnCode = false;
                LogWriter logger = new LogWriter(ErrorMessage, sLogTitle, createLogFile);
            }
        }
    }
}
