/*
 * Queries a device-information service by posting an XML request for one device and parsing the
 * XML reply into a DeviceInfoRoot. DownloadDeviceInfo is the only network path;
 * DownloadDeviceCapabilities calls it for each device and merges capability strings, and
 * DownloadProductInfo calls it once or twice to choose a ProductInfo. Every method reports failure
 * through its errorMessage and exception out parameters, and each passes its retry count down, so
 * outer and inner retry loops multiply. The serializer is the one registered under the name
 * ServerXmlSerializer in the Unity container.
 */
using log4net;
using Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Ixtelin.WelmeVia
{
    public class ServerDeviceInfoDownloader : IServerDeviceInfoDownloader
    {
        /// <summary>
        /// Request timeout in milliseconds, that is 150 seconds per attempt.
        /// </summary>
        private const int Timeout = 150000;

        private readonly ILog logger;

        private readonly IXmlSerializer xmlSerializer;

        public ServerDeviceInfoDownloader([Dependency("ServerXmlSerializer")] IXmlSerializer xmlSerializer, ILog logger)
        {
            this.xmlSerializer = xmlSerializer;
            this.logger = logger;
        }

        /// <summary>
        /// Runs retries + 1 full passes over driverUpdates, which must not be null; the HashSet
        /// keeps each capability once, so repeated passes add no duplicates and the list order is
        /// not fixed. Each call overwrites errorMessage and exception, so the out values describe
        /// the last device handled in the last pass.
        /// </summary>
        public List<string> DownloadDeviceCapabilities(string url, List<DeviceData> driverUpdates, out string errorMessage, out Exception exception, uint retries)
        {
            errorMessage = null;
            exception = null;
            var capabilities = new HashSet<string>();
            for (var i = 0; i <= retries; i++)
            {
                foreach (var deviceData in driverUpdates)
                {
                    try
                    {
                        logger.DebugFormat(string.Format("downloading capabilities for device vid: {0} pid: {1}", deviceData.VID, deviceData.PID));
                        var deviceInfo = DownloadDeviceInfo(url, deviceData, out errorMessage, out exception, retries);
                        // A null reply keeps the error DownloadDeviceInfo reported for this device.
                        var device = deviceInfo?.Device;
                        // A reply with no Device or no Capabilities adds nothing for that device.
                        if (device?.Capabilities != null)
                        {
                            foreach (var capability in device.Capabilities)
                            {
                                capabilities.Add(capability);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception here replaces whatever the inner call reported, and the
                        // loop moves on to the next device.
                        exception = ex;
                        errorMessage = ex.Message;
                    }
                }
            }
            return capabilities.ToList();
        }

        /// <summary>
        /// Tries up to retries + 1 times and stops at the first attempt whose reply is non-empty
        /// and deserializes to a non-null DeviceInfoRoot. On total failure it returns null with
        /// errorMessage from the last attempt; exception holds the latest thrown exception and is
        /// not cleared by a later successful attempt.
        /// </summary>
        public DeviceInfoRoot DownloadDeviceInfo(string url, DeviceData deviceData, out string errorMessage, out Exception exception, uint retries = 0)
        {
            var succeeded = false;
            errorMessage = string.Empty;
            exception = null;
            DeviceInfoRoot deviceInfoRoot = null;
            for (var i = 0; i <= retries && !succeeded; i++)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";                       // Set the Method property of the request to POST.
                    request.Timeout = Timeout;
                    request.UserAgent = VersionUtil.GetLwiVersionString();
                    
                    // The body names the OS as WINDOWS, sets Arch to "64" or "32" from the OS
                    // bitness (a 32-bit process on 64-bit Windows still sends "64"), and sets
                    // OSVer to the major version number alone.
                    DeviceInfoRequestRoot payload = new DeviceInfoRequestRoot(new Platform("WINDOWS")
                    {
                        Arch = Environment.Is64BitOperatingSystem ? "64" : "32",
                        OSVer = Environment.OSVersion.Version.Major.ToString(),
                    }, deviceData);

                    var requestXml = xmlSerializer.Serialize(payload);
                    // When serialization yields nothing, no body is written before the response is
                    // requested.
                    if (!string.IsNullOrEmpty(requestXml))
                    {
                        // Get the binary data to POST
                        var byteArray = Encoding.UTF8.GetBytes(requestXml);

                        // Write (POST) the data to the RequestStream
                        using (var dataStream = request.GetRequestStream())
                        {
                            dataStream.Write(byteArray, 0, byteArray.Length);
                        }
                    }
                   
                    string serverReply = null;
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                serverReply = reader.ReadToEnd();
                            }
                        }
                    }
               
                    // An empty reply counts as a failed attempt, and so does a reply the
                    // serializer turns into null.
                    if (!string.IsNullOrEmpty(serverReply))
                    {
                        succeeded = true;
                        errorMessage = string.Empty;
                        deviceInfoRoot = xmlSerializer.DeserializeString<DeviceInfoRoot>(serverReply);

                        if (deviceInfoRoot == null)
                        {
                            succeeded = false;
                            errorMessage = string.Format("Error downloading file ({0}): deserializing response failed", url);
                        }
                    }
                    else
                    {
                        succeeded = false;
                        errorMessage = string.Format("Error downloading file ({0}): response is null or empty", url);
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    errorMessage = string.Format("Error downloading file ({0}): {1}", url, ex.Message);
                    succeeded = false;
                }
            }

            return deviceInfoRoot;
        }

        public ProductInfo DownloadProductInfo(string url, DeviceData deviceData, out string errorMessage, out Exception exception, uint retries = 0)
        {
            var succeeded = false;
            errorMessage = string.Empty;
            exception = null;
            ProductInfo productInfo = null;
            
            // Keeps only the low 16 bits of the PID: 0x00051234 becomes 0x1234, while a PID that
            // already fits in 16 bits is unchanged and leads to a single query.
            var nonInstancedPID = deviceData.PID & 0x0000FFFF;

            // Each outer attempt calls DownloadDeviceInfo with the same retries value, so with
            // retries = 2 one attempt can make up to three requests and the first query alone up
            // to nine.
            for (var i = 0; i <= retries && !succeeded; i++)
            {
                try
                {
                    var deviceInfoRoot = DownloadDeviceInfo(url, deviceData, out errorMessage, out exception, retries);

                    // A null reply leaves succeeded false, so the next outer attempt repeats the
                    // query.
                    if (deviceInfoRoot == null)
                    {
                        continue;
                    }

                    succeeded = true;
                    
                    // Default result: the ProductInfo of the first non-null module in the reply
                    // for the PID as given, or null if that reply has no device or modules.
                    productInfo = deviceInfoRoot?.Device?.ModuleList?.FirstOrDefault(m => m != null)?.ProductInfo;

                    // Only a PID with bits set above the low 16 leads to a second query for the
                    // 16-bit PID.
                    if (nonInstancedPID != deviceData.PID)
                    {
                        var nonInstancedDeviceData = new DeviceData(deviceData.VID, nonInstancedPID);
                        var nonInstancedDeviceInfoRoot = DownloadDeviceInfo(url, nonInstancedDeviceData, out errorMessage, out exception, retries);

                        // A failed second query makes the outer loop run both queries again; if
                        // this happens on the last attempt, the value set above from the first
                        // reply is what gets returned.
                        if (nonInstancedDeviceInfoRoot == null)
                        {
                            succeeded = false;
                            continue;
                        }

                        var moduleList = nonInstancedDeviceInfoRoot.Device?.ModuleList;
                        if (moduleList != null)
                        {
                            // Takes the first module of the full-PID reply that Except, using
                            // Module's default equality, does not find in the 16-bit reply's
                            // module list.
                            productInfo =
                                deviceInfoRoot?.Device?.ModuleList?.Except(moduleList).FirstOrDefault(m => m != null)?.ProductInfo;
                        }
                        
                        // Falls back to the first non-null module of the 16-bit reply when the
                        // step above gives nothing.
                        if (productInfo == null)
                        {
                            productInfo = nonInstancedDeviceInfoRoot.Device?.ModuleList?.FirstOrDefault(m => m != null)?.ProductInfo;
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    errorMessage = string.Format("Error downloading file ({0}): {1}", url, ex.Message);
                    succeeded = false;
                }
            }

            return productInfo;
        }
    }
}
