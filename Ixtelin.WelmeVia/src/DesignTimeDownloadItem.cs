/*
 * A passive IDownloadItem with nothing behind it. Every property is a plain get/set auto-property
 * and every operation returns at once, so callers can bind to it without any network or file work.
 * Start reports success whatever it is asked, and no member of this class calls the On… helpers.
 * Events fire only if a derived class raises them.
 */
namespace Ixtelin.WelmeVia
{
    using System;
    using System.ComponentModel;

    using Ixtelin.WelmeVia.Annotations;

    public class DesignTimeDownloadItem : IDownloadItem, INotifyPropertyChanged
    {
        public event EventHandler<DownloadStatusEventArgs> DownloadFinishedEvent;

        public event EventHandler DownloadStartedEvent;

        public event EventHandler<GetInfoEventArgs> GetInfoFinishedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public double DownloadBytesPerSecond { get; set; }

        public double DownloadProgress { get; set; }

        public long FileSizeBytes { get; set; }

        public bool IsHidden { get; set; }

        public bool IsPaused { get; set; }

        public ISoftwareModule SoftwareModule { get; set; }

        public long TotalBytesDownloaded { get; set; }

        /// <summary>
        /// Fixed at one module, independent of SoftwareModule.
        /// </summary>
        public int TotalModulesCount
        {
            get
            {
                return 1;
            }
        }

        public void GetInfoAsync()
        {
        }

        public void Pause()
        {
        }

        /// <summary>
        /// Reports success for both fresh and resumed starts, without doing any work.
        /// </summary>
        public bool Start(bool resume)
        {
            return true;
        }

        public void Stop()
        {
        }

        public void Unpause()
        {
        }

        /// <summary>
        /// Copying the delegate to a local first means an unsubscribe on another thread between the
        /// null check and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnDownloadFinishedEvent(DownloadStatusEventArgs e)
        {
            var eventHandler = this.DownloadFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected virtual void OnDownloadStartedEvent()
        {
            var eventHandler = this.DownloadStartedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnGetInfoFinishedEvent(GetInfoEventArgs e)
        {
            var eventHandler = this.GetInfoFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call gives the same single-read protection as the local copies
            // above.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
