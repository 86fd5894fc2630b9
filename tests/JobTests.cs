/*
 * Runs the program end to end through stubs/start, describing the device with environment
 * variables, and checks exit codes, printed output and log text. Start launches the child process,
 * adds name and value pairs to its environment and returns the exit code. The later tests build
 * the program's classes in this process instead, after InProcess sets the working folder, PATH and
 * device variables. Those settings are process-wide and persist between tests, so each in-process
 * test calls InProcess again before relying on them.
 */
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
        /// <summary>
        /// Four levels above the test output folder: if BaseDirectory is
        /// &lt;repo&gt;/tests/bin/Debug/net48/, Root is &lt;repo&gt;, which the log path under
        /// src/bin also assumes.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        internal static readonly string Stubs = Path.Combine(Root, "stubs");

        /// <summary>
        /// The variables are read as name and value pairs, so the array must hold an even count.
        /// </summary>
        static int Start(string args, out string output, params string[] variables)
        {
            // UseShellExecute must be false both to redirect standard output and to set
            // EnvironmentVariables.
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
                // The output is read to the end before WaitForExit, so a child that fills the pipe
                // cannot block while this process waits for it.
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
            // The update applies (0) only when /fw is above the installed version; an equal
            // version or an older build gives 1.
            Assert.Equal(0, Start("/fw 15.0.22.1655 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
            Assert.Equal(1, Start("/fw 15.0.22.1654 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
            Assert.Equal(1, Start("/fw 15.0.21.2000 /fwcode ME", "STUB_ME_FW", "15.0.22.1654"));
        }

        [Theory]
        [InlineData("tbt", "STUB_TBT_FW")]
        [InlineData("ISHC", "STUB_ISHC_FW")]
        public void OtherFirmwareReadsItsOwnVersion(string code, string variable)
        {
            // With ME at 15.x, equal tbt or ISHC versions give 1 and a higher one gives 0, so each
            // code is compared with its own variable.
            Assert.Equal(1, Start("/fw 56.0.0.0 /fwcode " + code, "STUB_ME_FW", "15.0.22.1654", variable, "56.0.0.0"));
            Assert.Equal(0, Start("/fw 56.0.0.1 /fwcode " + code, "STUB_ME_FW", "15.0.22.1654", variable, "56.0.0.0"));
        }

        [Fact]
        public void LogfileHoldsTheMessage()
        {
            string log = Path.Combine(Root, "src/bin/Debug/net48/jobtest.txt");
            // The log is deleted first so that a file left by an earlier run cannot pass the
            // checks.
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
            // The exit status keeps only its low byte, so 723 arrives as 723 & 0xFF = 211.
            Assert.Equal(723 & 0xFF, Start(args, out output));
            // Contains with "" always passes, so only the malformed version row checks the printed
            // text.
            Assert.Contains(printed, output);
        }

        [Fact]
        public void HostRefusals()
        {
            string output;
            // An empty driver list gives 8193, which arrives as 1, while the full number still
            // appears in the output.
            Assert.Equal(8193 & 0xFF, Start("/fw 16.0.0.0 /fwcode ME", out output, "STUB_DRIVERS", ""));
            Assert.Contains("8193", output);

            Assert.Equal(5, Start("/fw 16.0.0.0 /fwcode ME", "STUB_FWSTS3", "0x00000050"));

            // The folder is laid out like /sys/class/power_supply: mains offline and a discharging
            // battery at 24 percent, which PowerStatus reports as Offline and Low (24 < 33).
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

        /// <summary>
        /// The folder holding the program's assembly, which InProcess uses as the working folder.
        /// </summary>
        static readonly string Dir = Path.GetDirectoryName(typeof(ParseSKU).Assembly.Location);
        static readonly string SystemPath = Environment.GetEnvironmentVariable("PATH");

        static void Link(string target, string name)
        {
            // With -f an existing link is replaced; when name is a folder, the link is made inside
            // it under the target's file name.
            Process.Start("ln", "-sf " + target + " " + name).WaitForExit();
        }

        /// <summary>
        /// Runs the program's classes in this process as stubs/start runs the exe: in the exe's
        /// folder with the MEInfo stand-in beside it, on the device that stubs/start describes,
        /// with the given folder first on PATH.
        /// </summary>
        internal static void InProcess(string path)
        {
            // Places the MEInfo script beside the program under the file name it runs.
            Link(Stubs + "/MEInfo", Dir + "/MEInfo64_11.exe");
            Directory.SetCurrentDirectory(Dir);
            Environment.SetEnvironmentVariable("PATH", path + ":" + SystemPath);
            Environment.SetEnvironmentVariable("STUB_CPU", "Intel(R) Core(TM) i7-1185G7 @ 3.00GHz");
            Environment.SetEnvironmentVariable("STUB_ME_FW", "15.0.22.1654");
            Environment.SetEnvironmentVariable("STUB_FWSTS3", "0x00000020");
        }

        [Fact]
        public void ParseSkuGivesTheSkuThatTheToolsRead()
        {
            InProcess(Stubs);
            // Set after InProcess, which always resets this variable to 0x00000020.
            Environment.SetEnvironmentVariable("STUB_FWSTS3", "0x00000030");

            ParseSKU ps = new ParseSKU(new[] { "/sku" });
            Assert.Equal(0, ps.ExitCode);
            Assert.Equal(3, ps.SKUVersion);
        }

        [Fact]
        public void ToolsThatFailTakeTheErrorPath()
        {
            // Without the detection tool MEInfo is chosen by the processor generation.
            string bin = Path.Combine(Path.GetTempPath(), "fwdetect_bin");
            // The folder holds only cmd.exe, wmic and findstr links, so the detection tool is not
            // found on PATH.
            Directory.CreateDirectory(bin);
            Link(Stubs + "/cmd.exe", bin);
            Link(Stubs + "/wmic", bin);
            Link(Stubs + "/findstr", bin);
            InProcess(bin);
            Assert.Equal(2, new MEFWSKUCheckTool().ExitCode);

            // Without cmd.exe neither the driver nor the processor can be queried.
            Link(Stubs + "/driverquery", "'" + Dir + "/C:\\Windows\\System32\\driverquery.exe'");
            // With cmd.exe gone, the driver check returns 8193 and ConfigFile fails with
            // ArgumentNullException.
            File.Delete(bin + "/cmd.exe");
            Assert.Equal(8193, new DriverCheck().ExitCode);
            Assert.Throws<ArgumentNullException>(() => new ConfigFile(Dir + "/fwdetect_Config.ini"));

            // An MEInfo that cannot run gives 0, as does one that prints no version.
            InProcess(Stubs);
            // The link is deleted before writing, because WriteAllText would follow the link and
            // empty stubs/MEInfo itself.
            File.Delete(Dir + "/MEInfo64_11.exe");
            File.WriteAllText(Dir + "/MEInfo64_11.exe", "");
            Assert.Equal(0, new MEFWVersionCheck("", false, "ME").ExitCode);

            // InProcess re-links the script over the empty file, so the next check runs a working
            // MEInfo that prints an empty version.
            InProcess(Stubs);
            Environment.SetEnvironmentVariable("STUB_ME_FW", "");
            Assert.Equal(0, new MEFWVersionCheck("", false, "ME").ExitCode);
        }
    }
}
