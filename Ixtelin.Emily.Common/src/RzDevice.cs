using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// An attached USB device. Handle is where the operating system shows it: the sysfs folder on
    /// Linux, the PnP device id on Windows.
    /// </summary>
    public class RzDevice
    {
        public int VID { get; private set; }
        public int PID { get; private set; }
        public string Handle { get; private set; }

        public RzDevice(string handle, int vid, int pid)
        {
            Handle = handle;
            VID = vid;
            PID = pid;
        }

        /// <summary>
        /// Reads the ids again from the operating system (sysfs); the device keeps its ids when
        /// they can't be read.
        /// </summary>
        public void RefreshData()
        {
            int vid, pid;
            if (RzDeviceManager.ReadSysfsIds(Handle, out vid, out pid))
            {
                VID = vid;
                PID = pid;
            }
        }
    }

    public enum DeviceChangeType
    {
        Arrived,
        Removed
    }

    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeType ChangeType { get; private set; }
        public RzDevice Device { get; private set; }

        public DeviceChangeEventArgs(DeviceChangeType changeType, RzDevice device)
        {
            ChangeType = changeType;
            Device = device;
        }
    }

    /// <summary>
    /// Lists the attached USB devices (vendor and product ids): from /sys/bus/usb/devices on Linux,
    /// from WMI (Win32_PnPEntity) on Windows. Each Enumerate reports arrivals and removals since the last.
    /// </summary>
    public class RzDeviceManager
    {
        public const string SysfsUsbDevices = "/sys/bus/usb/devices";
        private static readonly Regex WindowsIds = new Regex(@"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

        private readonly Dictionary<string, RzDevice> _devices = new Dictionary<string, RzDevice>();

        public event EventHandler<DeviceChangeEventArgs> DeviceChange;

        public IEnumerable<RzDevice> ActiveDevices
        {
            get { return _devices.Values.ToList(); }
        }

        public void Enumerate()
        {
            List<RzDevice> found = Environment.OSVersion.Platform == PlatformID.Win32NT ? ReadWindows() : ReadSysfs();
            foreach (string handle in _devices.Keys.Except(found.Select(d => d.Handle)).ToList())
            {
                RzDevice gone = _devices[handle];
                _devices.Remove(handle);
                DeviceChange?.Invoke(this, new DeviceChangeEventArgs(DeviceChangeType.Removed, gone));
            }
            foreach (RzDevice device in found.Where(d => !_devices.ContainsKey(d.Handle)))
            {
                _devices[device.Handle] = device;
                DeviceChange?.Invoke(this, new DeviceChangeEventArgs(DeviceChangeType.Arrived, device));
            }
        }

        internal static bool ReadSysfsIds(string folder, out int vid, out int pid)
        {
            vid = pid = 0;
            try
            {
                string vidFile = Path.Combine(folder, "idVendor");
                string pidFile = Path.Combine(folder, "idProduct");
                return File.Exists(vidFile) && File.Exists(pidFile)
                    && int.TryParse(File.ReadAllText(vidFile).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vid)
                    && int.TryParse(File.ReadAllText(pidFile).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pid);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static List<RzDevice> ReadSysfs()
        {
            var result = new List<RzDevice>();
            if (!Directory.Exists(SysfsUsbDevices))
            {
                return result;
            }
            foreach (string folder in Directory.GetDirectories(SysfsUsbDevices))
            {
                int vid, pid;
                if (ReadSysfsIds(folder, out vid, out pid))
                {
                    result.Add(new RzDevice(folder, vid, pid));
                }
            }
            return result;
        }

        private static List<RzDevice> ReadWindows()
        {
            var result = new List<RzDevice>();
            using (var searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%'"))
            {
                foreach (ManagementBaseObject entity in searcher.Get())
                {
                    string id = entity["DeviceID"] as string;
                    Match match = id == null ? Match.Empty : WindowsIds.Match(id);
                    if (match.Success)
                    {
                        result.Add(new RzDevice(id, int.Parse(match.Groups[1].Value, NumberStyles.HexNumber), int.Parse(match.Groups[2].Value, NumberStyles.HexNumber)));
                    }
                }
            }
            return result;
        }
    }
}
