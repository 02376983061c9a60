using System;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace UpdateUtility
{
    /// <summary>
    /// This machine as the update server is told of it: architecture, locale, maker, model,
    /// operating system and its version, Windows edition.
    /// </summary>
    public class Platform
    {
        public Platform()
        {
            // Bitness of Windows itself, not of this process.
            Arch = Environment.Is64BitOperatingSystem ? "64" : "32";
            // Such as "en-US"; the invariant culture gives an empty string.
            Locale = CultureInfo.CurrentCulture.Name;
            // Other platforms send their enum name in upper case, such as "UNIX".
            OS = Environment.OSVersion.Platform == PlatformID.Win32NT ? "WINDOWS" : Environment.OSVersion.Platform.ToString().ToUpperInvariant();
            OSVer = Environment.OSVersion.Version.ToString();
            Mfr = ReadMachineValue("SystemManufacturer", "sys_vendor");
            Model = ReadMachineValue("SystemProductName", "product_name");
            SKU = ReadRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID") ?? string.Empty;
        }

        public string Arch { get; set; }

        public string Locale { get; set; }

        public string Mfr { get; set; }

        public string Model { get; set; }

        public string OS { get; set; }

        public string OSVer { get; set; }

        public string SKU { get; set; }

        /// <summary>
        /// The BIOS values Windows keeps in the registry, else the firmware's (/sys/class/dmi/id).
        /// </summary>
        private static string ReadMachineValue(string biosValueName, string dmiFileName)
        {
            // Where this registry read fails or gives an empty value, the value comes from the
            // file instead.
            string value = ReadRegistry(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", biosValueName);
            if (string.IsNullOrEmpty(value))
            {
                try
                {
                    string dmiFile = Path.Combine("/sys/class/dmi/id", dmiFileName);
                    // Trim drops the line break that ends the file.
                    value = File.Exists(dmiFile) ? File.ReadAllText(dmiFile).Trim() : null;
                }
                catch (Exception)
                {
                    value = null;
                }
            }

            // Never null, like every property set here.
            return value ?? string.Empty;
        }

        private static string ReadRegistry(string key, string valueName)
        {
            try
            {
                // Non-string values give null, as does a missing key or value.
                return Registry.GetValue(key, valueName, null) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
