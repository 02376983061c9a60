/*
 * Builds the download item for a software module by choosing a hash algorithm from the module's
 * hash fields and an item kind from its type and source URL. Each Create overload repeats the same
 * steps: pick SHA-256 if its hash is set, otherwise MD5; send non-web embedded-local and local
 * modules to their own item types and all others to a web DownloadItem with a new Downloader; then
 * wrap required modules in a CombinedDownloadItem. The overloads differ in which arguments reach
 * the web item, and the two-argument one also wraps primary modules.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    public class DownloadItemFactory : IDownloadItemFactory
    {

        /// <summary>
        /// Supplies both hashers; which one a module gets depends only on whether its SHA-256 value
        /// is present.
        /// </summary>
        private readonly IHashers hashers;

        private readonly ILog logger;

        public DownloadItemFactory(IHashers hashers, ILog logger)
        {
            this.hashers = hashers;
            this.logger = logger;
        }

        public IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath, string tempPath, int chunkSize)
        {
            IDownloadItem downloadItem;
            // Computed before the type checks, so a local or embedded module whose SourceUrl
            // starts with http or ftp still becomes a web DownloadItem.
            bool isWebUrl = IsWebUrl(softwareModule.SourceUrl);
            IHasher hasher;
            string expectedHashValue;
            // SHA-256 wins whenever set; otherwise MD5 is chosen even if Md5Hash is also null or
            // empty, and that value is passed on as the expected hash.
            if(!string.IsNullOrEmpty(softwareModule.Sha256Hash))
            {
                hasher = hashers.Sha256Hasher;
                expectedHashValue = softwareModule.Sha256Hash;
            }
            else
            {
                hasher = hashers.Md5Hasher;
                expectedHashValue = softwareModule.Md5Hash;
            }

            // The embedded check comes first, so a module matching both type checks becomes an
            // embedded-resource item.
            if (!isWebUrl && softwareModule is SoftwareModuleEmbeddedLocal)
            {
                // embedded local SoftwareModule
                downloadItem = new EmbeddedResourceDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else if (!isWebUrl && softwareModule is SoftwareModuleLocal)
            {
                // local SoftwareModule
                downloadItem = new ApplicationFolderDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else
            {
                // web SoftwareModule
                downloadItem = new DownloadItem(destinationPath, tempPath, hasher, expectedHashValue, chunkSize, softwareModule, new Downloader(logger, new IxtelinStopWatch()), logger);
            }

            // A required module is returned as a combined item holding just this one inner item,
            // so callers get the CombinedDownloadItem rather than the inner one.
            if (softwareModule.IsRequired)
            {
                downloadItem = new CombinedDownloadItem(new List<IDownloadItem> { downloadItem }, softwareModule, logger);
            }

            return downloadItem;
        }

        /// <summary>
        /// Same steps as the chunked overload, but the web DownloadItem gets no chunk size.
        /// </summary>
        public IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath, string tempPath)
        {
            IDownloadItem downloadItem;
            bool isWebUrl = IsWebUrl(softwareModule.SourceUrl);
            IHasher hasher;
            string expectedHashValue;
            if (!string.IsNullOrEmpty(softwareModule.Sha256Hash))
            {
                hasher = hashers.Sha256Hasher;
                expectedHashValue = softwareModule.Sha256Hash;
            }
            else
            {
                hasher = hashers.Md5Hasher;
                expectedHashValue = softwareModule.Md5Hash;
            }

            if (!isWebUrl && softwareModule is SoftwareModuleEmbeddedLocal)
            {
                // embedded local SoftwareModule
                downloadItem = new EmbeddedResourceDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else if (!isWebUrl && softwareModule is SoftwareModuleLocal)
            {
                // local SoftwareModule
                downloadItem = new ApplicationFolderDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else
            {
                // web SoftwareModule
                downloadItem = new DownloadItem(destinationPath, tempPath, hasher, expectedHashValue, softwareModule, new Downloader(logger, new IxtelinStopWatch()), logger);
            }

            if (softwareModule.IsRequired)
            {
                downloadItem = new CombinedDownloadItem(new List<IDownloadItem> { downloadItem }, softwareModule, logger);
            }

            return downloadItem;
        }

        /// <summary>
        /// Passes no temp path to the web DownloadItem, and unlike the other overloads also wraps
        /// primary modules.
        /// </summary>
        public IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath)
        {
            IDownloadItem downloadItem;
            bool isWebUrl = IsWebUrl(softwareModule.SourceUrl);
            IHasher hasher;
            string expectedHashValue;
            if (!string.IsNullOrEmpty(softwareModule.Sha256Hash))
            {
                hasher = hashers.Sha256Hasher;
                expectedHashValue = softwareModule.Sha256Hash;
            }
            else
            {
                hasher = hashers.Md5Hasher;
                expectedHashValue = softwareModule.Md5Hash;
            }

            if (!isWebUrl && softwareModule is SoftwareModuleEmbeddedLocal)
            {
                // embedded local SoftwareModule
                downloadItem = new EmbeddedResourceDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else if (!isWebUrl && softwareModule is SoftwareModuleLocal)
            {
                // local SoftwareModule
                downloadItem = new ApplicationFolderDownloadItem(destinationPath, softwareModule, hasher, expectedHashValue, logger);
            }
            else
            {
                // web SoftwareModule
                downloadItem = new DownloadItem(destinationPath, hasher, expectedHashValue, softwareModule, new Downloader(logger, new IxtelinStopWatch()), logger);
            }

            // Either flag alone is enough to wrap; a module that is neither is returned unwrapped.
            if (softwareModule.IsRequired || softwareModule.IsPrimaryModule)
            {
                downloadItem = new CombinedDownloadItem(new List<IDownloadItem> { downloadItem }, softwareModule, logger);
            }

            return downloadItem;
        }

        /// <summary>
        /// Groups items that already exist; displayedSoftwareModule is the module handed to the
        /// combined item, whatever modules the inner items came from.
        /// </summary>
        public IDownloadItem Create(List<IDownloadItem> combinedDownloadItems, ISoftwareModule displayedSoftwareModule)
        {
            return new CombinedDownloadItem(combinedDownloadItems, displayedSoftwareModule, logger);
        }

        private bool IsWebUrl(string url)
        {
            return !string.IsNullOrEmpty(url) && (url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase) || url.StartsWith("ftp", StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
