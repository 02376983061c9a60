/*
 * Downloads one software module's file from its SourceUrl to a destination path, going through a
 * temp file that is hash-checked and then moved into place. Start runs OnDownloadAsync on a
 * delegate's asynchronous thread. That method probes size and name with an HTTP HEAD request,
 * falling back to the module's own size. DoRealDownload then prepares directories, reuses or
 * discards existing files, picks a resume offset, retries IDownloader.DownloadTo, verifies the
 * hash and raises DownloadFinishedEvent. Pause, Unpause and Stop set flags on both this object and
 * the downloader under myLock. isDownloading blocks a second Start until an exit path clears it.
 * GetInfoAsync runs the size probe alone and reports it through GetInfoFinishedEvent.
 */
using System;

namespace Ixtelin.WelmeVia
{
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;

    using Ixtelin.WelmeVia.Resources;

    public class DownloadItem : IDownloadItem, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Chunk size handed to the downloader when the constructor without a chunkSize argument is
        /// used.
        /// </summary>
        private const int DefaultChunkSize = 4096;

        private const string HttpGet = "GET";

        private const string HttpHead = "HEAD";

        /// <summary>
        /// Milliseconds between checks of IsPaused while a finished transfer waits to be unpaused
        /// before reporting.
        /// </summary>
        private const int PauseWaitTime = 500;

        /// <summary>
        /// Applied to HttpWebRequest.Timeout, which is in milliseconds, for the HEAD probe in
        /// GetContentInfo.
        /// </summary>
        private const int Timeout = 150000; // 2.5 mins

        /// <summary>
        /// The double setters raise PropertyChanged only when the change exceeds this; progress
        /// moving from 50.000001 to 50.000005 stays silent.
        /// </summary>
        private const double Tolerance = 0.00001;

        #endregion

        private readonly int chunkSize;

        private readonly string destinationPath;

        private readonly string expectedHash;

        private readonly IHasher hasher;

        private readonly log4net.ILog logger;

        private readonly ISoftwareModule softwareModule;

        private readonly IDownloader downloader;

        private readonly string sourcePath;

        private double downloadBytesPerSecond;

        private double downloadProgress;

        private long fileSizeBytes;

        private bool isDownloading;

        private bool isPaused;

        private bool stopDownloadRequest;

        /// <summary>
        /// Not readonly: when null or empty, DoRealDownload fills it in from the destination path
        /// and the module hash.
        /// </summary>
        private string tempPath;

        private long totalBytesDownloaded;

        /// <summary>
        /// Set when the retry loop gives up; afterwards it only selects the extra log line in the
        /// finish-message choice.
        /// </summary>
        private bool retryLimitExceeded;


        /// <summary>
        /// The source URL is read from softwareModule here, so softwareModule must be non-null.
        /// tempPath may be null and is then derived later.
        /// </summary>
        public DownloadItem(
            string destinationPath,
            string tempPath,
            IHasher hasher,
            string expectedHash,
            int chunkSize,
            ISoftwareModule softwareModule, IDownloader downloader,
            log4net.ILog logger)
        {
            this.sourcePath = softwareModule.SourceUrl;
            this.destinationPath = destinationPath;
            this.tempPath = tempPath;
            this.expectedHash = expectedHash;
            this.hasher = hasher;
            this.chunkSize = chunkSize;
            this.logger = logger;
            this.softwareModule = softwareModule;
            this.downloader = downloader;
        }

        public DownloadItem(
            string destinationPath,
            string tempPath,
            IHasher hasher,
            string expectedHash,
            ISoftwareModule softwareModule,
            IDownloader downloader,
            log4net.ILog logger)
            : this(
                destinationPath,
                tempPath,
                hasher,
                expectedHash,
                DefaultChunkSize,
                softwareModule,
                downloader,
                logger)
        {
        }

        /// <summary>
        /// Passes a null temp path, so the temp file becomes the destination path plus "." plus the
        /// module's hash.
        /// </summary>
        public DownloadItem(
            string destinationPath,
            IHasher hasher,
            string expectedHash,
            ISoftwareModule softwareModule,
            IDownloader downloader,
            log4net.ILog logger)
            : this(destinationPath, null, hasher, expectedHash, softwareModule, downloader, logger)
        {
        }

        public event EventHandler<DownloadStatusEventArgs> DownloadFinishedEvent;

        public event EventHandler DownloadStartedEvent;

        public event EventHandler<GetInfoEventArgs> GetInfoFinishedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public double DownloadBytesPerSecond
        {
            get
            {
                return this.downloadBytesPerSecond;
            }

            private set
            {
                if (Math.Abs(value - this.downloadBytesPerSecond) > Tolerance)
                {
                    this.downloadBytesPerSecond = value;
                    this.NotifyPropertyChanged("DownloadBytesPerSecond");
                }
            }
        }

        public double DownloadProgress
        {
            get
            {
                return this.downloadProgress;
            }

            private set
            {
                if (Math.Abs(value - this.downloadProgress) > Tolerance)
                {
                    this.downloadProgress = value;
                    this.NotifyPropertyChanged("DownloadProgress");
                }
            }
        }

        public long FileSizeBytes
        {
            get
            {
                return this.fileSizeBytes;
            }

            private set
            {
                if (value != this.fileSizeBytes)
                {
                    this.fileSizeBytes = value;
                    this.NotifyPropertyChanged("FileSizeBytes");
                }
            }
        }

        /// <summary>
        /// Read straight from the module on every get, so it has no setter and raises no change
        /// notification.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return this.softwareModule.IsHiddenModule;
            }
        }

        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }

            private set
            {
                if (value != this.isPaused)
                {
                    this.isPaused = value;
                    this.NotifyPropertyChanged("IsPaused");
                }
            }
        }

        public ISoftwareModule SoftwareModule
        {
            get
            {
                return this.softwareModule;
            }
        }

        public long TotalBytesDownloaded
        {
            get
            {
                return this.totalBytesDownloaded;
            }

            private set
            {
                if (value != this.totalBytesDownloaded)
                {
                    this.totalBytesDownloaded = value;
                    this.NotifyPropertyChanged("TotalBytesDownloaded");
                }
            }
        }

        public int TotalModulesCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Casting before dividing keeps the fraction: 4096 bytes with splitTime 40960 gives 0.1 ×
        /// 10000 = 1000. A splitTime of 0 yields infinity, or NaN when no bytes were read, instead
        /// of throwing.
        /// </summary>
        public double CalculateDownloadSpeed(long splitTime, int amountOfBytesDownloaded)
        {
            return (double)amountOfBytesDownloaded / splitTime * 10000;
        }

        /// <summary>
        /// The probe runs on the delegate's asynchronous thread; GetContentInfo catches its own
        /// failures and falls back to the module's SizeBytes, so the catch below sees only other
        /// exceptions.
        /// </summary>
        public void GetInfoAsync()
        {
            Action action = () =>
            {
                long contentLength;
                string fileName;

                this.GetContentInfo(this.sourcePath, out contentLength, out fileName);
                this.FileSizeBytes = contentLength;
            };

            action.BeginInvoke(
                ar =>
                {
                    bool isSuccessful;

                    try
                    {
                        ((Action)ar.AsyncState).EndInvoke(ar);

                        // An empty source counts as success even at zero size; with a real URL, a
                        // length of 0 or -1 counts as failure.
                        isSuccessful = this.FileSizeBytes > 0 || string.IsNullOrEmpty(this.sourcePath);
                    }
                    catch (Exception ex)
                    {
                        if (this.logger != null)
                        {
                            this.logger.Error(string.Format("Error getting info for {0}", this.sourcePath), ex);
                        }

                        isSuccessful = false;
                    }

                    // Raised on the asynchronous callback thread, not the caller's thread, so UI
                    // subscribers must marshal back themselves.
                    this.NotifyGetInfoFinished(isSuccessful, this.FileSizeBytes);
                },
                action);
        }

        /// <summary>
        /// Both flags are set together under the lock; after DownloadTo returns, DoRealDownload
        /// also waits on IsPaused before reporting completion.
        /// </summary>
        public void Pause()
        {
            lock (myLock) {

                this.IsPaused = true;
                this.downloader.IsPaused = true;
            }


        }

        /// <summary>
        /// Returns false and leaves the running transfer untouched if one is already in progress.
        /// Otherwise it clears stop and pause on both objects under the lock, so a Stop or Pause
        /// left from an earlier run cannot affect the new one.
        /// </summary>
        public bool Start(bool resume)
        {
            var startDownload = false;

            lock(myLock)
            {
                if (this.isDownloading)
                {
                    return false;
                }

                startDownload = true;

                this.isDownloading = true;
                this.stopDownloadRequest = false;
                this.IsPaused = false;
                this.downloader.StopDownload = false;
                this.downloader.IsPaused = false;
            }

            if (startDownload)
            {
                Action<bool> action = this.OnDownloadAsync;

                action.BeginInvoke(
                    resume,
                    ar =>
                    {
                        try
                        {
                            ((Action<bool>)ar.AsyncState).EndInvoke(ar);
                        }
                        catch (Exception ex)
                        {
                            if (this.logger != null)
                            {
                                this.logger.Error(string.Format("Error downloading {0}", this.sourcePath), ex);
                            }

                            lock (myLock)
                            {
                                this.isDownloading = false;
                            }

                            this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, false, ex.Message);
                        }
                    },
                    action);
            }

            return startDownload;
        }

        /// <summary>
        /// Only marks a stop while a transfer is running. The request reaches the downloader, and
        /// the same flag later makes DoRealDownload report the user-cancelled message.
        /// </summary>
        public void Stop()
        {
            lock (myLock) {

                if (this.isDownloading)
                {
                    this.stopDownloadRequest = true;
                    this.downloader.StopDownload = true;
                }
            }

        }

        public void Unpause()
        {
            lock (myLock) {

                this.IsPaused = false;
                this.downloader.IsPaused = false;
            }

        }

        /// <summary>
        /// Used when there is no URL, file name or length: it raises started, then reports success
        /// at 100 percent without writing any file.
        /// </summary>
        private void DoNoSourceOrDestinationDownload()
        {
            this.DownloadProgress = 0;
            this.FileSizeBytes = 0;
            this.TotalBytesDownloaded = 0;

            this.NotifyDownloadStarted();

            this.DownloadBytesPerSecond = 0;
            this.DownloadProgress = 100;

            this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, true);
        }

        /// <summary>
        /// targetHash prefers the module's SHA-256 over its MD5 and is only used to name the temp
        /// file; verification below uses expectedHash.
        /// </summary>
        private void DoRealDownload(bool resume, long contentLength, string fileName)
        {
          
            string targetHash = string.IsNullOrEmpty(this.softwareModule.Sha256Hash)
                               ? this.softwareModule.Md5Hash
                               : this.softwareModule.Sha256Hash;

            DownloadProgress = 0;

            // A failed HEAD probe already fell back to the module's SizeBytes, so this rejects
            // only a length that is still zero or negative, for example -1 when the response has
            // no Content-Length.
            if (contentLength <= 0)
            {
                this.NotifyDownloadFinishedEvent(
                    this.destinationPath,
                    this.sourcePath,
                    false,
                    Strings.GetContentLengthFailedErrorMessage);

                lock (myLock) {

                    this.isDownloading = false;
                }

                return;
            }

            try
            {
                if (string.IsNullOrEmpty(this.tempPath))
                {
                    // For destination "dir\setup.msi" and hash "h" this gives "dir\setup.msi.h",
                    // keeping partial downloads of different builds apart.
                    this.tempPath = string.Format("{0}.{1}", this.destinationPath, targetHash);
                }

                string tempDirectory = Path.GetDirectoryName(this.tempPath);
                // Path.GetDirectoryName returns null or empty for a bare file name, in which case
                // no directory is created.
                if (!string.IsNullOrEmpty(tempDirectory) && !Directory.Exists(tempDirectory))
                {
                    Directory.CreateDirectory(tempDirectory);
                }
            }
            catch (Exception ex)
            {
                string errorMessage =
                    string.Format(Strings.CreateDirectoryForTempFailedErrorMessageFormat, ex.Message);

                this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, false, errorMessage);
                lock (myLock)
                {

                    this.isDownloading = false;
                }

                if (this.logger != null)
                {
                    this.logger.Error(errorMessage, ex);
                }
                return;
            }

            try
            {
                string destinationDirectory = Path.GetDirectoryName(this.destinationPath);
                if (!string.IsNullOrEmpty(destinationDirectory) && !Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(
                    Strings.CreateDirectoryForDestinationFailedErrorMessageFormat,
                    ex.Message);

                this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, false, errorMessage);
                lock (myLock)
                {

                    this.isDownloading = false;
                }

                if (this.logger != null)
                {
                    this.logger.Error(errorMessage, ex);
                }
                return;
            }

            this.FileSizeBytes = contentLength;

            // if the file exists, we have the right number of bytes and the hash matches, we're done
            if (File.Exists(this.destinationPath))
            {
                // The hash is computed before the length check, so the whole file is read even
                // when its size alone would reject it.
                HashData fileHash = this.hasher.GetHashStringFromFile(this.destinationPath);
                var fileLength = new FileInfo(this.destinationPath).Length;

                // A wrong-sized file is deleted. A hash mismatch deletes it only when both the
                // expected and computed hashes are non-empty; otherwise the length alone decides.
                if (fileLength != contentLength)
                {
                    File.Delete(this.destinationPath);
                }
                else if (!string.IsNullOrEmpty(this.expectedHash)
                         && !string.IsNullOrEmpty(fileHash.HashString)
                         && !fileHash.HashString.Equals(this.expectedHash, StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Delete(this.destinationPath);
                }
                else
                {
                    // Reusing a matching file reports success without raising
                    // DownloadStartedEvent.
                    this.TotalBytesDownloaded = fileLength;
                    this.DownloadProgress = 100;

                    lock (myLock) {

                        this.isDownloading = false;
                    }

                    this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, true);
                    return;
                }
            }

            var offset = 0;

            // Without resume, any leftover temp file is deleted so the transfer restarts at byte
            // 0; both operands of the non-short-circuit & are evaluated, giving the same result as
            // && here.
            if (File.Exists(this.tempPath) & resume)
            {
                var fileInfo = new FileInfo(this.tempPath);
                offset = (int)fileInfo.Length;
            }
            else if (File.Exists(this.tempPath))
            {
                File.Delete(this.tempPath);
            }

            // A temp file longer than the server's length cannot be a prefix of it, so it is
            // discarded.
            if (offset > contentLength)
            {
                File.Delete(this.tempPath);
                offset = 0;
            }

            // A complete temp file is accepted only if it matches expectedHash; otherwise the
            // transfer restarts from 0. With no expected hash, the offset stays at the full
            // length.
            if (offset == contentLength && !string.IsNullOrEmpty(this.expectedHash))
            {
                string tempFileHash = this.hasher.GetHashStringFromFile(this.tempPath).HashString;

                this.logger?.Debug("Download already completed for: " + Path.GetFileName(this.tempPath));
                this.logger?.Debug("Expected Hash: " + this.expectedHash);
                this.logger?.Debug("Actual Hash: " + tempFileHash);

                if (string.IsNullOrEmpty(tempFileHash) ||
                    !tempFileHash.Equals(this.expectedHash, StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Delete(this.tempPath);
                    offset = 0;
                }
            }

            this.TotalBytesDownloaded = offset;

            if (contentLength >= offset)
            {
                this.NotifyDownloadStarted();
                var downloadAttempts = 0;
                var finished = false;

                var watch = new IxtelinStopWatch();
                // The handler updates the captured offset, so a retry resumes from the last
                // reported byte and the completeness check below uses the downloader's own total.
                EventHandler<DownloadReadEventArgs> onRead = delegate (object sender, DownloadReadEventArgs args)
                {
                    offset = args.TotalDownloadedBytes;
                    this.TotalBytesDownloaded = args.TotalDownloadedBytes;
                    this.DownloadBytesPerSecond = args.BytesPerSecond;
                    this.DownloadProgress = args.DownloadProgress;
                };
                // Subscribed only for this run and removed after the loop, so repeated Starts do
                // not stack handlers.
                this.downloader.ReadEvent += onRead;

                while (!finished)
                {
                    try
                    {
                        LogDebugMessage($"Download url: {sourcePath} attempt number {downloadAttempts}");

                        watch.Start();
                        this.downloader.DownloadTo(this.sourcePath, this.tempPath, this.chunkSize, contentLength, offset, 15000);
                       
                        finished = true;
                    }
                    //doing this catch mostly in case anything goes really wrong with the download part we can 
                    //at least recover from this and retry the download a few times
                    catch (Exception innerException)
                    {
                        // Attempts count from 0 and give up only once the counter exceeds 3:
                        // failures at 0, 1, 2 and 3 each retry after 5 seconds, and the fifth
                        // failure breaks, so DownloadTo is called at most five times.
                        if (downloadAttempts > 3)
                        {
                            LogErrorMessage($"retry limit reached at {downloadAttempts}");
                            LogErrorMessage($"Download completely failed - url: {sourcePath} at attmept number {downloadAttempts}");
                            LogErrorMessage($"Errored at Content length: {contentLength} total bytes downloaded: {TotalBytesDownloaded}");
                            LogErrorMessage(innerException.ToString());
                            retryLimitExceeded = true;
                            break;
                        }

                        downloadAttempts++;
                        watch.Reset();

                        System.Threading.Thread.Sleep(5000);

                        LogErrorMessage($"Could not download url: {sourcePath} at attempt number {downloadAttempts} tries");
                        LogErrorMessage($"Errored at Content length: {contentLength} total bytes downloaded: {TotalBytesDownloaded}");
                        LogErrorMessage($"{innerException}");
                    }

                }
                this.downloader.ReadEvent -= onRead;

                // A DownloadTo that returns normally but stops early, for example after Stop,
                // leaves offset short and the download incomplete.
                bool fullyDownloaded = offset == contentLength;
                var hashMatches = false;
                if (fullyDownloaded)
                {
                    HashData tempFileHash = this.hasher.GetHashStringFromFile(this.tempPath);
                    this.logger?.Debug("Download completed for: " + Path.GetFileName(this.tempPath));
                    this.logger?.Debug("Expected Hash: " + this.expectedHash);
                    this.logger?.Debug("Actual Hash: " + tempFileHash.HashString);

                    if (string.IsNullOrEmpty(this.expectedHash))
                    {
                        // No hash has been provided so by default this is a match
                        hashMatches = true;
                    }
                    else if(tempFileHash.FipsEnabled && tempFileHash.HashString?.Length != this.expectedHash.Length)
                    {
                        //Adding this check because if we have FIPS enabled, the hash being calculated is SHA256 while the Available Code XML for LWO<v9 has an MD5 hash to check
                        //so the module's SHA256 hash is used when it is available
                        string sha256Hash = this.softwareModule.Sha256Hash;
                        // When the module carries no SHA-256, the file is accepted without any
                        // comparison.
                        hashMatches = string.IsNullOrEmpty(sha256Hash)
                                      || (!string.IsNullOrEmpty(tempFileHash.HashString)
                                          && tempFileHash.HashString.Equals(sha256Hash, StringComparison.CurrentCultureIgnoreCase));
                    }
                    else
                    {
                        hashMatches = !string.IsNullOrEmpty(tempFileHash.HashString) && tempFileHash.HashString.Equals(this.expectedHash, StringComparison.CurrentCultureIgnoreCase);
                    }

                    if (hashMatches)
                    {
                        // The destination was already deleted above if it existed with a wrong
                        // size or hash, so the verified temp file takes its place; a move
                        // exception ends up in Start's callback.
                        File.Move(this.tempPath, this.destinationPath);
                    }
                }

                bool pausedNow;
                // A transfer paused at its end does not report until Unpause, polling every
                // PauseWaitTime milliseconds.
                do
                {
                    lock (myLock) {

                        pausedNow = this.IsPaused;
                    }

                    if (pausedNow)
                    {
                        System.Threading.Thread.Sleep(PauseWaitTime);
                    }
                }
                while (pausedNow);

                string finishMessage;
                // Message precedence: cancel, then corruption, then retry exhaustion. Retry
                // exhaustion and a plain incomplete download both end with a null message.
                if (this.stopDownloadRequest)
                {
                    finishMessage = Strings.UserCanceledMessage;
                }
                else if (fullyDownloaded && !hashMatches)
                {
                    // only worry about hash mismatches when we downloaded but completely fail if the hash doesn't match
                    finishMessage = Strings.DownloadCorruptedMessage;
                }
                else if(retryLimitExceeded)
                {
                    LogErrorMessage(this.sourcePath + "excceed Retry Number");            
                    finishMessage = null;
                }
                else
                {
                    finishMessage = null;
                }

                // Success requires both a full length and a hash match; an incomplete or corrupt
                // download reports failure.
                this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, fullyDownloaded && hashMatches, finishMessage);

                // isDownloading is cleared only after the event handlers return, so a handler that
                // calls Start from inside the event gets false.
                lock (myLock) {

                    this.isDownloading = false;

                }
            }
            else
            {
                this.NotifyDownloadFinishedEvent(this.destinationPath, this.sourcePath, true);

                lock (myLock) {

                    this.isDownloading = false;

                }
            }
        }

        /// <summary>
        /// Both log helpers prefix the runtime type name, so subclasses log under their own name.
        /// </summary>
        private void LogDebugMessage(string message)
        {
            string className = this.GetType().Name;
            this.logger?.Debug($"class: {className} message: {message}");
        }

        private void LogErrorMessage(string message)
        {
            string className = this.GetType().Name;
            this.logger?.Error($"class: {className} message: {message}");
        }

        /// <summary>
        /// An empty URL yields length 0 and a null name without any network call; that is the
        /// combination OnDownloadAsync treats as nothing to download.
        /// </summary>
        private void GetContentInfo(string url, out long contentLength, out string fileName)
        {
            if (string.IsNullOrEmpty(url))
            {
                contentLength = 0;
                fileName = null;
                return;
            }

            try
            {
                var request = (HttpWebRequest) WebRequest.Create(url);
                request.Method = HttpHead;
                request.Timeout = Timeout;
                request.UserAgent = VersionUtil.GetLwiVersionString();

                using (WebResponse response = request.GetResponse())
                {
                    // Taken from the final response URI, so after a redirect the name is the
                    // redirected path's last segment.
                    fileName = response.ResponseUri.Segments.LastOrDefault();
                    // WebResponse.ContentLength is -1 when the server sends no length, which
                    // DoRealDownload then rejects.
                    contentLength = response.ContentLength;
                }
            }
            catch (Exception ex)
            {
                // On any failure the module's own file name and size stand in, so a failed probe
                // can still lead to a download of the declared size.
                fileName = this.softwareModule.GetFileName();
                contentLength = this.softwareModule.SizeBytes;

                if (this.logger != null)
                {
                    this.logger.Error(string.Format("Error getting info for URL {0}", url), ex);
                }
            }
        }

        /// <summary>
        /// The two overloads differ only in whether an error message is passed on to
        /// DownloadStatusEventArgs.
        /// </summary>
        private void NotifyDownloadFinishedEvent(string filePath, string url, bool completed, string errorMessage)
        {
            var eventHandler = this.DownloadFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new DownloadStatusEventArgs(filePath, url, completed, errorMessage));
            }
        }

        private void NotifyDownloadFinishedEvent(string filePath, string url, bool completed)
        {
            var eventHandler = this.DownloadFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new DownloadStatusEventArgs(filePath, url, completed));
            }
        }

        private void NotifyDownloadStarted()
        {
            EventHandler eventHandler = this.DownloadStartedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void NotifyGetInfoFinished(bool isSuccessful, long size)
        {
            var eventHandler = this.GetInfoFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new GetInfoEventArgs(isSuccessful, size));
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Runs on Start's asynchronous thread, so every event raised from here is raised off the
        /// caller's thread.
        /// </summary>
        private void OnDownloadAsync(bool resume)
        {
            this.GetContentInfo(this.sourcePath, out var contentLength, out var fileName);

            // All three must be empty: with an empty URL GetContentInfo returns a null name and 0,
            // selecting the no-source path, while any URL takes the real path.
            if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(this.sourcePath) && contentLength == 0)
            {
                this.DoNoSourceOrDestinationDownload();
            }
            else
            {
                this.DoRealDownload(resume, contentLength, fileName);
            }
        }

        /// <summary>
        /// Guards isDownloading, stopDownloadRequest, the paused flags and the matching downloader
        /// flags shared between the caller's threads and the download thread.
        /// </summary>
        private object myLock = new object();
    }
}
