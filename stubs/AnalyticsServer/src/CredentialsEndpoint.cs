// Stand-in for the analytics credentials endpoint (POST, headers X-Api-Key and authorizationToken,
// body {"uuid": ...}): answers fresh temporary credentials valid for an hour, and records the call.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Ixtelin.Stubs
{
    public partial class AnalyticsServer
    {
        public List<JObject> CredentialRequests { get; } = new List<JObject>();

        private void HandleCredentials(HttpListenerContext context, string body)
        {
            string apiKey = context.Request.Headers["X-Api-Key"];
            string token = context.Request.Headers["authorizationToken"];
            var request = new JObject
            {
                ["apiKey"] = apiKey,
                ["authorizationToken"] = token,
                ["uuid"] = JObject.Parse(body)["uuid"]
            };
            lock (_lock)
            {
                CredentialRequests.Add(request);
            }
            Record("credentials " + request.ToString(Newtonsoft.Json.Formatting.None));

            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(token))
            {
                Reply(context, 403, "application/json", "{\"message\":\"Forbidden\"}");
                return;
            }

            var reply = new JObject
            {
                ["ip"] = context.Request.RemoteEndPoint.Address.ToString(),
                ["body"] = new JObject
                {
                    ["AccessKeyId"] = "ASIA" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(),
                    ["SecretAccessKey"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                    ["SessionToken"] = Convert.ToBase64String(Guid.NewGuid().ToByteArray()) + Convert.ToBase64String(Guid.NewGuid().ToByteArray()),
                    ["Expiration"] = DateTime.UtcNow.AddHours(1).ToString("o")
                }
            };
            Reply(context, 200, "application/json", reply.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
