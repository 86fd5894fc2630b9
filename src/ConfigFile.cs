/*
 * Reads values from an INI file into read-only strings through IniFile, passing ";" to its
 * constructor. The SKU constructor picks a package by SKU and an updater by operating-system
 * bitness. The one-argument constructor sets only MEInfo. It first uses the firmware major version
 * from an XML report in the executable's folder, then falls back to the processor generation from
 * ProcessorCheck. It deletes the report and its matching .log after reading them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FWDetect_TGL
{
    public class ConfigFile
    {
        public string OEMID
        {
            get;
        }

        public string Bin
        {
            get;
        }

        public string FWUpdateExe
        {
            get;
        }

        public string MEInfo
        {
            get;
        }

        public string AdditionalParams
        {
            get;
        }

        public ConfigFile(string sFile, int iSKU)
        {
            IniFile myIni = new IniFile(sFile, ";");

            OEMID = myIni.GetValue("Settings", "OEMID", "").Trim();
            AdditionalParams = myIni.GetValue("UpdateParams", "Params", "").Trim();

            // Any iSKU other than GlobalVar.SKU_CORPORATE, including an unknown value, reads the
            // Consumer key.
            if (iSKU == GlobalVar.SKU_CORPORATE)
            {
                Bin = myIni.GetValue("Bin", "Corporate", "").Trim();
            }
            else
            {
                Bin = myIni.GetValue("Bin", "Consumer", "").Trim();
            }

            // The operating system's bitness decides, not the process's: a 32-bit process on
            // 64-bit Windows still reads the x64 key.
            if (Environment.Is64BitOperatingSystem)
            {
                FWUpdateExe = myIni.GetValue("FWUpdate", "x64", "").Trim();
            }
            else
            {
                FWUpdateExe = myIni.GetValue("FWUpdate", "x32", "").Trim();
            }
        }

        /// <summary>
        /// This constructor leaves OEMID, Bin, FWUpdateExe and AdditionalParams null.
        /// </summary>
        public ConfigFile(string sFile)
        {
            IniFile myIni = new IniFile(sFile, ";");
            
            string CurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string file = "";

            
            // The test is a substring match on the full path, and when several files match, the
            // last one GetFiles returns wins.
            foreach (string f in System.IO.Directory.GetFiles(CurrentPath))
            {
                if(f.Contains(".xml") && f.Contains("CSME-Version-Detection-Tool"))
                {
                    file = f;
                }
            }
            
            if(!string.IsNullOrEmpty(file))
            {
                string[] temp = System.IO.File.ReadAllLines(file);
                string sVersion = "";

                foreach (string line in temp)
                {
                    // The last line holding the tag wins, and stripping both tags keeps the text
                    // between them. For example, "  <FW_Version>16.1.25.1885</FW_Version>" becomes
                    // "16.1.25.1885".
                    if (line.Contains("<FW_Version>"))
                    {
                        sVersion = line.Replace("<FW_Version>", "").Trim();
                        sVersion = sVersion.Replace("</FW_Version>", "").Trim();
                    }
                }

                // Only the first two characters of the major version count: 11 maps to x64_7, 12
                // to x64_9, 14 to x64_10, 15 to x64_11 and 16 to x64_12. Any other major, or no
                // version, leaves MEInfo null for the processor generation below.
                if (sVersion.StartsWith("11"))
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_7", "").Trim();
                }
                else if (sVersion.StartsWith("12"))
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_9", "").Trim();
                }
                else if (sVersion.StartsWith("14"))
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_10", "").Trim();
                }
                else if (sVersion.StartsWith("15"))
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_11", "").Trim();
                }
                else if (sVersion.StartsWith("16"))
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_12", "").Trim();
                }

                // Once these files are deleted, the next construction finds no report and falls
                // through to the processor check. File.Delete does not throw for a missing file,
                // so the catch is reached only on other failures.
                try
                {
                    System.IO.File.Delete(file);
                    System.IO.File.Delete(file.Replace(".xml", ".log"));
                }
                catch (Exception)
                {
                    Console.WriteLine("Error: The .xml and .txt files are missing.");
                }
            }

            // Reached when there is no report, or when the report names none of the five listed
            // majors. int.Parse throws when ProcessorGen is null or not numeric, and that
            // exception leaves this constructor.
            if (MEInfo == null)
            {
                ProcessorCheck processor = new ProcessorCheck(GlobalVar.LogTitle, GlobalVar.CreateLogfile);
                int iGen = int.Parse(processor.ProcessorGen);

                if (iGen == 12)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_12", "").Trim();
                }
                else if (iGen == 11)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_11", "").Trim();
                }
                else if (iGen == 10)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_10", "").Trim();
                }
                else if (iGen == 9)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_9", "").Trim();
                }
                else if (iGen <= 8)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_", "").Trim();
                }
                else if (iGen > 12)
                {
                    MEInfo = myIni.GetValue("MEInfo", "x64_" + iGen.ToString(), "").Trim();
                }
            }
        }
    }
}
