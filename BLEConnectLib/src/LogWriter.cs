/*
 * Writes log messages to NLog at Info level and, when verboselog is nonzero, also appends them
 * with a timestamp to BLEConnectV.log in a Log folder beside the executing assembly. The folder
 * path is worked out on first use and cached for later calls, and file errors are passed to NLog
 * rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;

namespace BLEConnectLib
{
    public static class LogWriter
    {
        private static readonly Logger NLogger = LogManager.GetCurrentClassLogger();
        private static string m_logFolderPath = string.Empty;
        /// <summary>
        /// Any nonzero value turns on the extra file write; zero leaves NLog as the only output.
        /// </summary>
        public static int verboselog = 0;

        public static void Log(string logMessage)
        {
            if (verboselog != 0)
                LogWrite(logMessage);

            if (NLogger != null)
                NLogger.Info(logMessage);
        }

        private static void LogWrite(string logMessage)
        {
            try
            {
                // The path is cached only after CreateDirectory returns, so if creating the folder
                // fails, the next call tries again.
                if (string.IsNullOrEmpty(m_logFolderPath))
                {
                    string logFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log";
                    Directory.CreateDirectory(logFolderPath);
                    m_logFolderPath = logFolderPath;
                }

                using (StreamWriter w = File.AppendText(m_logFolderPath + "\\" + "BLEConnectV.log"))
                {
                    string sDate = DateTime.Now.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.ffff");
                    w.WriteLine("{0}  {1}", sDate, logMessage);
                }
            }
            catch (Exception ex)
            {
                // File write errors go to NLog as Info messages instead of reaching the caller.
                if (NLogger != null)
                    NLogger.Info(ex.Message);
            }
        }
    }
}
