// Stand-in for Windows.Devices.Bluetooth.Advertisement (Windows Runtime): an advertisement watcher that raises an
// advertisement of each simulated peripheral of SimulatedRadio every AdvertisementInterval ms while started,
// leaving out those weaker than the signal strength filter's in-range threshold.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Windows.Foundation;
using Windows.Storage.Streams;
using WinRT.Simulation;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Aborted = 4
    }

    public sealed class BluetoothLEManufacturerData
    {
        internal BluetoothLEManufacturerData(byte[] data)
        {
            Data = data.AsBuffer();
        }

        public IBuffer Data { get; private set; }
    }

    public sealed class BluetoothLEAdvertisement
    {
        internal BluetoothLEAdvertisement(byte[] manufacturerData)
        {
            ManufacturerData = new List<BluetoothLEManufacturerData>();

            if (manufacturerData.Length > 0)
            {
                ManufacturerData.Add(new BluetoothLEManufacturerData(manufacturerData));
            }
        }

        public IList<BluetoothLEManufacturerData> ManufacturerData { get; private set; }
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(SimulatedPeripheral peripheral)
        {
            BluetoothAddress = peripheral.Address;
            RawSignalStrengthInDBm = peripheral.SignalStrength;
            Advertisement = new BluetoothLEAdvertisement(peripheral.ManufacturerData);
        }

        public ulong BluetoothAddress { get; private set; }
        public short RawSignalStrengthInDBm { get; private set; }
        public BluetoothLEAdvertisement Advertisement { get; private set; }
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        public BluetoothLEAdvertisementWatcher()
        {
            SignalStrengthFilter = new BluetoothSignalStrengthFilter();
            Status = BluetoothLEAdvertisementWatcherStatus.Created;
        }

        public BluetoothSignalStrengthFilter SignalStrengthFilter { get; set; }

        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; }

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs> Received;
        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs> Stopped;

        public void Start()
        {
            IReadOnlyList<SimulatedPeripheral> peripherals = SimulatedRadio.Peripherals;

            lock (SimulatedRadio.Air)
            {
                if (BluetoothLEAdvertisementWatcherStatus.Started == Status)
                {
                    return;
                }

                Status = BluetoothLEAdvertisementWatcherStatus.Started;
                _stop.Reset();
            }

            new Thread(() => Listen(peripherals)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (SimulatedRadio.Air)
            {
                if (BluetoothLEAdvertisementWatcherStatus.Started != Status)
                {
                    return;
                }

                // This goes straight to Stopped and raises Stopped on the caller's thread; the
                // Windows watcher passes through Stopping and raises Stopped later.
                Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
                _stop.Set();
            }

            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs());
        }

        private void Listen(IReadOnlyList<SimulatedPeripheral> peripherals)
        {
            do
            {
                // Only the in-range threshold filters here; Windows also applies the filter's
                // out-of-range threshold and timeout.
                short? threshold = null == SignalStrengthFilter ? null : SignalStrengthFilter.InRangeThresholdInDBm;

                foreach (SimulatedPeripheral peripheral in peripherals.Where(p => !threshold.HasValue || p.SignalStrength >= threshold.Value))
                {
                    lock (SimulatedRadio.Air)
                    {
                        if (BluetoothLEAdvertisementWatcherStatus.Started != Status)
                        {
                            return;
                        }
                    }

                    // Raised outside the lock: a handler may connect, which takes it on another thread.
                    Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs(peripheral));
                }
            }
            while (!_stop.WaitOne(SimulatedRadio.AdvertisementInterval));
        }
    }
}
