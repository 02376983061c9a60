// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile (Windows Runtime): the GATT service of a simulated
// peripheral with its write characteristic and its notifying read characteristic. A write is answered by the
// peripheral (SimulatedPeripheral.Answer) with a notification on the read characteristic, once the client has
// switched notifications on.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using WinRT.Simulation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }

    [Flags]
    public enum GattCharacteristicProperties : uint
    {
        None = 0,
        WriteWithoutResponse = 4,
        Write = 8,
        Notify = 16
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; private set; }
        public IReadOnlyList<GattDeviceService> Services { get; private set; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; private set; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; private set; }
    }

    public sealed class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status)
        {
            Status = status;
        }

        public GattCommunicationStatus Status { get; private set; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue)
        {
            CharacteristicValue = characteristicValue;
        }

        public IBuffer CharacteristicValue { get; private set; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly SimulatedPeripheral _peripheral;
        private readonly GattCharacteristic _read;
        private readonly GattCharacteristic _write;

        internal GattDeviceService(SimulatedPeripheral peripheral)
        {
            _peripheral = peripheral;
            _read = new GattCharacteristic(this, peripheral.ReadCharacteristic, GattCharacteristicProperties.Notify);
            _write = new GattCharacteristic(this, peripheral.WriteCharacteristic, GattCharacteristicProperties.Write | GattCharacteristicProperties.WriteWithoutResponse);
        }

        public Guid Uuid
        {
            get
            {
                return _peripheral.Service;
            }
        }

        internal bool Disposed { get; private set; }

        public Task<DeviceAccessStatus> RequestAccessAsync()
        {
            // This always gives Allowed; Windows can also answer DeniedByUser, DeniedBySystem or
            // Unspecified.
            return Task.FromResult(DeviceAccessStatus.Allowed);
        }

        public Task<GattCharacteristicsResult> GetCharacteristicsAsync(BluetoothCacheMode cacheMode)
        {
            // cacheMode is ignored here: every call gives the same two characteristics, where
            // Windows reads from its cache or from the device as asked.
            return Task.Run(() => new GattCharacteristicsResult(Disposed ? GattCommunicationStatus.Unreachable : GattCommunicationStatus.Success, new[] { _read, _write }));
        }

        // The peripheral's answer reaches the client a moment after the write, as a notification.
        internal void Answer(byte[] written)
        {
            byte[] answer = _peripheral.Answer(written);

            // on a thread of its own, as a radio would: a busy thread pool must not hold the answer back
            new System.Threading.Thread(() => { System.Threading.Thread.Sleep(20); _read.Notify(answer); }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly GattDeviceService _service;
        private bool _notifying = false;

        internal GattCharacteristic(GattDeviceService service, Guid uuid, GattCharacteristicProperties properties)
        {
            _service = service;
            Uuid = uuid;
            CharacteristicProperties = properties;
        }

        public Guid Uuid { get; private set; }
        public GattCharacteristicProperties CharacteristicProperties { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            if (!CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify) || _service.Disposed)
            {
                return Task.FromResult(GattCommunicationStatus.ProtocolError);
            }

            _notifying = GattClientCharacteristicConfigurationDescriptorValue.Notify == clientCharacteristicConfigurationDescriptorValue;

            return Task.FromResult(GattCommunicationStatus.Success);
        }

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            if (_service.Disposed)
            {
                return Task.FromResult(new GattWriteResult(GattCommunicationStatus.Unreachable));
            }

            if (!CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write) && !CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse))
            {
                return Task.FromResult(new GattWriteResult(GattCommunicationStatus.ProtocolError));
            }

            CryptographicBuffer.CopyToByteArray(value, out byte[] written);

            _service.Answer(written);

            return Task.FromResult(new GattWriteResult(GattCommunicationStatus.Success));
        }

        internal void Notify(byte[] value)
        {
            if (_notifying && !_service.Disposed)
            {
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(value.AsBuffer()));
            }
        }
    }
}
