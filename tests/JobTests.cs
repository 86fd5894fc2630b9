using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FWDetect_TGL.Tests
{
    /// <summary>
    /// Each job as a user runs it: stubs/start with the variables that describe the device.
    /// </summary>
    public class JobTests
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        static readonly string Stubs = Path.Combine(Root, "stubs");

        static int Start(string args, out string output, params string[] variables)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Stubs, "start"), args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            for (int i = 0; i < variables.Length; i += 2)
            {
                startInfo.EnvironmentVariables[variables[i]] = variables[i + 1];
            }

            using (Process proc = Process.Start(startInfo))
            {
                output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }

        static int Start(string args, params string[] variables)
        {
            string output;
            return Start(args, out output, variables);
        }

        [Fact]
        public void MEUpdateAppliesOnlyWhenNewer()
        {
            Assert.Equal(0, Start("/fw 15.0.22.1655 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
            Assert.Equal(1, Start("/fw 15.0.22.1654 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
            Assert.Equal(1, Start("/fw 15.0.21.2000 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
        }

        [Theory]
        [InlineData("tbt", "STUB_TBT_FW")]
        [InlineData("ISHC", "STUB_ISHC_FW")]
        public void OtherFirmwareReadsItsOwnVersion(string code, string variable)
        {
            Assert.Equal(1, Start("/fw 56.0.0.0 /fwcode " + code, "STUB_ME_FW", "15.0.22.1654", variable, "56.0.0.0"));
            Assert.Equal(0, Start("/fw 56.0.0.1 /fwcode " + code, "STUB_ME_FW", "15.0.22.1654", variable, "56.0.0.0"));
        }

        [Fact]
        public void LogfileHoldsTheMessage()
        {
            string log = Path.Combine(Root, "src/bin/Debug/net48/jobtest.txt");
            File.Delete(log);

            Assert.Equal(0, Start("/fw 16.0.0.0 /fwcode ME /logfile jobtest", "STUB_ME_FW", "15.0.22.1654"));
            string message = File.ReadAllText(log);
            Assert.Contains("Firmware update applicable", message);
            Assert.Contains("ME FW Version: 15.0.22.1654", message);
        }

        [Theory]
        [InlineData("/fw 16.0.0.0 /fwcode", "")]
        [InlineData("/fw 16.0.0.0 /code ME", "")]
        [InlineData("/fw 16.0.x.0 /fwcode ME", "[Usage]")]
        [InlineData("/fw 16.0.0.0 /fwcode XX", "")]
        public void BadArgumentsGive723(string args, string printed)
        {
            string output;
            Assert.Equal(723 & 0xFF, Start(args, out output));
            Assert.Contains(printed, output);
        }

        [Fact]
        public void HostRefusals()
        {
            string output;
            Assert.Equal(8193 & 0xFF, Start("/fw 16.0.0.0 /fwcode ME", out output, "STUB_DRIVERS", ""));
            Assert.Contains("8193", output);

            Assert.Equal(5, Start("/fw 16.0.0.0 /fwcode ME", "STUB_FWSTS3", "0x00000050"));

            string power = Path.Combine(Path.GetTempPath(), "fwdetect_power");
            Directory.CreateDirectory(Path.Combine(power, "AC"));
            Directory.CreateDirectory(Path.Combine(power, "BAT0"));
            File.WriteAllText(Path.Combine(power, "AC/type"), "Mains\n");
            File.WriteAllText(Path.Combine(power, "AC/online"), "0\n");
            File.WriteAllText(Path.Combine(power, "BAT0/type"), "Battery\n");
            File.WriteAllText(Path.Combine(power, "BAT0/capacity"), "24\n");
            File.WriteAllText(Path.Combine(power, "BAT0/status"), "Discharging\n");
            Assert.Equal(20, Start("/fw 16.0.0.0 /fwcode ME", "STUB_POWER_SUPPLY", power));
        }

        [Fact]
        public void ParseSkuGivesTheSkuThatTheToolsRead()
        {
            string dir = Path.GetDirectoryName(typeof(ParseSKU).Assembly.Location);
            Process.Start("ln", "-sf " + Stubs + "/MEInfo " + dir + "/MEInfo64_11.exe").WaitForExit();
            Directory.SetCurrentDirectory(dir);
            Environment.SetEnvironmentVariable("PATH", Stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("STUB_ME_FW", "15.0.22.1654");
            Environment.SetEnvironmentVariable("STUB_FWSTS3", "0x00000030");

            ParseSKU ps = new ParseSKU(new[] { "/sku" });
            Environment.SetEnvironmentVariable("STUB_FWSTS3", null);
            Assert.Equal(0, ps.ExitCode);
            Assert.Equal(3, ps.SKUVersion);
        }
    }
}
