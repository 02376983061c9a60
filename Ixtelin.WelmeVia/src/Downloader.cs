using System;
using System.IO;
using System.Net;
using System.Threading;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Ranged HTTP GET: appends to the file from the given offset, one chunk at a time, waiting
    /// while paused and giving up at once when asked to stop. Network errors are thrown to the
    /// caller, which retries from the offset reached.
    /// </summary>
    public class Downloader : IDownloader
    {
        private const int PauseWaitTime = 500;

        private readonly ILog logger;
        private readonly IIxtelinStopWatch stopWatch;

        public Downloader(ILog logger, IIxtelinStopWatch stopWatch)
        {
            this.logger = logger;
            this.stopWatch = stopWatch;
        }

        public event EventHandler<DownloadReadEventArgs> ReadEvent;

        public bool IsPaused { get; set; }

        public bool StopDownload { get; set; }

        public void DownloadTo(string url, string file, int chunkSize, long contentLength, int offset, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.UserAgent = VersionUtil.GetLwiVersionString();
            if (offset > 0)
            {
                // The offset is an int, so resuming is possible only from positions in int range.
                request.AddRange((long)offset);
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // A server that ignores the range sends the whole file again.
                if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                {
                    logger?.Debug($"Range not honoured for {url}, downloading from the start");
                    offset = 0;
                }

                // Append only when the range was honoured; otherwise the file is truncated and
                // written again from the start.
                using (var fileStream = new FileStream(file, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    // A chunk size of 0 or less falls back to 4096 bytes.
                    var buffer = new byte[chunkSize > 0 ? chunkSize : 4096];
                    int total = offset;
                    // Speed counts only the bytes fetched in this call: resumed at 1000, at 3000
                    // after 2 s gives 1000 B/s.
                    long startBytes = offset;
                    stopWatch.Reset();
                    stopWatch.Start();
                    int read;
                    while (!StopDownload && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, read);
                        total += read;

                        double seconds = stopWatch.SplitTimeInSeconds();
                        double bytesPerSecond = seconds > 0 ? (total - startBytes) / seconds : 0;
                        // Progress is measured against the whole file. A contentLength of 0 or
                        // less gives 0.
                        double progress = contentLength > 0 ? total * 100.0 / contentLength : 0;
                        ReadEvent?.Invoke(this, new DownloadReadEventArgs(total, bytesPerSecond, progress));

                        // A pause blocks this reading thread in 500 ms steps. A stop is seen only
                        // after the current read returns, and the method then returns normally.
                        while (IsPaused && !StopDownload)
                        {
                            Thread.Sleep(PauseWaitTime);
                        }
                    }

                    stopWatch.Stop();
                }
            }
        }
    }
}
