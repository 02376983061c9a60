using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using Ixtelin.Emily.Common;

namespace Ixtelin.UpdateClient
{
    public enum InstallerItemState
    {
        Undefined,
        DownloadSucceeded,
        DownloadFailed,
        DownloadFailedNotFound,
        DownloadTimedOut,
        /// <summary>The file arrived but does not match the module's checksum.</summary>
        DownloadCorrupted
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(object tag, long bytesReceived)
        {
            Tag = tag;
            BytesReceived = bytesReceived;
        }

        public object Tag { get; private set; }

        /// <summary>Bytes of the current file received so far.</summary>
        public long BytesReceived { get; private set; }
    }

    /// <summary>
    /// One work item to download (from its module's DownloadURL into DownloadFolder) and install.
    /// </summary>
    public class InstallerItem
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int TimeoutMs = 60000;

        public InstallerItem(UpdaterWorkItem workItem)
        {
            WorkItem = workItem;
            ItemState = InstallerItemState.Undefined;
            DownloadFolder = Path.Combine(Path.GetTempPath(), "RzUpdater");
        }

        public UpdaterWorkItem WorkItem { get; private set; }

        public InstallerItemState ItemState { get; set; }

        /// <summary>Why the last download failed; null after a good one.</summary>
        public Exception downloadException;

        public string DownloadFolder { get; set; }

        public string Description
        {
            get
            {
                IxtelinUpdate update = WorkItem.UpdateItem;
                return string.Format("{0} {1}", string.IsNullOrEmpty(update.DisplayName) ? update.Name : update.DisplayName, update.Version);
            }
        }

        /// <summary>
        /// Downloads the module's file synchronously, raising progress (with tag) per block, and
        /// checks it against the module's checksum (MD5, or SHA256 when ChecksumAlgorithm says so).
        /// Sets ItemState to the outcome and, on success, the module's FileName to the local file.
        /// </summary>
        public void Download(object tag, EventHandler<DownloadProgressEventArgs> progress)
        {
            IxtelinUpdate update = WorkItem.UpdateItem;
            downloadException = null;
            string localFile = null;
            try
            {
                Directory.CreateDirectory(DownloadFolder);
                string name = Path.GetFileName(string.IsNullOrEmpty(update.FileName) ? new Uri(update.DownloadURL).LocalPath : update.FileName);
                localFile = Path.Combine(DownloadFolder, name);
                _logger.Debug("{0}: [{1}] to [{2}]", MethodBase.GetCurrentMethod().Name, update.DownloadURL, localFile);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(update.DownloadURL);
                request.Timeout = TimeoutMs;
                request.ReadWriteTimeout = TimeoutMs;
                string checksum;
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream file = File.Create(localFile))
                using (HashAlgorithm hash = "SHA256".Equals(update.ChecksumAlgorithm, StringComparison.OrdinalIgnoreCase) ? (HashAlgorithm)SHA256.Create() : MD5.Create())
                {
                    byte[] buffer = new byte[81920];
                    long received = 0;
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        file.Write(buffer, 0, count);
                        hash.TransformBlock(buffer, 0, count, null, 0);
                        received += count;
                        progress?.Invoke(this, new DownloadProgressEventArgs(tag, received));
                    }
                    hash.TransformFinalBlock(buffer, 0, 0);
                    checksum = BitConverter.ToString(hash.Hash).Replace("-", "");
                }

                if (!string.IsNullOrEmpty(update.Checksum) && !string.Equals(checksum, update.Checksum.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(localFile);
                    downloadException = new InvalidDataException(string.Format("Checksum of [{0}] is {1}, expected {2}", update.DownloadURL, checksum, update.Checksum));
                    ItemState = InstallerItemState.DownloadCorrupted;
                    return;
                }
                update.FileName = localFile;
                ItemState = InstallerItemState.DownloadSucceeded;
            }
            catch (WebException e)
            {
                downloadException = e;
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    ItemState = InstallerItemState.DownloadTimedOut;
                }
                else if (e.Status == WebExceptionStatus.ProtocolError && response != null &&
                    (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Forbidden))
                {
                    ItemState = InstallerItemState.DownloadFailedNotFound;
                }
                else
                {
                    ItemState = InstallerItemState.DownloadFailed;
                }
            }
            catch (Exception e)
            {
                downloadException = e;
                ItemState = InstallerItemState.DownloadFailed;
            }
            if (ItemState != InstallerItemState.DownloadSucceeded)
            {
                _logger.Debug("{0}: {1} for [{2}]: {3}", MethodBase.GetCurrentMethod().Name, ItemState, update.DownloadURL, downloadException);
            }
        }
    }
}
