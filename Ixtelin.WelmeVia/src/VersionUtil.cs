using System;
using System.Reflection;

namespace Ixtelin.WelmeVia
{
    public static class VersionUtil
    {
        /// <summary>
        /// The user agent the installer's requests carry: "IxtelinLWI/" and this assembly's version.
        /// </summary>
        public static string GetLwiVersionString()
        {
            return "IxtelinLWI/" + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }

    public static class VarNames
    {
        /// <summary>
        /// Windows service name of the local update service.
        /// </summary>
        public const string NatashaServiceName = "Ixtelin Central Service";
    }

    /// <summary>
    /// Where a job needs a value the code holds only as a placeholder (a server, a key), it is read
    /// from the environment (IXTELIN_name) or the app's settings (appSettings name).
    /// </summary>
    internal static class InstallerSettings
    {
        public static string Get(string name)
        {
            string value = Environment.GetEnvironmentVariable("IXTELIN_" + name);
            if (string.IsNullOrEmpty(value))
            {
                value = System.Configuration.ConfigurationManager.AppSettings[name];
            }

            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
