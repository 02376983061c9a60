// Stand-in for the Bluetooth radio of a Windows PC and the Bluetooth LE peripherals around it (no real radio).
// The peripherals come from a text file named by the environment variable BLE_PERIPHERALS, one a line:
//   name | address | manufacturer data (hex) | signal strength (dBm) | service uuid | write uuid | read uuid
// Blank lines and lines starting with # are skipped. A peripheral answers each write on its write characteristic
// with a notification on its read characteristic that echoes the bytes written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WinRT.Simulation
{
    public sealed class SimulatedPeripheral
    {
        private readonly List<byte[]> _written = new List<byte[]>();

        public string Name { get; private set; }
        public ulong Address { get; private set; }
        public byte[] ManufacturerData { get; private set; }
        public short SignalStrength { get; private set; }
        public Guid Service { get; private set; }
        public Guid WriteCharacteristic { get; private set; }
        public Guid ReadCharacteristic { get; private set; }

        public string AddressText
        {
            get
            {
                string hex = Address.ToString("x12");
                return string.Join(":", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 2, 2)));
            }
        }

        public string Id
        {
            get
            {
                return "BluetoothLE#BluetoothLE" + SimulatedRadio.AdapterAddress + "-" + AddressText;
            }
        }

        // Every value written to the write characteristic, oldest first.
        public List<byte[]> Written
        {
            get
            {
                lock (_written)
                {
                    return _written.ToList();
                }
            }
        }

        internal byte[] Answer(byte[] written)
        {
            lock (_written)
            {
                _written.Add(written);
            }

            return (byte[])written.Clone();
        }

        internal static SimulatedPeripheral Parse(string line)
        {
            string[] parts = line.Split('|').Select(p => p.Trim()).ToArray();

            if (7 != parts.Length)
            {
                throw new FormatException("expected 7 fields separated by |: " + line);
            }

            string data = parts[2].Replace(" ", string.Empty);

            return new SimulatedPeripheral
            {
                Name = parts[0],
                Address = Convert.ToUInt64(parts[1].Replace(":", string.Empty), 16),
                ManufacturerData = Enumerable.Range(0, data.Length / 2).Select(i => Convert.ToByte(data.Substring(i * 2, 2), 16)).ToArray(),
                SignalStrength = short.Parse(parts[3], CultureInfo.InvariantCulture),
                Service = new Guid(parts[4]),
                WriteCharacteristic = new Guid(parts[5]),
                ReadCharacteristic = new Guid(parts[6])
            };
        }
    }

    public static class SimulatedRadio
    {
        public const string PeripheralsVariable = "BLE_PERIPHERALS";

        internal const string AdapterAddress = "00:1a:7d:da:71:01";
        internal const int AdvertisementInterval = 100;
        internal const int ScanDuration = 1000;

        // One radio: the watchers check and change their state under this lock, and raise their events after leaving it.
        internal static readonly object Air = new object();

        private static string _loadedPath = null;
        private static DateTime _loadedTime;
        private static List<SimulatedPeripheral> _peripherals = new List<SimulatedPeripheral>();

        // The peripherals of the file BLE_PERIPHERALS names (read again when the file or its name changes).
        public static IReadOnlyList<SimulatedPeripheral> Peripherals
        {
            get
            {
                lock (Air)
                {
                    string path = Environment.GetEnvironmentVariable(PeripheralsVariable);

                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    {
                        _loadedPath = null;
                        _peripherals = new List<SimulatedPeripheral>();
                    }
                    else if (path != _loadedPath || File.GetLastWriteTimeUtc(path) != _loadedTime)
                    {
                        _peripherals = File.ReadAllLines(path)
                            .Select(l => l.Trim())
                            .Where(l => l.Length > 0 && !l.StartsWith("#"))
                            .Select(SimulatedPeripheral.Parse)
                            .ToList();
                        _loadedPath = path;
                        _loadedTime = File.GetLastWriteTimeUtc(path);
                    }

                    return _peripherals;
                }
            }
        }

        internal static SimulatedPeripheral FindById(string id)
        {
            return Peripherals.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }
    }
}
