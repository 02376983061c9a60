/*
 * Service abstractions the installer depends on: hashing, image caching, manifest conversion,
 * analytics credentials, a stopwatch, wrapped web types, file downloaders and Windows service
 * control. Web access is layered: IIxtelinWebRequest.Create yields a request, GetResponse a
 * response, and that response's stream is read in chunks through IIxtelinStream.Read. Download and
 * service operations report success as a bool rather than by throwing.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtelin.WelmeVia
{
    public interface IHashers
    {
        /// <summary>
        /// Two hashers chosen by algorithm, MD5 and SHA-256, behind the same IHasher type.
        /// </summary>
        IHasher Md5Hasher { get; }
        IHasher Sha256Hasher { get; }
    }

    public interface IImageCacher
    {
        /// <summary>
        /// Both overloads return a Task, so callers must await it to know that caching has
        /// finished.
        /// </summary>
        Task CacheInternetImages(SoftwareModulesList softwareModules);
        Task CacheInternetImages(ProductInfo productInfo);
    }

    public interface IManifestConverter
    {
        ISoftwareModule Convert(string product, UpdateUtility.UpdateModule updateModule);
        SoftwareModulesList Convert(ServerManifestRoot manifest);
        SoftwareModulesList Convert(ServerManifestRoot manifest, int from);
        /// <summary>
        /// Builds a map from a string key to a list of strings; a map of the same shape reaches
        /// IModuleRegistrationHelper as productList.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> GetProductList(ServerManifestRoot manifest);
    }

    public interface IIxtelinBigDataCredentialProvider
    {
        /// <summary>
        /// Asynchronous and takes a CancellationToken, so a caller can abandon the credential
        /// request.
        /// </summary>
        Task<KinesisCredential> GetCredentialAsync(bool noAuth, string uuid, string userToken, CancellationToken cancelToken);
    }

    public interface IIxtelinStopWatch
    {
        bool IsRunning { get; }

        void Reset();
        /// <summary>
        /// Elapsed time comes in two units: whole milliseconds as a long, or seconds as a double.
        /// </summary>
        long SplitTimeInMilliSeconds();
        double SplitTimeInSeconds();
        void Start();
        void Stop();
    }

    public interface IIxtelinStream
    {
        /// <summary>
        /// Follows the Stream.Read parameter order of buffer, offset and count, and returns an int
        /// count.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);
    }

    public interface IIxtelinWebRequest
    {
        /// <summary>
        /// Create is an instance member that returns a new request for the URL, so a single
        /// instance works as a factory.
        /// </summary>
        IIxtelinWebRequest Create(string url);
        IIxtelinWebResponse GetResponse();
    }

    public interface IIxtelinWebResponse
    {
        IIxtelinStream GetResponseStream();
    }

    public interface IServerManifestDownloader
    {
        /// <summary>
        /// Failure comes back as false, with the message and exception in the out parameters;
        /// overwrite defaults to true and retries to 0.
        /// </summary>
        bool DownloadFile(string url, string destination, string fileName, out string errorMessage, out Exception exception, bool overwrite = true, uint retries = 0);
    }

    public interface ISimpleDownloader
    {
        /// <summary>
        /// The first form writes to a destination and reports the file name taken from the URL; the
        /// second returns a string and writes to no destination.
        /// </summary>
        bool DownloadFile(string url, string destination, out string urlFileName, out string errorMessage, out Exception exception, bool overwrite = true, uint retries = 0);
        string DownloadFile(string url, out string errorMessage, out Exception exception, uint retries = 0);
    }

    public interface IServicesHelper
    {
        /// <summary>
        /// Pause, Restart, Start and Stop each have an overload that also takes a timeout in
        /// milliseconds, and all of them return a bool.
        /// </summary>
        ServiceControllerStatus GetServiceStatus(string serviceName);
        bool IsServiceInstalled(string serviceName);
        bool PauseService(string serviceName);
        bool PauseService(string serviceName, int timeoutMilliSec);
        bool RestartService(string serviceName);
        bool RestartService(string serviceName, int timeoutMilliSec);
        bool StartService(string serviceName);
        bool StartService(string serviceName, int timeoutMilliSec);
        bool StopService(string serviceName);
        bool StopService(string serviceName, int timeoutMilliSec);
    }
}
