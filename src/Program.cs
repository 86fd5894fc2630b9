/*
 * Decides whether a released firmware version applies to this system, returning 0 when it is newer
 * than the installed version and a non-zero code otherwise. Main checks the argument layout, then
 * the driver, then the power state, then the SKU, and stops with that step's code at the first one
 * that fails. Only after that does it parse the arguments with ParseVersion, copy the log settings
 * into GlobalVar, and read the system version through MEFWVersionCheck. Both versions then go to
 * CompareVersion, whose LogWriter calls read those GlobalVar settings, so the settings must be
 * filled in first.
 */
using System;
using System.Windows.Forms;

namespace FWDetect_TGL
{
    class Program
    {

        /// <summary>
        /// Checks for the proper number of arguments passed and the tags used.
        /// Checks that the driver is installed and that the power state allows the update.
        /// Performs SKU check first by calling the ParseSKU
        /// class to get the SKU type, then the MEFWSKUCheckTool.
        /// Parses the version string using the ParseVersion class. 
        /// It will initialize variables using MEFWVersionCheck
        /// call compare to compares the version values 
        /// of the system the latest version.
        /// 
        /// Returns 0 if the supplied update version is greater than the
        /// system version, 1 if it is equal or lower, and other
        /// non-zero values when there is an error.
        /// </summary>
        static int Main(string[] args)
        {
            String meFWInfo;
            // iRetVal starts as NOT_APPLICABLE, and Main also returns that value if CompareVersion
            // throws.
            int iRetVal = GlobalVar.NOT_APPLICABLE;

            // Only exactly 4 or 6 arguments are accepted here, although ParseVersion alone would
            // also take 5.
            if ((args.Length != GlobalVar.MIN_FWDETECT_PARAM_COUNT) && (args.Length != GlobalVar.MAX_FWDETECT_PARAM_COUNT)) {
                return GlobalVar.INVALID_PARAMETER;    
            }
            else 
            {
                // With 6 arguments only the tag at index 4 is checked here, while with 4 the tags
                // at indexes 0 and 2 are checked. Upper-casing the argument lets any letter case
                // match the upper-case GlobalVar tags.
                if (args.Length == GlobalVar.MAX_FWDETECT_PARAM_COUNT) {
                    if (args[4].ToUpper().CompareTo(GlobalVar.LOGFILE_TAG) != 0)
                    {
                        return GlobalVar.INVALID_PARAMETER;
                    }

                } else {
                    if (args[0].ToUpper().CompareTo(GlobalVar.FW_TAG) != 0 || args[2].ToUpper().CompareTo(GlobalVar.FWCODE_TAG) != 0)
                    {
                        return GlobalVar.INVALID_PARAMETER;
                    }
                }

    // Check if Driver is installed
    DriverCheck dc = new DriverCheck(GlobalVar.LogTitle, GlobalVar.CreateLogfile);
    // The driver check runs while the GlobalVar log settings still hold their initial values,
    // because they are set only after ParseVersion below. Either driver error code is printed and
    // becomes the result, and all later steps are skipped.
    if (dc.ExitCode == GlobalVar.DRIVER_ERROR)
    {
        iRetVal = GlobalVar.DRIVER_ERROR;
        Console.WriteLine(iRetVal);
    }
    else if (dc.ExitCode == GlobalVar.DRIVER_QUERY_ERROR)
    {
        iRetVal = GlobalVar.DRIVER_QUERY_ERROR;
        Console.WriteLine(iRetVal);
    }
    else
    {
        // Work continues only when GetPowerStatus allows it; otherwise POWER_ERROR is printed and
        // returned.
        if (!GetPowerStatus())
        {
            iRetVal = GlobalVar.POWER_ERROR;
            Console.WriteLine(iRetVal);
        }
        else
        {
            ParseSKU ps = new ParseSKU(args);
            /// Check SKU from cmd command
            if (ps.ExitCode == GlobalVar.APPLICABLE)
            {
                // A SKU taken from the command line wins: when ParseSKU reports APPLICABLE, its
                // SKUVersion becomes the result and no versions are compared.
                iRetVal = ps.SKUVersion;
            }
            else
            {
                // Check SKU from MEI
                MEFWSKUCheckTool skucheck = new MEFWSKUCheckTool();
                // Without a command-line SKU, the exit code of MEFWSKUCheckTool is the SKU, and
                // only the consumer or corporate values go on to the version check.
                int iSKU = skucheck.ExitCode;

                /// if SKU is consumer or corporate
                if ((iSKU == GlobalVar.SKU_CONSUMER) ||
                    (iSKU == GlobalVar.SKU_CORPORATE))
                {
                    /// Parse FW Version from input
                    ParseVersion pvc = new ParseVersion(args);
                    /// Set logfile title from parsed version
                    GlobalVar.LogTitle = pvc.LogFileName;
                    // These GlobalVar fields must be set before MEFWVersionCheck and
                    // CompareVersion run, because both use them for logging.
                    GlobalVar.CreateLogfile = pvc.CreateLogFile;
                    GlobalVar.FWType = pvc.FWType;

                    /// Check Intel FW Version from IntelMEFW component
                    MEFWVersionCheck fw = new MEFWVersionCheck(GlobalVar.LogTitle, GlobalVar.CreateLogfile, GlobalVar.FWType);
                    // meFWInfo is the installed firmware version string, which becomes the second
                    // FWVersion.
                    meFWInfo = fw.MEInfoVersion;

                    // A failed version validation in ParseVersion or an INVALID_PARAMETER exit
                    // code from MEFWVersionCheck both end with INVALID_PARAMETER.
                    if (pvc.ReturnCodeLog == GlobalVar.INVALID_PARAMETER || fw.ExitCode == GlobalVar.INVALID_PARAMETER)
                    {
                        iRetVal = GlobalVar.INVALID_PARAMETER;
                    }
                    else
                    {
                        // Versions are compared only when the input version validated and parsing
                        // ended as APPLICABLE; otherwise the result is NOT_APPLICABLE.
                        if (pvc.ReturnCode && pvc.ReturnCodeLog == GlobalVar.APPLICABLE)
                        {

                            /// Create FW Versions
                            FWVersion ParsedVersion = new FWVersion(pvc.FWVersionParsed, pvc.LogFileName, pvc.CreateLogFile);
                            // Both versions use the log file settings taken from ParseVersion.
                            FWVersion SystemVersion = new FWVersion(meFWInfo, pvc.LogFileName, pvc.CreateLogFile);
                            try
                            {
                                Console.WriteLine("IT FALLS HERE");
                                // If CompareVersion throws, only a message is printed, and iRetVal
                                // keeps NOT_APPLICABLE from its initialisation.
                                iRetVal = CompareVersion(ParsedVersion, SystemVersion);
                            }
                            catch
                            {
                                Console.WriteLine("Error occured in CompareVersion");
                            }
                        }
                        else
                        {
                            iRetVal = GlobalVar.NOT_APPLICABLE;
                        }
                    }
                }
                else
                {
                    // Any SKU value other than consumer or corporate gives SKU_INVALID, which is
                    // printed and returned.
                    iRetVal = GlobalVar.SKU_INVALID;
                    Console.WriteLine(GlobalVar.SKU_INVALID.ToString() + " << SKU Version is found not equal to 2 or 3");
                }
            }
                }
    }
                /// Return result code
                Environment.ExitCode = iRetVal;
                // The same code is set as the process exit code and also returned from Main.
                return iRetVal;
            }
            
        }

        /// <summary>
        /// Compares the two supplied FW version values for
        /// any iteration where the parsedversion values are higher.
        /// returns 0 (GlobalVar.APPLICABLE) if there is an
        /// iteration where parsedversion is greater. Returns 1 (GlobalVar.NOT_APPLICABLE)
        /// if the loop completes w/o any iteration 
        /// where parsed version is greater
        /// </summary>
        /// <param name="fwParsed">Parsed version</param>
        /// <param name="fwSystem">System version</param>
        public static int CompareVersion(FWVersion fwParsed, FWVersion fwSystem)
        {
            int result = GlobalVar.NOT_APPLICABLE;

            if (fwParsed.Major > fwSystem.Major)
            {
                result = GlobalVar.APPLICABLE;
                Console.WriteLine("0");
            }
            else if (fwParsed.Major < fwSystem.Major)
            {
                result = GlobalVar.NOT_APPLICABLE;
                Console.WriteLine("1");
            }
            else
            {
                if (fwParsed.Minor > fwSystem.Minor)
                {
                    result = GlobalVar.APPLICABLE;
                    Console.WriteLine("0");
                }
                else if (fwParsed.Minor < fwSystem.Minor)
                {
                    result = GlobalVar.NOT_APPLICABLE;
                    Console.WriteLine("1");
                }
                else
                {
                    if (fwParsed.Hotfix > fwSystem.Hotfix)
                    {
                        result = GlobalVar.APPLICABLE;
                        Console.WriteLine("0");
                    }
                    else if (fwParsed.Hotfix < fwSystem.Hotfix)
                    {
                        result = GlobalVar.NOT_APPLICABLE;
                        Console.WriteLine("1");
                    }
                    else
                    {
                        if (fwParsed.Build > fwSystem.Build)
                        {
                            result = GlobalVar.APPLICABLE;
                            Console.WriteLine("0");
                        }
                        else if (fwParsed.Build < fwSystem.Build)
                        {
                            result = GlobalVar.NOT_APPLICABLE;
                            Console.WriteLine("1");
                        }
                        else
                        {
                            // When all four fields match, the same-version message is logged and
                            // NOT_APPLICABLE is returned early, so the logging below is skipped.
                            LogWriter log = new LogWriter(
                            String.Format("\nFirmware update not applicable, " + GlobalVar.FWType + " FW has the same version of the newly released FW update. \n" + GlobalVar.FWType + " FW Version: {0}.{1}.{2}.{3}\nReleased FW Version: {4}.{5}.{6}.{7} --> {8} \n",
                                fwSystem.Major, fwSystem.Minor, fwSystem.Hotfix, fwSystem.Build,
                                fwParsed.Major, fwParsed.Minor, fwParsed.Hotfix, fwParsed.Build,
                                GlobalVar.NOT_APPLICABLE),
                            GlobalVar.LogTitle, GlobalVar.CreateLogfile);
                            return GlobalVar.NOT_APPLICABLE;
                        }
                    }
                }
            }

            // Each remaining outcome is logged through LogWriter with the GlobalVar log title, log
            // flag and firmware type, showing the system version, then the released version and
            // the result code.
            if (result == GlobalVar.NOT_APPLICABLE)
            {
                LogWriter log = new LogWriter(
                String.Format("\nFirmware update not applicable, " + GlobalVar.FWType + " FW is newer than newly released FW update. \n" + GlobalVar.FWType + " FW Version: {0}.{1}.{2}.{3}\nReleased FW Version: {4}.{5}.{6}.{7} --> {8} \n",
                    fwSystem.Major, fwSystem.Minor, fwSystem.Hotfix, fwSystem.Build,
                    fwParsed.Major, fwParsed.Minor, fwParsed.Hotfix, fwParsed.Build,
                    result),
                GlobalVar.LogTitle, GlobalVar.CreateLogfile);
                return result;
            }
            else
            {
                LogWriter log = new LogWriter(
                String.Format("\nFirmware update applicable, Released FW is newer than the current " + GlobalVar.FWType + " FW. \n" + GlobalVar.FWType + " FW Version: {0}.{1}.{2}.{3}\nReleased FW Version: {4}.{5}.{6}.{7} --> {8} \n",
                    fwSystem.Major, fwSystem.Minor, fwSystem.Hotfix, fwSystem.Build,
                    fwParsed.Major, fwParsed.Minor, fwParsed.Hotfix, fwParsed.Build,
                    result),
                GlobalVar.LogTitle, GlobalVar.CreateLogfile);
                return result;
            }
        }


        public static bool GetPowerStatus()
        {
            // Prints the raw power readings, then returns whether the current power state allows
            // an update.
            bool IsAllowed = true;
            PowerStatus pwrstatus = SystemInformation.PowerStatus;
            // BatteryLifePercent is a fraction from 0 to 1, so it is scaled by 100 to match the
            // percentage threshold; 0.24 gives 24, which is below 25.
            float BatteryRemains = pwrstatus.BatteryLifePercent * 100;
            Console.WriteLine("PowerLineStatus :  "+ pwrstatus.PowerLineStatus.ToString());
            Console.WriteLine("BatteryFullLifetime :  " + pwrstatus.BatteryFullLifetime.ToString());
            Console.WriteLine("BatteryChargeStatus :  " + pwrstatus.BatteryChargeStatus.ToString());
            Console.WriteLine("BatteryLifePercent :  " + (pwrstatus.BatteryLifePercent*100).ToString() + "%");
            Console.WriteLine("BatteryLifeRemaining :  " + pwrstatus.BatteryLifeRemaining.ToString());

            // On AC power the update is allowed even with no battery, and refused only when the
            // charge status is Unknown.
            switch (pwrstatus.PowerLineStatus)
            {
                case System.Windows.Forms.PowerLineStatus.Online:
                    // BatteryChargeStatus is a flags enum, so these cases match only those exact
                    // values; combined states such as High with Charging go to default.
                    switch (pwrstatus.BatteryChargeStatus)
                    {
                        case System.Windows.Forms.BatteryChargeStatus.NoSystemBattery:
                            IsAllowed = true;
                            break;
                        case System.Windows.Forms.BatteryChargeStatus.Unknown:
                            IsAllowed = false;
                            break;
                        default:
                            IsAllowed = true;
                            break;
                    }
                    break;

                case System.Windows.Forms.PowerLineStatus.Offline:
                    // On battery power the update needs a known charge status and at least 25
                    // percent remaining; exactly 25 is allowed.
                    switch (pwrstatus.BatteryChargeStatus)
                    {
                        case System.Windows.Forms.BatteryChargeStatus.NoSystemBattery:
                            IsAllowed = false;
                            break;
                        case System.Windows.Forms.BatteryChargeStatus.Unknown:
                            IsAllowed = false;
                            break;
                        default:
                            if (BatteryRemains < GlobalVar.BATTERY_ALLOWED_PERCENTAGE)
                            {
                                IsAllowed = false;
                            }
                            else if (BatteryRemains >= GlobalVar.BATTERY_ALLOWED_PERCENTAGE)
                            {
                                IsAllowed = true;
                            }
                            break;
                    }
                    break;

                // Any other power line status, such as Unknown, refuses the update.
                default:
                    IsAllowed = false;
                    break;
            }
            return IsAllowed;
        }


    }
}
