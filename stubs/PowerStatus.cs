// Stand-in for the power status of Windows Forms, which Mono does not implement: compiled into the
// program in place of System.Windows.Forms when not building on Windows. It reads the power
// supplies in the STUB_POWER_SUPPLY folder, laid out as /sys/class/power_supply.
using System.IO;

namespace System.Windows.Forms
{
    public enum PowerLineStatus
    {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }

    [Flags]
    public enum BatteryChargeStatus
    {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255
    }

    public static class SystemInformation
    {
        public static PowerStatus PowerStatus
        {
            get { return new PowerStatus(Environment.GetEnvironmentVariable("STUB_POWER_SUPPLY")); }
        }
    }

    public class PowerStatus
    {
        public PowerLineStatus PowerLineStatus { get; } = PowerLineStatus.Unknown;
        public BatteryChargeStatus BatteryChargeStatus { get; } = BatteryChargeStatus.NoSystemBattery;
        public float BatteryLifePercent { get; } = 1;
        public int BatteryFullLifetime { get; } = -1;
        public int BatteryLifeRemaining { get; } = -1;

        internal PowerStatus(string folder)
        {
            string[] supplies = Directory.Exists(folder) ? Directory.GetDirectories(folder) : new string[0];

            // No supply at all is a desktop on mains.
            if (supplies.Length == 0)
            {
                PowerLineStatus = PowerLineStatus.Online;
            }

            foreach (string supply in supplies)
            {
                string type = Read(supply, "type");

                if (type == "Mains")
                {
                    PowerLineStatus = Read(supply, "online") == "1" ? PowerLineStatus.Online : PowerLineStatus.Offline;
                }
                else if (type == "Battery")
                {
                    int capacity = int.Parse(Read(supply, "capacity"));
                    BatteryLifePercent = capacity / 100f;

                    // Windows' thresholds: High above 66 percent, Low under 33 and Critical under 5.
                    if (Read(supply, "status") == "Charging")
                    {
                        BatteryChargeStatus = BatteryChargeStatus.Charging;
                    }
                    else if (capacity < 5)
                    {
                        BatteryChargeStatus = BatteryChargeStatus.Critical;
                    }
                    else if (capacity < 33)
                    {
                        BatteryChargeStatus = BatteryChargeStatus.Low;
                    }
                    else
                    {
                        BatteryChargeStatus = capacity > 66 ? BatteryChargeStatus.High : 0;
                    }
                }
            }
        }

        static string Read(string supply, string file)
        {
            return File.ReadAllText(Path.Combine(supply, file)).Trim();
        }
    }
}
