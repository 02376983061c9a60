// Stand-in for Windows.Devices.Bluetooth (Windows Runtime): opens a simulated peripheral of SimulatedRadio by its
// device id and lists its one GATT service.
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using WinRT.Simulation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1
    }

    public sealed class BluetoothSignalStrengthFilter
    {
        public short? InRangeThresholdInDBm { get; set; }
        public TimeSpan? OutOfRangeTimeout { get; set; }
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly SimulatedPeripheral _peripheral;
        private bool _disposed = false;

        private BluetoothLEDevice(SimulatedPeripheral peripheral)
        {
            _peripheral = peripheral;
        }

        // null when no peripheral has this id.
        public static Task<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return Task.Run(() =>
            {
                SimulatedPeripheral peripheral = SimulatedRadio.FindById(deviceId);

                return null == peripheral ? null : new BluetoothLEDevice(peripheral);
            });
        }

        public Task<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(BluetoothLEDevice));
            }

            // cacheMode is ignored and the status is always Success with the one service; Windows
            // can also report Unreachable.
            return Task.Run(() => new GattDeviceServicesResult(GattCommunicationStatus.Success, new[] { new GattDeviceService(_peripheral) }));
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
