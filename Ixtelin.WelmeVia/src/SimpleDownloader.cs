/*
 * Fetches a URL with HTTP GET, either streaming the body into a file or returning it as a string.
 * Both methods retry until one attempt completes or retries + 1 have run, with a 150-second
 * timeout per attempt, and report the last failure through errorMessage and exception. The file
 * variant copies in fixed-size chunks and treats a body shorter than the announced Content-Length
 * as a failure.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Ixtelin.WelmeVia
{
    public class SimpleDownloader : ISimpleDownloader
    {
        private const int Timeout = 150000;

        private readonly ILog logger;

        public SimpleDownloader(ILog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Here destination is the full file path. urlFileName starts as the last part of the URL
        /// path, so a URL ending in /files/setup.exe gives setup.exe, and after a response it
        /// becomes the last segment of the final response address instead.
        /// </summary>
        public bool DownloadFile(string url, string destination, out string urlFileName, out string errorMessage, out Exception exception, bool overwrite = true, uint retries = 0)
        {
            var succeeded = false;
            errorMessage = string.Empty;
            exception = null;
            urlFileName = Path.GetFileName(url);

            for (var i = 0; i <= retries && !succeeded; i++)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = Timeout;
                    request.UserAgent = VersionUtil.GetLwiVersionString();
                    // The file is created before the request, so a failed download leaves a
                    // partial or empty file in place, which a retry then overwrites.
                    var fileStream = new FileStream(destination, overwrite ? FileMode.Create : FileMode.CreateNew);
                    // Later attempts must replace the file this attempt just created, or CreateNew
                    // would fail on every retry.
                    overwrite = true;
                    using (fileStream)
                    using (var writeStream = new BinaryWriter(fileStream, Encoding.UTF8))
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            // ContentLength is -1 when the server sends no length, which turns off
                            // the check below.
                            var length = response.ContentLength;
                            // Copying through an 81920-byte buffer keeps memory use fixed however
                            // large the file is.
                            var buffer = new byte[81920];
                            
                            // read data in loop  
                            //http://stackoverflow.com/questions/435579/c-sharp-httprequest-memory-exception-out-of-memory
                            long index = 0;
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                writeStream.Write(buffer, 0, read);
                                index += read;
                            }

                            // If a header announces 1000 bytes and the stream ends after 600, this
                            // EndOfStreamException, an IOException, fails the attempt so it is
                            // retried.
                            if (length >= 0 && index < length)
                            {
                                throw new EndOfStreamException("Response ended before the expected length was read");
                            }

                            // ResponseUri is the address after any redirects, so a redirect to
                            // another file name reports that name; a path ending in a slash gives
                            // a segment that keeps the slash.
                            urlFileName = response.ResponseUri.Segments.LastOrDefault();
                        }
                    }
                    succeeded = true;
                    errorMessage = string.Empty;
                }
                catch (IOException ex)
                {
                    // Both handlers record the same error; this one also receives the short-read
                    // exception thrown above.
                    exception = ex;
                    errorMessage = string.Format("Error downloading file ({0}): {1}", url, ex.Message);
                    succeeded = false;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    errorMessage = string.Format("Error downloading file ({0}): {1}", url, ex.Message);
                    succeeded = false;
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Returns the body as a string, or null when every attempt fails; a missing response
        /// stream also gives null while errorMessage stays empty.
        /// </summary>
        public string DownloadFile(string url, out string errorMessage, out Exception exception, uint retries = 0)
        {
            var succeeded = false;
            errorMessage = string.Empty;
            exception = null;
            string result = null;

            for (var i = 0; i <= retries && !succeeded; i++)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "GET";
                    request.Timeout = Timeout;
                    request.UserAgent = VersionUtil.GetLwiVersionString();

                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                result = reader.ReadToEnd();
                                // The whole body goes to the debug log, so a large reply makes a
                                // large log entry.
                                logger?.Debug("Result from download:\r\n" + result);
                            }
                        }
                        
                    }
                    succeeded = true;
                    errorMessage = string.Empty;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    errorMessage = string.Format("Error downloading file ({0}): {1}", url, ex.Message);
                    succeeded = false;
                }
            }

            return result;
        }
    }
}
