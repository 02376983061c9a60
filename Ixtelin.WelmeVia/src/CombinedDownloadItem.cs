using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Several downloads shown as one module: the parts run one after another, progress is summed,
    /// and the first failure ends the whole.
    /// </summary>
    public class CombinedDownloadItem : IDownloadItem
    {
        private readonly List<IDownloadItem> downloadItems;
        private readonly ILog logger;
        private readonly object myLock = new object();
        private readonly ISoftwareModule softwareModule;
        /// <summary>
        /// -1 means no part has started yet; StartNext increments before it reads, so the first
        /// part run is index 0.
        /// </summary>
        private int currentIndex = -1;
        private bool isDownloading;
        private bool isPaused;
        private bool resume;
        private bool stopRequested;

        public CombinedDownloadItem(List<IDownloadItem> downloadItems, ISoftwareModule softwareModule, ILog logger)
        {
            this.downloadItems = downloadItems ?? new List<IDownloadItem>();
            this.softwareModule = softwareModule;
            this.logger = logger;

            foreach (IDownloadItem item in this.downloadItems)
            {
                item.DownloadFinishedEvent += OnItemDownloadFinished;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        public event EventHandler<DownloadStatusEventArgs> DownloadFinishedEvent;

        public event EventHandler DownloadStartedEvent;

        public event EventHandler<GetInfoEventArgs> GetInfoFinishedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public double DownloadBytesPerSecond => CurrentItem?.DownloadBytesPerSecond ?? 0;

        public double DownloadProgress
        {
            get
            {
                long size = FileSizeBytes;
                if (size > 0)
                {
                    // Summed bytes over summed size, capped at 100: parts of 300 and 700 bytes
                    // with 300 and 350 done give 650 * 100 / 1000 = 65.
                    return Math.Min(100.0, TotalBytesDownloaded * 100.0 / size);
                }

                // When no part reports a size, the plain mean of the parts' own percentages stands
                // in, and no parts at all give 0.
                return downloadItems.Count == 0 ? 0 : downloadItems.Average(i => i.DownloadProgress);
            }
        }

        public long FileSizeBytes => downloadItems.Sum(i => i.FileSizeBytes);

        public bool IsHidden => softwareModule.IsHiddenModule;

        public bool IsPaused
        {
            get { lock (myLock) return isPaused; }
        }

        public ISoftwareModule SoftwareModule => softwareModule;

        public long TotalBytesDownloaded => downloadItems.Sum(i => i.TotalBytesDownloaded);

        public int TotalModulesCount => downloadItems.Sum(i => i.TotalModulesCount);

        private IDownloadItem CurrentItem
        {
            get
            {
                lock (myLock)
                {
                    return currentIndex >= 0 && currentIndex < downloadItems.Count ? downloadItems[currentIndex] : null;
                }
            }
        }

        public void GetInfoAsync()
        {
            if (downloadItems.Count == 0)
            {
                GetInfoFinishedEvent?.Invoke(this, new GetInfoEventArgs(true, 0));
                return;
            }

            // The finish event fires once, when the last part has answered, and carries the summed
            // size of all parts.
            int pending = downloadItems.Count;
            bool allSuccessful = true;
            EventHandler<GetInfoEventArgs> handler = null;
            handler = (sender, args) =>
            {
                ((IDownloadItem)sender).GetInfoFinishedEvent -= handler;
                if (!args.IsSuccessful)
                {
                    allSuccessful = false;
                }

                if (Interlocked.Decrement(ref pending) == 0)
                {
                    GetInfoFinishedEvent?.Invoke(this, new GetInfoEventArgs(allSuccessful, FileSizeBytes));
                }
            };

            foreach (IDownloadItem item in downloadItems.ToList())
            {
                item.GetInfoFinishedEvent += handler;
                item.GetInfoAsync();
            }
        }

        public void Pause()
        {
            lock (myLock)
            {
                isPaused = true;
            }

            CurrentItem?.Pause();
            OnPropertyChanged("IsPaused");
        }

        public bool Start(bool resume)
        {
            lock (myLock)
            {
                // A second Start while the parts are running is refused, so the sequence is never
                // begun twice.
                if (isDownloading)
                {
                    return false;
                }

                isDownloading = true;
                stopRequested = false;
                isPaused = false;
                this.resume = resume;
                // Reset so that StartNext begins again at the first part.
                currentIndex = -1;
            }

            DownloadStartedEvent?.Invoke(this, EventArgs.Empty);
            // With no parts, this finishes at once as successful with the module's SourceUrl.
            StartNext(null);
            return true;
        }

        public void Stop()
        {
            lock (myLock)
            {
                stopRequested = true;
            }

            CurrentItem?.Stop();
        }

        public void Unpause()
        {
            lock (myLock)
            {
                isPaused = false;
            }

            CurrentItem?.Unpause();
            OnPropertyChanged("IsPaused");
        }

        private void Finish(DownloadStatusEventArgs args)
        {
            lock (myLock)
            {
                isDownloading = false;
            }

            DownloadFinishedEvent?.Invoke(this, args);
        }

        private void OnItemDownloadFinished(object sender, DownloadStatusEventArgs args)
        {
            // Only the part now running may advance the sequence; finishes from other parts are
            // ignored.
            if (sender != CurrentItem)
            {
                return;
            }

            bool stopped;
            lock (myLock)
            {
                stopped = stopRequested;
            }

            // A stop ends the whole even when the part completed. The cancel message is used only
            // then; otherwise the part's own error is passed on.
            if (!args.DownloadCompleted || stopped)
            {
                logger?.Debug($"Combined download of {softwareModule.ModuleId} ended at part {currentIndex}: {args.ErrorMessage}");
                Finish(new DownloadStatusEventArgs(args.FilePath, args.Url, false, stopped && args.DownloadCompleted ? Resources.Strings.UserCanceledMessage : args.ErrorMessage));
                return;
            }

            StartNext(args);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void StartNext(DownloadStatusEventArgs lastArgs)
        {
            IDownloadItem next;
            bool paused;
            lock (myLock)
            {
                currentIndex++;
                next = currentIndex < downloadItems.Count ? downloadItems[currentIndex] : null;
                // A pause made before this part existed reached only the earlier part, so it is
                // copied onto the new part right after it starts.
                paused = isPaused;
            }

            if (next == null)
            {
                Finish(lastArgs == null
                    ? new DownloadStatusEventArgs(null, softwareModule.SourceUrl, true)
                    : new DownloadStatusEventArgs(lastArgs.FilePath, lastArgs.Url, true));
                return;
            }

            // A part that refuses to start ends the whole as failed, with an empty error message.
            if (!next.Start(resume))
            {
                Finish(new DownloadStatusEventArgs(null, next.SoftwareModule?.SourceUrl, false, string.Empty));
                return;
            }

            if (paused)
            {
                next.Pause();
            }
        }
    }
}
