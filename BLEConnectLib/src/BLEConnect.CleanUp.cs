using System;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Enumeration;

namespace BLEConnectLib
{
    public partial class BLEConnect
    {
        // Ends a search or a connection so the next FindDevice/Connect starts afresh; never throws (the finalizer calls it).
        private void CleanUp()
        {
            try
            {
                if (null != _timer)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if (null != watcher && (DeviceWatcherStatus.Started == watcher.Status || DeviceWatcherStatus.EnumerationCompleted == watcher.Status))
                {
                    watcher.Stop();
                }
                watcher = null;

                if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                {
                    advertisementWatcher.Stop();
                }
                advertisementWatcher = null;

                if (null != _characteristicRead)
                {
                    _characteristicRead.ValueChanged -= Characteristic_ValueChanged;
                    _characteristicRead = null;
                }
                _characteristicWrite = null;

                if (null != _devService)
                {
                    _devService.Dispose();
                    _devService = null;
                }

                if (null != _selectedDevice)
                {
                    _selectedDevice.Dispose();
                    _selectedDevice = null;
                }

                _deviceDiscovered = null;
                _deviceSelectedInfo = null;
                _devicesList.Clear();
                _advertisementList.Clear();
            }
            catch (Exception e)
            {
                LogWriter.Log("CleanUp exception");
                LogWriter.Log(e.Message);
            }
        }
    }
}
