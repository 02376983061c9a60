using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixtelin.WelmeVia.Resources;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// A "download" that copies the module's file from something already on the machine, with the
    /// same events, progress and hash check as a web download.
    /// </summary>
    public abstract class LocalDownloadItemBase : IDownloadItem
    {
        /// <summary>
        /// Bytes per read. Progress updates and pause/stop checks happen once per chunk.
        /// </summary>
        private const int ChunkSize = 81920;
        /// <summary>
        /// While paused, the copy wakes this often (ms) only to see whether a stop was requested.
        /// </summary>
        private const int PauseWaitTime = 500;

        private readonly string destinationPath;
        private readonly string expectedHash;
        private readonly IHasher hasher;
        private readonly object myLock = new object();
        private double downloadProgress;
        private long fileSizeBytes;
        private bool isDownloading;
        private bool isPaused;
        private bool stopRequested;
        private long totalBytesDownloaded;

        protected LocalDownloadItemBase(string destinationPath, ISoftwareModule softwareModule, IHasher hasher, string expectedHash, ILog logger)
        {
            this.destinationPath = destinationPath;
            SoftwareModule = softwareModule;
            this.hasher = hasher;
            this.expectedHash = expectedHash;
            Logger = logger;
        }

        public event EventHandler<DownloadStatusEventArgs> DownloadFinishedEvent;

        public event EventHandler DownloadStartedEvent;

        public event EventHandler<GetInfoEventArgs> GetInfoFinishedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is measured for a local copy, so this is always 0.
        /// </summary>
        public double DownloadBytesPerSecond => 0;

        public double DownloadProgress
        {
            get => downloadProgress;
            private set { downloadProgress = value; OnPropertyChanged("DownloadProgress"); }
        }

        public long FileSizeBytes
        {
            get => fileSizeBytes;
            private set { fileSizeBytes = value; OnPropertyChanged("FileSizeBytes"); }
        }

        public bool IsHidden => SoftwareModule.IsHiddenModule;

        public bool IsPaused
        {
            get { lock (myLock) return isPaused; }
        }

        public ISoftwareModule SoftwareModule { get; }

        public long TotalBytesDownloaded
        {
            get => totalBytesDownloaded;
            private set { totalBytesDownloaded = value; OnPropertyChanged("TotalBytesDownloaded"); }
        }

        public int TotalModulesCount => 1;

        protected ILog Logger { get; }

        public void GetInfoAsync()
        {
            Task.Run(() =>
            {
                // -1 marks failure. The event then reports failure with a size of 0, never a
                // negative one.
                long length = -1;
                try
                {
                    length = GetSourceLength();
                    FileSizeBytes = length;
                }
                catch (Exception ex)
                {
                    Logger?.Error($"Error getting info for {SoftwareModule.SourceUrl}", ex);
                }

                // Raised on a pool thread, even after an error.
                GetInfoFinishedEvent?.Invoke(this, new GetInfoEventArgs(length >= 0, Math.Max(length, 0)));
            });
        }

        public void Pause()
        {
            lock (myLock) isPaused = true;
            OnPropertyChanged("IsPaused");
        }

        public bool Start(bool resume)
        {
            lock (myLock)
            {
                if (isDownloading)
                {
                    return false;
                }

                isDownloading = true;
                // Clears an earlier Stop, so a new start isn't cancelled at once.
                stopRequested = false;
            }

            Task.Run(() =>
            {
                try
                {
                    Copy();
                }
                catch (Exception ex)
                {
                    Logger?.Error($"Error copying {SoftwareModule.SourceUrl}", ex);
                    // Any exception ends the download as failed with the exception's message.
                    // Finish also clears isDownloading, so Start can run again.
                    Finish(false, ex.Message);
                }
            });
            return true;
        }

        public void Stop()
        {
            lock (myLock) stopRequested = true;
        }

        public void Unpause()
        {
            lock (myLock) isPaused = false;
            OnPropertyChanged("IsPaused");
        }

        protected abstract long GetSourceLength();

        protected abstract Stream OpenSource();

        private void Copy()
        {
            // The destination folder is created first. A bare file name has no directory and skips
            // this.
            string directory = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // Started is raised before the source is opened, so a missing source gives Started and
            // then a failed Finished.
            DownloadStartedEvent?.Invoke(this, EventArgs.Empty);
            bool stopped = false;
            using (Stream source = OpenSource())
            {
                if (source == null)
                {
                    Finish(false, Strings.GetContentLengthFailedErrorMessage);
                    return;
                }

                // Needs a stream that knows its length; if it doesn't, the exception is caught in
                // Start.
                FileSizeBytes = source.Length;
                using (var target = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[ChunkSize];
                    long total = 0;
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // A stop that comes while paused ends the wait and the loop.
                        while (IsPaused && !stopped)
                        {
                            Thread.Sleep(PauseWaitTime);
                            lock (myLock) stopped = stopRequested;
                        }

                        // Checked again after any pause, so a chunk already read is not written
                        // once a stop is requested.
                        lock (myLock) stopped = stopRequested;
                        if (stopped)
                        {
                            break;
                        }

                        target.Write(buffer, 0, read);
                        total += read;
                        TotalBytesDownloaded = total;
                        // E.g. 40960 of 81920 bytes gives 50. An empty source counts as 100.
                        DownloadProgress = FileSizeBytes > 0 ? total * 100.0 / FileSizeBytes : 100;
                    }
                }
            }

            if (stopped)
            {
                // The partial file is removed, and a stop is reported as a user cancel.
                File.Delete(destinationPath);
                Finish(false, Strings.UserCanceledMessage);
                return;
            }

            // With no hasher, actualHash is null, so any non-empty expected hash fails. An empty
            // expected hash skips the check, and case is ignored.
            string actualHash = hasher?.GetHashStringFromFile(destinationPath).HashString;
            if (!string.IsNullOrEmpty(expectedHash) && !expectedHash.Equals(actualHash, StringComparison.CurrentCultureIgnoreCase))
            {
                Logger?.Debug($"Hash mismatch for {destinationPath}: expected {expectedHash}, actual {actualHash}");
                File.Delete(destinationPath);
                Finish(false, Strings.DownloadCorruptedMessage);
                return;
            }

            // Set here because the loop never runs for an empty source.
            DownloadProgress = 100;
            Finish(true, null);
        }

        private void Finish(bool completed, string errorMessage)
        {
            // Cleared before the event, so a handler may call Start again.
            lock (myLock) isDownloading = false;
            DownloadFinishedEvent?.Invoke(this, new DownloadStatusEventArgs(destinationPath, SoftwareModule.SourceUrl, completed, errorMessage));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Copies the module's file from a resource embedded in the installer app (resource name ending
    /// in the module's SourceUrl).
    /// </summary>
    public class EmbeddedResourceDownloadItem : LocalDownloadItemBase
    {
        public EmbeddedResourceDownloadItem(string destinationPath, ISoftwareModule softwareModule, IHasher hasher, string expectedHash, ILog logger)
            : base(destinationPath, softwareModule, hasher, expectedHash, logger)
        {
        }

        protected override long GetSourceLength()
        {
            // Opens the stream and disposes it just to read its length. Gives -1 when no resource
            // matches.
            using (Stream stream = OpenSource())
            {
                return stream?.Length ?? -1;
            }
        }

        protected override Stream OpenSource()
        {
            // The entry assembly is searched first, then this library's. A null entry assembly is
            // skipped.
            foreach (var assembly in new[] { System.Reflection.Assembly.GetEntryAssembly(), typeof(EmbeddedResourceDownloadItem).Assembly })
            {
                if (assembly == null)
                {
                    continue;
                }

                foreach (string name in assembly.GetManifestResourceNames())
                {
                    // The first name that equals SourceUrl or ends in "." + SourceUrl wins,
                    // ignoring case. For example, "Some.Namespace.setup.exe" matches "setup.exe".
                    if (name.Equals(SoftwareModule.SourceUrl, StringComparison.OrdinalIgnoreCase)
                        || name.EndsWith("." + SoftwareModule.SourceUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        return assembly.GetManifestResourceStream(name);
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Copies the module's file from the installer app's own folder (SourceUrl relative to it).
    /// </summary>
    public class ApplicationFolderDownloadItem : LocalDownloadItemBase
    {
        public ApplicationFolderDownloadItem(string destinationPath, ISoftwareModule softwareModule, IHasher hasher, string expectedHash, ILog logger)
            : base(destinationPath, softwareModule, hasher, expectedHash, logger)
        {
        }

        /// <summary>
        /// Resolved against the app's base directory. A null SourceUrl gives the directory itself,
        /// which File.Exists reports as missing.
        /// </summary>
        private string SourcePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SoftwareModule.SourceUrl ?? string.Empty);

        protected override long GetSourceLength()
        {
            // -1 marks a missing file, as GetInfoAsync expects.
            return File.Exists(SourcePath) ? new FileInfo(SourcePath).Length : -1;
        }

        protected override Stream OpenSource()
        {
            return File.Exists(SourcePath) ? File.OpenRead(SourcePath) : null;
        }
    }
}
