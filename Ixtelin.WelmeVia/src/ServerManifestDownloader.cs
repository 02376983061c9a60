/*
 * Downloads a server manifest by posting an XML description of the local platform and saving the
 * reply text to the file at destination joined with fileName. The payload comes from a new
 * UpdateUtility.Platform, with Model and SKU blanked when they are null or hold characters invalid
 * in XML. Attempts repeat until one completes or retries + 1 have run; the result is a bool, with
 * errorMessage and exception describing the last failure.
 */
using log4net;
using Unity;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Ixtelin.WelmeVia
{
    public class ServerManifestDownloader : IServerManifestDownloader
    {
        private const int Timeout = 15000; //15seconds

        private readonly ILog logger;

        private readonly IXmlSerializer serverXmlSerializer;

        public ServerManifestDownloader(ILog logger, [Dependency("ServerXmlSerializer")] IXmlSerializer serverXmlSerializer)
        {
            this.serverXmlSerializer = serverXmlSerializer;
            this.logger = logger;
        }

        /// <summary>
        /// overwrite = false applies only to the first attempt, because the flag is reset once that
        /// attempt has opened the file.
        /// </summary>
        public bool DownloadFile(string url, string destination, string fileName, out string errorMessage, out Exception exception, bool overwrite = true, uint retries = 0)
        {
            var succeeded = false;
            errorMessage = string.Empty;
            exception = null;
            var downloadFilePath = Path.Combine(destination, fileName);

            for (var i = 0; i <= retries && !succeeded; i++)
            {
                try
                {
                    // A process-wide ServicePointManager setting, not one limited to this request.
                    ServicePointManager.Expect100Continue = false;
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.Timeout = Timeout;
                    request.UserAgent = VersionUtil.GetLwiVersionString();

                    var payload = new PlatformRoot(new Platform(new UpdateUtility.Platform()));

                    string requestXml;
                    // Logging and the Model and SKU checks share one try block; if anything in it
                    // throws, the error is logged and the payload is serialized as it stands.
                    try
                    {
                        logger?.Debug("payload start");
                        logger?.Debug(payload.Platform.Arch);
                        logger?.Debug(payload.Platform.Locale);
                        logger?.Debug(payload.Platform.Mfr);
                        logger?.Debug(payload.Platform.Model);
                        logger?.Debug(payload.Platform.OS);
                        logger?.Debug(payload.Platform.OSVer);
                        logger?.Debug(payload.Platform.SKU);
                        logger?.Debug(payload.Platform);

                        // IsValidXmlString also returns false for null, so a null Model or SKU is
                        // sent as an empty string.
                        if (!IsValidXmlString(payload.Platform.Model))
                            payload.Platform.Model = string.Empty;

                        if (!IsValidXmlString(payload.Platform.SKU))
                            payload.Platform.SKU = string.Empty;


                    }
                    catch (Exception ex)
                    {
                        logger?.Debug("error to get payload:\r\n" + ex.ToString());
                    }
                    logger?.Debug("payload end");
                    requestXml = serverXmlSerializer.Serialize(payload);
                    if (!string.IsNullOrEmpty(requestXml))
                    {
                        // Get the binary data to POST
                        var byteArray = Encoding.UTF8.GetBytes(requestXml);

                        // Write (POST) the data to the RequestStream
                        using (var dataStream = request.GetRequestStream())
                        {
                            dataStream.Write(byteArray, 0, byteArray.Length);
                        }
                    }

                    // The file is opened before the request is sent, so a failed request leaves an
                    // empty or truncated file behind, which a retry then overwrites. When overwrite
                    // is false and the file exists, FileMode.CreateNew throws and the attempt fails.
                    var fileStream = new FileStream(downloadFilePath, overwrite ? FileMode.Create : FileMode.CreateNew);
                    // Once this attempt has created the file, later attempts must replace it;
                    // keeping CreateNew would make every retry fail on that file.
                    overwrite = true;
                    // The StreamWriter is disposed before the FileStream, which flushes the text
                    // into the file before it is closed.
                    using (fileStream)
                    using (var writeStream = new StreamWriter(fileStream))
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        // A null response stream leaves the file empty but still counts as
                        // success.
                        if (stream != null)
                        {
                            string serverReply;
                            using (var reader = new StreamReader(stream))
                            {
                                serverReply = reader.ReadToEnd();
                            }
                            // The reply is saved as decoded text re-encoded by the StreamWriter as
                            // UTF-8, not as the raw response bytes.
                            writeStream.Write(serverReply);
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

            return succeeded;
        }

        private string GetLwiVersionString()
        {
            try
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                return "IxtelinLWI/" + version;
            }
            catch (Exception)
            {
            }

            return "IxtelinLWI/1.20";
        }

        /// <summary>
        /// Returns false on any exception from XmlConvert.VerifyXmlChars, which covers characters
        /// not allowed in XML and a null argument.
        /// </summary>
        private bool IsValidXmlString(string text)
        {
            try
            {
                XmlConvert.VerifyXmlChars(text);
                return true;
            }
            catch 
            {
                // invalid character
                return false;
            }
        }
    }
}
