/*
 * Builds a device identifier from three machine properties: the MAC of the busiest active network
 * interface, the system volume's serial number, and the MachineGuid value in the registry.
 * GetDeviceFingerPrint joins the three with underscores and Base64-encodes the UTF-8 bytes. Each
 * helper returns a fallback (null, zero or an empty Guid) when its property cannot be read. Even
 * then the other parts still go into the result.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    internal static class DeviceFingerPrintHelper
    {
        public static string GetDeviceFingerPrint()
        {
            var mac = GetDefaultMacAddress();
            var serialNumber = GetVolumeSerialNumber();
            var machineGuid = GetOSID();
            // Example shape: "AABBCCDDEEFF_1234567_" followed by the Guid text; a null MAC leaves
            // the string starting with "_".
            var fingerPrint = $"{mac}_{serialNumber}_{machineGuid}";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(fingerPrint));
        }

        /// <summary>
        /// Win32 call that fills the serial number through a ref argument; its return value is not
        /// read here.
        /// </summary>
        [DllImport(@"kernel32.dll")]
        static extern long GetVolumeInformation(
            string PathName,
            StringBuilder VolumeNameBuffer,
            UInt32 VolumeNameSize,
            ref UInt32 VolumeSerialNumber,
            ref UInt32 MaximumComponentLength,
            ref UInt32 FileSystemFlags,
            StringBuilder FileSystemNameBuffer,
            UInt32 FileSystemNameSize);

        public static Guid GetOSID()
        {
            RegistryView view = RegistryView.Default;
            // On a 64-bit OS the 64-bit view is forced, so a 32-bit process reads the real key
            // instead of the redirected one.
            if(Environment.Is64BitOperatingSystem)
            {
                view = RegistryView.Registry64;
            }
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var cryptography = localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                Guid g;
                // A missing key, or a value that is not a parsable Guid, falls through to
                // Guid.Empty.
                if (cryptography != null &&
                    Guid.TryParse(cryptography.GetValue("MachineGuid") as string, out g))
                    return g;
            }
            return Guid.Empty;
        }

        public static string GetVolumeSerialNumber()
        {
            // Takes the drive letter of the system folder, e.g. "C" from "C:\Windows\system32".
            string strDriveLetter = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 1);
            uint dwSerialNumber = 0;
            uint dwMaxComponentLength = 0;
            uint dwFileSystemFlags = 0;
            StringBuilder lpVolumeNameBuffer = new StringBuilder(256);
            StringBuilder lpFileSystemNameBuffer = new StringBuilder(256);

            // If the call fails the serial stays 0, and the method returns "0".
            GetVolumeInformation(strDriveLetter + @":\", lpVolumeNameBuffer, (uint)lpVolumeNameBuffer.Capacity, ref dwSerialNumber, ref dwMaxComponentLength,
                ref dwFileSystemFlags, lpFileSystemNameBuffer, (uint)lpFileSystemNameBuffer.Capacity);

            // The serial is rendered as an unsigned decimal string.
            return Convert.ToString(dwSerialNumber);
        }

        public static string GetDefaultMacAddress()
        {
            // Keyed by MAC text, so if two interfaces report the same address, the later one's
            // traffic replaces the earlier.
            Dictionary<string, long> macWithTraffic = new Dictionary<string, long>();
            foreach (NetworkInterface networkItem in NetworkInterface.GetAllNetworkInterfaces())
            {
                var macAdr = networkItem.GetPhysicalAddress()?.ToString();
                // Only interfaces that are up and report a non-empty physical address are counted.
                if (networkItem.OperationalStatus == OperationalStatus.Up && !string.IsNullOrEmpty(macAdr))
                {
                    var netstat = networkItem.GetIPStatistics();
                    macWithTraffic[macAdr] = netstat.BytesSent + netstat.BytesReceived;
                }
            }
            // Starting below zero lets an interface with zero traffic still be picked; on a tie
            // the first one enumerated wins.
            long maxTraffic = -1;
            string retMac = null;
            foreach (var kvp in macWithTraffic)
            {
                if (kvp.Value > maxTraffic)
                {
                    retMac = kvp.Key;
                    maxTraffic = kvp.Value;
                }
            }
            // Null when no interface qualified.
            return retMac;
        }
    }
}
