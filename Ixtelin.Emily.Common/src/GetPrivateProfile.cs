using System;
using System.IO;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// Plain reader of INI files, and the configurator's reboot flag kept in its Synapse.ini
    /// ([Synapse] Reboot=1|true), which its installer writes.
    /// </summary>
    public static class GetPrivateProfile
    {
        /// <summary>Where Synapse.ini is; %SpecialFolder% and %ENV% names are expanded.</summary>
        public static string SynapseIniFile = @"%CommonApplicationData%\Ixtelin\Synapse\Synapse.ini";

        public static bool SynapseGetReboot()
        {
            string value = GetString(SpecialFolder.ExpandVariables(SynapseIniFile), "Synapse", "Reboot", "0").Trim();
            int number;
            if (int.TryParse(value, out number))
            {
                return number != 0;
            }
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value of key in [section] (both without regard to case), or defaultValue when the
        /// file, section or key is missing.
        /// </summary>
        public static string GetString(string file, string section, string key, string defaultValue)
        {
            if (!File.Exists(file))
            {
                return defaultValue;
            }
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                {
                    continue;
                }
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (inSection && eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return defaultValue;
        }
    }
}
