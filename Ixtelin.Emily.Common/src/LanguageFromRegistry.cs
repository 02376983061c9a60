using System;
using System.Globalization;
using Microsoft.Win32;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// The product's language: the value named by the key under HKEY_CURRENT_USER\Software\Ixtelin\Language,
    /// holding an LCID (number) or a culture name ("de-DE"). The user's UI culture when absent or unusable.
    /// </summary>
    public class LanguageFromRegistry
    {
        public const string RegistryPath = @"Software\Ixtelin\Language";

        public CultureInfo Language { get; private set; }

        public LanguageFromRegistry(string key)
        {
            Language = CLocalization.getInstance().getCulture();
            try
            {
                using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath))
                {
                    object value = regKey?.GetValue(key);
                    if (value is int)
                    {
                        Language = new CultureInfo((int)value);
                    }
                    else if (value != null && !string.IsNullOrEmpty(value.ToString()))
                    {
                        int lcid;
                        Language = int.TryParse(value.ToString(), out lcid) ? new CultureInfo(lcid) : new CultureInfo(value.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // unknown culture or no registry: keep the UI culture
            }
        }
    }
}
