/*
 * Holds the shared result codes, SKU values, argument counts and tags, plus the log settings that
 * Program.Main fills in after parsing and that later logging reads.
 */
namespace FWDetect_TGL
{
    /// <summary>
    /// Serves as a container class for commonly used global variables.
    /// </summary>
    static class GlobalVar
    {
        /// <summary>
        /// This is the minimum battery charge, in percent, that GetPowerStatus needs on battery
        /// power. It is compared with BatteryLifePercent after scaling by 100.
        /// </summary>
        public const int BATTERY_ALLOWED_PERCENTAGE = 25;

        public static int APPLICABLE = 0;
        public static int NOT_APPLICABLE = 1;
        public static int INVALID_PARAMETER = 723;
        public static int DRIVER_ERROR = 8193;
        public static int DRIVER_QUERY_ERROR = 30;
        public static int POWER_ERROR = 20;
        private static int INVALID = -1;
        public static int SKU_INVALID = 5;// Invalid SKU
        public static int SKU_CONSUMER = 2;// Consumer SKU
        public static int SKU_CORPORATE = 3;// Business SKU
        public static int MIN_FWDETECT_PARAM_COUNT = 4;
        public static int MAX_FWDETECT_PARAM_COUNT = 6;
        public static string FW_TAG = "/FW";
        public static string FWCODE_TAG = "/FWCODE";
        public static string LOGFILE_TAG = "/LOGFILE";
        public static string LogTitle = string.Empty;
        public static bool CreateLogfile = false;
        public static string FWType = string.Empty;
    }
}
