/*
 * Fetches temporary Kinesis credentials from an HTTP credential service. The constructor chooses
 * dev or prod settings depending on whether a marker file exists on disk. In both modes the
 * service URL comes from the BigDataCredentialUrl installer setting, with a built-in fallback.
 * GetCredentialAsync posts the uuid as JSON with an API-key header and an authorization header. It
 * then builds a KinesisCredential from the response's "body" object, plus the top-level "ip". One
 * HttpClient and one release token source last for the provider's lifetime, and Dispose cancels
 * any request still in flight before releasing the client.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Kinesis.Model;
using Newtonsoft.Json.Linq;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Created by KinesisBigDataClient when no other provider is supplied; that client disposes it
    /// because it implements IDisposable.
    /// </summary>
    internal class DefaultBigDataCredentialProvider : IIxtelinBigDataCredentialProvider, IDisposable
    {
        private bool isDev = false;

        /// <summary>
        /// Sent in the X-Api-Key header of every credential request, chosen by the dev/prod switch
        /// in the constructor.
        /// </summary>
        private const string DevAccessKey = "YOUR_DEV_API_KEY";
        private const string ProdAccessKey = "YOUR_PROD_API_KEY";

        /// <summary>
        /// Copied as the stream name into every credential this provider returns; the uploader
        /// writes records to this stream.
        /// </summary>
        private const string DevStreamArn = "lwi_unauth_dev";
        private const string ProdStreamArn = "lwi_unauth_prod";

        private const string DevUrl = "https://credentials.example/sts";
        private const string ProdUrl = "https://credentials.example/sts";

        /// <summary>
        /// Attached to every returned credential and used as the region when no KinesisServiceUrl
        /// setting overrides the Kinesis endpoint.
        /// </summary>
        private readonly RegionEndpoint _endpoint = RegionEndpoint.USEast1;
        private readonly string _credentialUrl;
        private string _noAuthCredentialUrl;
        private string _credentialXApiKey;

        private string _streamName;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Linked into every request's token, so Dispose can abort calls that are still waiting on
        /// the network.
        /// </summary>
        private readonly CancellationTokenSource _releaseCts = new CancellationTokenSource();

        public DefaultBigDataCredentialProvider()
        {
            // The presence of this marker file alone selects the dev key and stream; its contents
            // are never read.
            if (File.Exists(@"C:\Windows\Installer\Ixtelin\Installer\App\UseDevKinesis.txt"))
            {
                // A value in installer settings wins in either mode; only a null result falls back
                // to the built-in URL.
                _noAuthCredentialUrl = InstallerSettings.Get("BigDataCredentialUrl") ?? DevUrl;
                _credentialUrl = _noAuthCredentialUrl;
                _credentialXApiKey = DevAccessKey;
                _streamName = DevStreamArn;
            }
            else
            {
                _noAuthCredentialUrl = InstallerSettings.Get("BigDataCredentialUrl") ?? ProdUrl;
                _credentialUrl = _noAuthCredentialUrl;
                _credentialXApiKey = ProdAccessKey;
                _streamName = ProdStreamArn;
            }

            // Reused for every request rather than created per call.
            _httpClient = new HttpClient();
        }

        public void Dispose()
        {
            // Cancelling before disposal makes a pending SendAsync end with cancellation rather
            // than touching a disposed client.
            _releaseCts.Cancel();
            _releaseCts.Dispose();
            _httpClient?.Dispose();
        }

        public async Task<KinesisCredential> GetCredentialAsync(bool noAuth, string uuid, string userToken,
            CancellationToken cancelToken)
        {
            // Both urls come from the BigDataCredentialUrl setting, else the dev or prod default.
            string url = noAuth ? _noAuthCredentialUrl : _credentialUrl;
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                // With uuid "U" and token "T" the header value is "U&T"; with a null or empty
                // token it is just "U".
                var authTokenStr = string.IsNullOrEmpty(userToken) ? uuid : uuid + "&" + userToken;
                request.Headers.Add("X-Api-Key", _credentialXApiKey);
                request.Headers.Add("authorizationToken", authTokenStr);

                var reqBodyObj = new JObject();
                reqBodyObj["uuid"] = uuid;
                request.Content = new StringContent(reqBodyObj.ToString(), Encoding.UTF8, @"application/json");

                // Cancelling the caller's token or disposing the provider aborts the request.
                using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_releaseCts.Token, cancelToken))
                using (HttpResponseMessage response = await _httpClient.SendAsync(request, linkedCts.Token))
                {
                    // A non-success status throws HttpRequestException before any body parsing.
                    response.EnsureSuccessStatusCode();
                    var respJsonObj = JObject.Parse(await response.Content.ReadAsStringAsync());
                    // A missing "body", or one that is not a JSON object, fails here with
                    // FormatException.
                    var body = respJsonObj["body"] as JObject;
                    if (body == null)
                        throw new FormatException("Not found body field.");

                    // The IP is optional and may stay null; it is not part of the completeness
                    // check below.
                    var ip = respJsonObj["ip"]?.Value<string>();
                    var accessKeyId = body["AccessKeyId"]?.Value<string>();
                    var secretAccessKey = body["SecretAccessKey"]?.Value<string>();
                    var sessionToken = body["SessionToken"]?.Value<string>();
                    var expirationString = body["Expiration"]?.Value<string>();
                    // MinValue marks a missing expiration so the check below can catch it.
                    var expiration = DateTime.MinValue;
                    if (!string.IsNullOrEmpty(expirationString))
                    {
                        // DateTime.Parse uses the current culture and throws FormatException on
                        // text it cannot read.
                        expiration = DateTime.Parse(expirationString);
                    }

                    // Any missing key, secret, token or expiration makes the call fail instead of
                    // returning a partial credential.
                    if (accessKeyId == null || secretAccessKey == null || sessionToken == null ||
                        expiration == DateTime.MinValue)
                    {
                        // The exception message lists each missing field by name.
                        throw KinesisCredential.GetIncompleteException(accessKeyId, secretAccessKey, sessionToken,
                            expiration, _streamName, _endpoint);
                    }

                    // ClientIp is set after construction because the constructor has no parameter
                    // for it.
                    return new KinesisCredential(accessKeyId, secretAccessKey, sessionToken, expiration, _streamName,
                        _endpoint)
                    {
                        ClientIp = ip
                    };
                }
            }
        }
    }
}
