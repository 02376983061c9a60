// Stand-in for Windows.Devices.Enumeration (Windows Runtime): a device watcher over the simulated peripherals of
// SimulatedRadio. It reports each peripheral (Added), then completes its enumeration after a scan of ScanDuration ms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Windows.Foundation;
using WinRT.Simulation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown = 0,
        AssociationEndpoint = 5
    }

    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopping = 3,
        Stopped = 4,
        Aborted = 5
    }

    public enum DeviceAccessStatus
    {
        Unspecified = 0,
        Allowed = 1,
        DeniedByUser = 2,
        DeniedBySystem = 3
    }

    public sealed class DeviceInformation
    {
        internal DeviceInformation(string id, string name, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Properties = properties;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        // The AQS filter is not read: the simulated radio only has Bluetooth LE peripherals.
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(additionalProperties ?? Enumerable.Empty<string>());
        }
    }

    public sealed class DeviceInformationUpdate
    {
    }

    public sealed class DeviceWatcher
    {
        private readonly List<string> _properties;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        internal DeviceWatcher(IEnumerable<string> properties)
        {
            _properties = properties.ToList();
            Status = DeviceWatcherStatus.Created;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        // The simulated peripherals never change while watched.
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated { add { } remove { } }
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            IReadOnlyList<SimulatedPeripheral> peripherals = SimulatedRadio.Peripherals;

            lock (SimulatedRadio.Air)
            {
                if (DeviceWatcherStatus.Started == Status || DeviceWatcherStatus.EnumerationCompleted == Status)
                {
                    return;
                }

                Status = DeviceWatcherStatus.Started;
                _stop.Reset();
            }

            new Thread(() => Enumerate(peripherals)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (SimulatedRadio.Air)
            {
                if (DeviceWatcherStatus.Started != Status && DeviceWatcherStatus.EnumerationCompleted != Status)
                {
                    return;
                }

                // This goes straight to Stopped and raises Stopped on the caller's thread; Windows
                // first reports Stopping and raises Stopped later.
                Status = DeviceWatcherStatus.Stopped;
                _stop.Set();
            }

            Stopped?.Invoke(this, null);
        }

        private void Enumerate(IReadOnlyList<SimulatedPeripheral> peripherals)
        {
            foreach (SimulatedPeripheral peripheral in peripherals)
            {
                lock (SimulatedRadio.Air)
                {
                    if (DeviceWatcherStatus.Started != Status)
                    {
                        return;
                    }
                }

                // Raised outside the lock: a handler may connect, which takes it on another thread.
                Added?.Invoke(this, Describe(peripheral));
            }

            if (_stop.WaitOne(SimulatedRadio.ScanDuration))
            {
                return;
            }

            lock (SimulatedRadio.Air)
            {
                if (DeviceWatcherStatus.Started != Status)
                {
                    return;
                }

                Status = DeviceWatcherStatus.EnumerationCompleted;
            }

            EnumerationCompleted?.Invoke(this, null);
        }

        private DeviceInformation Describe(SimulatedPeripheral peripheral)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();

            if (_properties.Contains("System.Devices.Aep.DeviceAddress"))
            {
                properties["System.Devices.Aep.DeviceAddress"] = peripheral.AddressText;
            }

            if (_properties.Contains("System.Devices.Aep.Bluetooth.Le.IsConnectable"))
            {
                // This is always true here, whatever the peripheral; Windows reports the value the
                // device advertises.
                properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] = true;
            }

            return new DeviceInformation(peripheral.Id, peripheral.Name, properties);
        }
    }
}
