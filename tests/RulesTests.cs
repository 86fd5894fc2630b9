/*
 * Checks ConfigFile, FWVersion and ParseVersion directly, feeding them temporary INI files and
 * argument arrays. The report test writes files beside the assembly and calls JobTests.InProcess
 * to fix the processor the fallback reads.
 */
using System;
using System.IO;
using Xunit;

namespace FWDetect_TGL.Tests
{
    /// <summary>
    /// The rules that need no outside tool, through the program's own classes.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// The temporary file is left in place after the test.
        /// </summary>
        static string WriteIni(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ConfigFileChoosesImageBySkuAndReadsSettingsPastComments()
        {
            // Semicolons start comments both at the start of a line and after a value, so the
            // commented Corporate line is skipped and OEMID reads as LNV.
            string file = WriteIni("; settings\n[Settings]\nOEMID = LNV ; vendor\n[UpdateParams]\nParams=-f -y\n" +
                "[Bin]\nConsumer=cons.bin\n;Corporate=old.bin\nCorporate=corp.bin\n[FWUpdate]\nx64=up64.exe\nx32=up32.exe\n");

            // SKU 3 selects the Corporate image and SKU 2 the Consumer one.
            ConfigFile corporate = new ConfigFile(file, 3);
            Assert.Equal("corp.bin", corporate.Bin);
            Assert.Equal("LNV", corporate.OEMID);
            Assert.Equal("-f -y", corporate.AdditionalParams);
            Assert.Equal(Environment.Is64BitOperatingSystem ? "up64.exe" : "up32.exe", corporate.FWUpdateExe);
            Assert.Equal("cons.bin", new ConfigFile(file, 2).Bin);
        }

        [Fact]
        public void ConfigFileTakesMEInfoFromTheReportAndDeletesIt()
        {
            string exeDir = Path.GetDirectoryName(typeof(ConfigFile).Assembly.Location);
            string report = Path.Combine(exeDir, "CSME-Version-Detection-Tool-test.xml");
            // The report and its matching .log sit beside the assembly; ConfigFile must remove
            // both after reading.
            File.WriteAllText(report, "<System>\n  <FW_Version>16.1.25.2124</FW_Version>\n</System>\n");
            File.WriteAllText(report.Replace(".xml", ".log"), "log");
            string file = WriteIni("[MEInfo]\nx64_11=info11.exe ; CSME 15\nx64_12=info12.exe\n");

            // The report's 16.1.25.2124 selects the x64_12 entry, whose value keeps no trailing
            // comment.
            Assert.Equal("info12.exe", new ConfigFile(file).MEInfo);
            Assert.False(File.Exists(report));
            Assert.False(File.Exists(report.Replace(".xml", ".log")));

            // A report without a version leaves the choice to the processor generation.
            File.WriteAllText(report, "<System>\n</System>\n");
            // InProcess sets an i7-1185G7 processor, from which the x64_11 entry is chosen.
            JobTests.InProcess(JobTests.Stubs);
            Assert.Equal("info11.exe", new ConfigFile(file).MEInfo);
            Assert.False(File.Exists(report));
        }

        [Theory]
        [InlineData("16.1.25", "Incorrect or missing")]
        [InlineData("16.x.25.2124", "minor")]
        [InlineData("16.1.25.b", "build")]
        public void FWVersionRefusesAnythingButFourIntegers(string version, string message)
        {
            // Three parts fail as incorrect or missing; a non-numeric part is named in the
            // message.
            FWVersion v = new FWVersion(version);
            Assert.False(v.ReturnCode);
            Assert.Contains(message, v.ErrorMessage);
        }

        [Fact]
        public void ParseVersionReadsTagsByPosition()
        {
            // The uppercase /FW tag is accepted, and /logfile turns on log creation with the name
            // that follows it.
            ParseVersion pv = new ParseVersion(new[] { "/FW", "16.1.25.2124", "/fwcode", "tbt", "/logfile", "run" });
            Assert.True(pv.ReturnCode);
            Assert.Equal(0, pv.ReturnCodeLog);
            Assert.Equal("16.1.25.2124", pv.FWVersionParsed);
            Assert.Equal("tbt", pv.FWType);
            Assert.Equal("run", pv.LogFileName);
            Assert.True(pv.CreateLogFile);

            // With the tags in another order the arguments are refused with 723.
            ParseVersion swapped = new ParseVersion(new[] { "/fwcode", "ME", "/fw", "16.1.25.2124" });
            Assert.False(swapped.ReturnCode);
            Assert.Equal(723, swapped.ReturnCodeLog);
        }
    }
}
