using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// One download job (a module's file, or several in sequence) with its progress.
    /// </summary>
    public interface IDownloadItem : INotifyPropertyChanged
    {
        event EventHandler<DownloadStatusEventArgs> DownloadFinishedEvent;
        event EventHandler DownloadStartedEvent;
        event EventHandler<GetInfoEventArgs> GetInfoFinishedEvent;

        double DownloadBytesPerSecond { get; }
        double DownloadProgress { get; }
        long FileSizeBytes { get; }
        bool IsHidden { get; }
        bool IsPaused { get; }
        ISoftwareModule SoftwareModule { get; }
        long TotalBytesDownloaded { get; }
        int TotalModulesCount { get; }

        void GetInfoAsync();
        void Pause();
        bool Start(bool resume);
        void Stop();
        void Unpause();
    }

    public interface IDownloadItemFactory
    {
        IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath, string tempPath, int chunkSize);
        IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath, string tempPath);
        IDownloadItem Create(ISoftwareModule softwareModule, string destinationPath);
        IDownloadItem Create(List<IDownloadItem> combinedDownloadItems, ISoftwareModule displayedSoftwareModule);
    }

    /// <summary>
    /// Fetches a file over HTTP from a byte offset on, reporting each chunk through ReadEvent.
    /// </summary>
    public interface IDownloader
    {
        bool IsPaused { get; set; }
        bool StopDownload { get; set; }

        event EventHandler<DownloadReadEventArgs> ReadEvent;

        void DownloadTo(string url, string file, int chunkSize, long contentLength, int offset, int timeoutMs);
    }

    public class DownloadReadEventArgs : EventArgs
    {
        public DownloadReadEventArgs(int totalDownloadedBytes, double bytesPerSecond, double downloadProgress)
        {
            TotalDownloadedBytes = totalDownloadedBytes;
            BytesPerSecond = bytesPerSecond;
            DownloadProgress = downloadProgress;
        }

        public double BytesPerSecond { get; }

        /// <summary>
        /// Percent, 0 to 100.
        /// </summary>
        public double DownloadProgress { get; }

        /// <summary>
        /// Bytes in the file so far, counting those there before this download started.
        /// </summary>
        public int TotalDownloadedBytes { get; }
    }
}
