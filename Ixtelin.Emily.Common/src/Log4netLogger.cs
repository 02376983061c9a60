using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// ILogger over log4net. Configure loads the log4net config file and sets the property
    /// "LogName" (and "LogFolder", the folder or the current one) that its appenders name the file by.
    /// </summary>
    public class Log4netLogger : ILogger
    {
        private readonly ILog _log;

        public Log4netLogger(Type type)
        {
            _log = LogManager.GetLogger(type);
        }

        public static void Configure(string logName, string configFile)
        {
            Configure(logName, configFile, null);
        }

        public static void Configure(string logName, string configFile, string folder)
        {
            GlobalContext.Properties["LogName"] = logName;
            GlobalContext.Properties["LogFolder"] = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            string path = Path.IsPathRooted(configFile) ? configFile : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile);
            if (File.Exists(path))
            {
                XmlConfigurator.Configure(LogManager.GetRepository(typeof(Log4netLogger).Assembly), new FileInfo(path));
            }
        }

        public void Debug(object message)
        {
            _log.Debug(message);
        }

        public void Debug(string format, params object[] args)
        {
            _log.DebugFormat(format, args);
        }

        public void Error(Exception exception, string format, params object[] args)
        {
            _log.Error(string.Format(format, args), exception);
        }
    }
}
