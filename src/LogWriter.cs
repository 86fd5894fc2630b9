/*
 * Writes a timestamped message to "<title>.txt" beside the executing assembly when createLogFile
 * is true. WriteAllText replaces any existing file, so the file holds only the latest message.
 */
using System;
using System.IO;
using System.Reflection;

namespace FWDetect_TGL
{
    public class LogWriter
    {
        private string m_exePath = string.Empty;

        public LogWriter(string logMessage, string logTitle = "FwDetectLogFile", bool createLogFile = true)
        {
            if (createLogFile)
            {
                LogWrite(logMessage, logTitle);
            }
        }

        public void LogWrite(string logMessage, string logTitle)
        {
            // "FFF" drops trailing zeros from the milliseconds, so 500 ms prints as "5".
            string timeFormat = "yyyy/MM/dd HH:mm:ss:FFF";
            m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            string datetime = "[ " + DateTime.Now.ToString(timeFormat) + " ]";
            File.WriteAllText(m_exePath + "\\" + logTitle + ".txt", datetime + Environment.NewLine + logMessage);
        }
    }
}
