// Stand-in for the analytics servers the installer sends its events to, which can't be had here:
// the credentials endpoint (CredentialsEndpoint.cs) and the event stream's put-record calls
// (KinesisEndpoint.cs), both on one HTTP listener on 127.0.0.1. It records what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Ixtelin.Stubs
{
    public partial class AnalyticsServer : StubHttpServer
    {
        private readonly object _lock = new object();

        public AnalyticsServer(int port, string recordFile = null)
            : base(port)
        {
            RecordFile = recordFile;
        }


        /// <summary>Address of the credentials endpoint (BigDataCredentialUrl).</summary>
        public string CredentialUrl { get { return BaseUrl + "sts"; } }

        /// <summary>Address of the event stream (KinesisServiceUrl).</summary>
        public string StreamUrl { get { return BaseUrl + "stream/"; } }

        /// <summary>When set, each received request is also appended to this file, one line each.</summary>
        public string RecordFile { get; private set; }

        protected override void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string path = context.Request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/sts", StringComparison.Ordinal))
                {
                    HandleCredentials(context, body);
                }
                else if (path.StartsWith("/stream", StringComparison.Ordinal))
                {
                    HandleStream(context, body);
                }
                else
                {
                    Reply(context, 404, "text/plain", "no such page");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, path, e);
                try { Reply(context, 400, "application/x-amz-json-1.1", "{\"__type\":\"SerializationException\",\"message\":\"" + e.Message.Replace("\"", "'") + "\"}"); } catch (Exception) { }
            }
        }

        private void Record(string line)
        {
            Console.WriteLine(line);
            if (RecordFile != null)
            {
                lock (_lock)
                {
                    File.AppendAllText(RecordFile, line + Environment.NewLine);
                }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
