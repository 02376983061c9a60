/*
 * Replaces remote image URLs in product and software module data with paths to local copies kept
 * in an ImageCache folder under the installer application folder. Each public call runs its work
 * on a task, and the objects passed in are changed in place, so callers see local paths only once
 * the task completes. For each http or ftp URL, a HEAD request yields the ETag, final file name
 * and length. The file is downloaded unless it is already cached at that length, and the URL is
 * swapped only when the saved file's length matches. When the HEAD request fails, a file already
 * cached under the URL's last segment is used instead, so images can still show offline.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using log4net;

namespace Ixtelin.WelmeVia
{
    public class ImageCacher : IImageCacher
    {
        /// <summary>
        /// Timeout for the HEAD request, in milliseconds (150 seconds).
        /// </summary>
        private const int Timeout = 150000;

        private readonly IInstallFilePathFactory installFilePathFactory;

        private readonly ILog logger;

        private readonly ISimpleDownloader simpleDownloader;

        /// <summary>
        /// All three dependencies are stored as given; the logger is null-checked before each use,
        /// so it may be null.
        /// </summary>
        public ImageCacher(IInstallFilePathFactory installFilePathFactory, ILog logger, ISimpleDownloader simpleDownloader)
        {
            this.installFilePathFactory = installFilePathFactory;
            this.logger = logger;
            this.simpleDownloader = simpleDownloader;
        }

        #region Implementation of IImageCacher

        /// <summary>
        /// Walks every module's marketing image, additional marketing material and icon sources one
        /// after another on a single background task.
        /// </summary>
        public Task CacheInternetImages(SoftwareModulesList softwareModules)
        {
            // The returned task completes once every image has been tried; an exception not caught
            // inside, such as one from a null entry, faults it.
            return Task.Factory.StartNew(
                () =>
                    {
                        OnCacheSoftwareModuleImages(softwareModules);
                    });
        }

        /// <summary>
        /// Only the product's ImageSource is cached.
        /// </summary>
        public Task CacheInternetImages(ProductInfo productInfo)
        {
            return Task.Factory.StartNew(
                () =>
                    {
                        OnCacheProductInfoImages(productInfo);
                    });
        }

        #endregion

        /// <summary>
        /// Only strings starting with http or ftp, in any case, are handled, which also covers
        /// https; local paths and empty values are left as they are.
        /// </summary>
        private void CacheMarketingImage(MarketingMaterial marketingMaterial)
        {
            if (!string.IsNullOrEmpty(marketingMaterial.Image))
            {
                if (marketingMaterial.Image.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)
                    || marketingMaterial.Image.StartsWith("ftp", StringComparison.CurrentCultureIgnoreCase))
                {
                    long contentLength;
                    string etag, fileName;
                    // After a successful HEAD, Image is replaced only if the file on disk has
                    // exactly the server's Content-Length; a missing Content-Length reads as -1,
                    // so that check never passes and the URL is kept.
                    if (GetContentInfo(marketingMaterial.Image, out contentLength, out etag, out fileName))
                    {
                        var downloadedFilePath = DownloadImage(marketingMaterial.Image, contentLength, etag, fileName);
                        if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
                        {
                            if ((new FileInfo(downloadedFilePath)).Length == contentLength)
                            {
                                marketingMaterial.Image = downloadedFilePath;
                            }
                        }
                    }
                    else
                    {
                        // The HEAD request failed, so this falls back to any cached copy matching
                        // the URL's last segment, whatever its ETag.
                        if (GetOfflineContentInfo(marketingMaterial.Image, out fileName))
                        {
                            marketingMaterial.Image = fileName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the MarketingMaterial overload, applied to the module's MarketingImage
        /// field.
        /// </summary>
        private void CacheMarketingImage(ISoftwareModule softwareModule)
        {
            if (!string.IsNullOrEmpty(softwareModule.MarketingImage))
            {
                if (softwareModule.MarketingImage.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)
                    || softwareModule.MarketingImage.StartsWith("ftp", StringComparison.CurrentCultureIgnoreCase))
                {
                    long contentLength;
                    string etag, fileName;
                    if (GetContentInfo(softwareModule.MarketingImage, out contentLength, out etag, out fileName))
                    {
                        var downloadedFilePath = DownloadImage(softwareModule.MarketingImage, contentLength, etag, fileName);
                        if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
                        {
                            if ((new FileInfo(downloadedFilePath)).Length == contentLength)
                            {
                                softwareModule.MarketingImage = downloadedFilePath;
                            }
                        }
                    }
                    else
                    {
                        if (GetOfflineContentInfo(softwareModule.MarketingImage, out fileName))
                        {
                            softwareModule.MarketingImage = fileName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the intended cache path even when the download fails or throws, so callers must
        /// check that the file exists and has the right length before using it.
        /// </summary>
        private string DownloadImage(string marketingImage, long contentLength, string etag, string fileName)
        {
            // The file is named after both ETag and file name, so a changed image on the server
            // gets a new cache entry rather than reusing the old one. Only the ETag's last part is
            // used, so a weak (W/) or slashed ETag keeps the file in the ImageCache folder.
            var downloadedFilePath = Path.Combine(installFilePathFactory.GetInstallerApplicationFolder(), "ImageCache",
                string.Format("{0}_{1}", Path.GetFileName(etag), fileName));

            // A cached file of the expected length is reused without a download; a missing file,
            // or one of another length such as a partial earlier download, is fetched again.
            if (!File.Exists(downloadedFilePath) || (new FileInfo(downloadedFilePath)).Length != contentLength)
            {
                try
                {
                    // The ImageCache folder is created on first use.
                    var folder = Path.GetDirectoryName(downloadedFilePath);
                    if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    var url = marketingImage;
                    string urlFileName;
                    string errorMsg;
                    Exception exception;

                    // A false result logs the downloader's message and exception, and anything
                    // thrown here is logged by the catch below; neither case stops the caller.
                    var result = simpleDownloader.DownloadFile(url, downloadedFilePath, out urlFileName, out errorMsg, out exception, true, 3);
                    if (!result)
                    {
                        logger?.Error(errorMsg, exception);
                    }
                }
                catch (Exception e)
                {
                    if (logger != null)
                    {
                        logger.Error($"Error downloading image ({marketingImage}): {e.Message}", e);
                    }
                }
            }

            return downloadedFilePath;
        }

        /// <summary>
        /// Sends a HEAD request so only headers are fetched. On success the out values hold the
        /// unquoted ETag, the last path segment of the response URI and the Content-Length; on any
        /// exception they are null, null and -1, and false is returned.
        /// </summary>
        private bool GetContentInfo(string url, out long contentLength, out string etag, out string fileName)
        {
            bool success;

            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = Timeout;
                req.UserAgent = VersionUtil.GetLwiVersionString();
                using (var response = req.GetResponse())
                {
                    etag = response.Headers[HttpResponseHeader.ETag];
                    // ResponseUri is the address that answered after any redirects, so the cache
                    // file name follows the final URL.
                    fileName = response.ResponseUri.Segments.LastOrDefault();
                    contentLength = response.ContentLength;
                    if (!string.IsNullOrEmpty(etag))
                    {
                        // ETags arrive in quotes; removing them keeps quote characters out of the
                        // cache file name.
                        etag = etag.Replace("\"", string.Empty);
                    }

                    success = true;
                }
            }
            catch (Exception e)
            {
                etag = null;
                fileName = null;
                contentLength = -1;
                success = false;

                if (logger != null)
                {
                    logger.Error($"Error getting content info in ImageCacher ({url}): {e.Message}", e);
                }
            }

            return success;
        }

        /// <summary>
        /// Returns true only if a matching file exists; a malformed URL or a missing ImageCache
        /// folder throws and is caught, giving false with a null file name.
        /// </summary>
        private bool GetOfflineContentInfo(string url, out string fileName)
        {
            var success = false;
            try
            {
                var offlineCacheFolder = Path.Combine(installFilePathFactory.GetInstallerApplicationFolder(), "ImageCache");
                // Only the last path segment of the URL, without its query, is matched against
                // cached files.
                var searchedFilenameToTest = new Uri(url).Segments.LastOrDefault();
                if (!string.IsNullOrEmpty(searchedFilenameToTest))
                {
                    // Matching on the end of the name after the ETag's "_" finds files saved with
                    // the ETag prefix; if several match, the first enumerated is taken, whichever
                    // version it is.
                    fileName = Directory.EnumerateFiles(offlineCacheFolder).FirstOrDefault(f => f.EndsWith("_" + searchedFilenameToTest, StringComparison.CurrentCultureIgnoreCase));
                    // File.Exists returns false for a null name, so when nothing matches, success
                    // stays false.
                    if (File.Exists(fileName))
                    {
                        success = true;
                    }
                }
                else
                {
                    fileName = null;
                }
            }
            catch (Exception e)
            {
                fileName = null;
                success = false;

                if (logger != null)
                {
                    logger.Error("Error getting offline content info in ImageCacher (" + url + "): " + e.Message, e);
                }
            }

            return success;
        }

        /// <summary>
        /// Unlike the other image handlers, this keeps the icon's Url and stores the local path in
        /// its Cache field.
        /// </summary>
        private void OnCacheIconSourceImages(IconSource iconSource)
        {
            if (!string.IsNullOrEmpty(iconSource.Url))
            {
                if (iconSource.Url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)
                    || iconSource.Url.StartsWith("ftp", StringComparison.CurrentCultureIgnoreCase))
                {
                    long contentLength;
                    string etag, fileName;
                    if (GetContentInfo(iconSource.Url, out contentLength, out etag, out fileName))
                    {
                        var downloadedFilePath = DownloadImage(iconSource.Url, contentLength, etag, fileName);
                        if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
                        {
                            if ((new FileInfo(downloadedFilePath)).Length == contentLength)
                            {
                                iconSource.Cache = downloadedFilePath;
                            }
                        }
                    }
                    else
                    {
                        if (GetOfflineContentInfo(iconSource.Url, out fileName))
                        {
                            iconSource.Cache = fileName;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Same steps as CacheMarketingImage, writing the local path back into ImageSource.
        /// </summary>
        private void OnCacheProductInfoImages(ProductInfo productInfo)
        {
            if (!string.IsNullOrEmpty(productInfo.ImageSource))
            {
                if (productInfo.ImageSource.StartsWith("http", StringComparison.CurrentCultureIgnoreCase)
                    || productInfo.ImageSource.StartsWith("ftp", StringComparison.CurrentCultureIgnoreCase))
                {
                    long contentLength;
                    string etag, fileName;
                    if (GetContentInfo(productInfo.ImageSource, out contentLength, out etag, out fileName))
                    {
                        var downloadedFilePath = DownloadImage(productInfo.ImageSource, contentLength, etag, fileName);
                        if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
                        {
                            if ((new FileInfo(downloadedFilePath)).Length == contentLength)
                            {
                                productInfo.ImageSource = downloadedFilePath;
                            }
                        }
                    }
                    else
                    {
                        if (GetOfflineContentInfo(productInfo.ImageSource, out fileName))
                        {
                            productInfo.ImageSource = fileName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Modules are processed one at a time. Null material or icon collections are skipped, but
        /// the list itself and each module in it must be non-null.
        /// </summary>
        private void OnCacheSoftwareModuleImages(SoftwareModulesList softwareModules)
        {
            foreach (ISoftwareModule module in softwareModules)
            {
                CacheMarketingImage(module);
                if (module.AdditionalMarketingMaterial != null)
                {
                    foreach (MarketingMaterial additionalMaterial in module.AdditionalMarketingMaterial)
                    {
                        CacheMarketingImage(additionalMaterial);
                    }
                }

                if (module.IconSources != null)
                {
                    foreach (IconSource icon in module.IconSources)
                    {
                        OnCacheIconSourceImages(icon);
                    }
                }
            }
        }
    }
}
