/*
 * Deletes and writes registry keys through Microsoft.Win32, choosing the 64-bit registry view only
 * when the OS is 64-bit and the caller asks for it. The string overload of DeleteRegistry splits a
 * full "HIVE\path" string into a hive and a subkey, then hands off to the hive-based overload.
 * Every method returns false on any exception instead of throwing.
 */
using System;
using Microsoft.Win32;

namespace Ixtelin.WelmeVia
{
    public class RegistryHelper
    {
        private const string HkeyCurrentUser = "HKEY_CURRENT_USER";
        private const string HkeyLocalMachine = "HKEY_LOCAL_MACHINE";

        public bool DeleteRegistry(string registryKey, bool use64BitRegistry)
        {
            if (string.IsNullOrEmpty(registryKey))
            {
                return false;
            }

            // Splits at the first backslash: "HKEY_CURRENT_USER\Software\X" gives hive text
            // "HKEY_CURRENT_USER" and subkey "Software\X".
            int pos = registryKey.IndexOf(@"\");
            RegistryHive rootDir;
            string subDir;

            if (pos >= 0)
            {
                string mainKey = registryKey.Substring(0, pos);
                subDir = registryKey.Remove(0, pos + 1);
                if (HkeyLocalMachine.Equals(mainKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    rootDir = RegistryHive.LocalMachine;
                }
                else if (HkeyCurrentUser.Equals(mainKey, StringComparison.CurrentCultureIgnoreCase))
                {
                    rootDir = RegistryHive.CurrentUser;
                }
                else
                {
                    // Any unrecognised hive name falls back to LocalMachine while still dropping
                    // the prefix, so "HKCU\Software\X" targets LocalMachine\Software\X.
                    rootDir = RegistryHive.LocalMachine;
                }
            }
            else
            {
                // With no backslash, the whole string is treated as a direct subkey of
                // LocalMachine.
                rootDir = RegistryHive.LocalMachine;
                subDir = registryKey;
            }

            return DeleteRegistry(rootDir, subDir, use64BitRegistry);
        }

        public bool DeleteRegistry(RegistryHive registryHive, string registryKey, bool use64BitRegistry)
        {
            bool retVal;
            try
            {
                RegistryKey rk;

                // Otherwise the Default view is used, which for a 32-bit process on a 64-bit OS is
                // the redirected 32-bit view.
                if (Environment.Is64BitOperatingSystem & use64BitRegistry)
                {
                    rk = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                else
                {
                    rk = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
                }

                // Opening with full control doubles as an existence check; a missing key comes
                // back as null.
                RegistryKey sk =
                    rk.OpenSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree,
                                  System.Security.AccessControl.RegistryRights.FullControl);
                if (sk == null)
                {
                    // A key that is already absent counts as successfully deleted.
                    retVal = true;
                }
                else
                {
                    // DeleteSubKey throws when the key has subkeys of its own; that exception is
                    // caught below and turned into false.
                    rk.DeleteSubKey(registryKey);
                    retVal = true;
                }

                sk?.Dispose();
                rk.Dispose();
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }

        public bool WriteToRegistry(RegistryHive registryHive, string registryKey, string registryName,
                                    string registryValue, bool writeTo64BitRegistry)
        {
            bool retVal = false;
            try
            {
                RegistryKey rk;

                if (Environment.Is64BitOperatingSystem & writeTo64BitRegistry)
                {
                    rk = RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                }
                else
                {
                    rk = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
                }
                RegistryKey sk =
                    rk.OpenSubKey(registryKey, RegistryKeyPermissionCheck.ReadWriteSubTree,
                                  System.Security.AccessControl.RegistryRights.FullControl);

                if (sk == null)
                {
                    // Creates the key when it is missing, so writing a value never depends on the
                    // key already existing.
                    sk = rk.CreateSubKey(registryKey);
                }
                if (sk != null)
                {
                    // Writes the value as a string, replacing any existing value with the same
                    // name.
                    sk.SetValue(registryName, registryValue);
                    retVal = true;
                }

                sk?.Dispose();
                rk.Dispose();
            }
            catch (Exception)
            {
                retVal = false;
            }
            return retVal;
        }
    }
}
