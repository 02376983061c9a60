using System;
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Removes the installer's own files once it has finished.
    /// </summary>
    public interface ICleaner
    {
        void CleanUp();
    }

    /// <summary>
    /// Server queries about devices. Each returns its result and hands back errorMessage and
    /// exception as out values; DownloadDeviceCapabilities has no default for retries.
    /// </summary>
    public interface IServerDeviceInfoDownloader
    {
        List<string> DownloadDeviceCapabilities(string url, List<DeviceData> driverUpdates, out string errorMessage, out Exception exception, uint retries);
        DeviceInfoRoot DownloadDeviceInfo(string url, DeviceData deviceData, out string errorMessage, out Exception exception, uint retries = 0);
        ProductInfo DownloadProductInfo(string url, DeviceData deviceData, out string errorMessage, out Exception exception, uint retries = 0);
    }
}
