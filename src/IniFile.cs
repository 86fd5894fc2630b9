using System;
using System.Collections.Generic;
using System.IO;

namespace FWDetect_TGL
{
    /// <summary>
    /// Reads "key=value" lines under "[Section]" lines. Text from the comment delimiter to the end
    /// of a line is ignored, and a section or key that is not there gives the default value.
    /// </summary>
    public class IniFile
    {
        private Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string file, string commentDelimiter)
        {
            string sSection = string.Empty;

            foreach (string line in File.ReadAllLines(file))
            {
                string s = line;
                int iComment = s.IndexOf(commentDelimiter);

                if (iComment >= 0)
                {
                    s = s.Substring(0, iComment);
                }
                s = s.Trim();
                int iEquals = s.IndexOf('=');

                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    sSection = s.Substring(1, s.Length - 2).Trim();
                }
                else if (iEquals >= 0)
                {
                    m_values[sSection + "]" + s.Substring(0, iEquals).Trim()] = s.Substring(iEquals + 1).Trim();
                }
            }
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            string value;

            if (m_values.TryGetValue(section + "]" + key, out value))
            {
                return value;
            }
            return defaultValue;
        }
    }
}
