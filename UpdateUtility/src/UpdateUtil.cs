using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;

namespace UpdateUtility
{
    /// <summary>
    /// Client of the local update service: each call is one form POST to the service's address
    /// (setting UpdateServiceUrl, or the environment's IXTELIN_UpdateServiceUrl), named after the
    /// call. A refused call throws.
    /// </summary>
    public class UpdateUtil : IUpdateUtil
    {
        private const string DefaultServiceUrl = "http://127.0.0.1:47810/";

        private readonly string serviceUrl;

        /// <summary>
        /// The environment variable wins over the app setting. An empty variable counts as set,
        /// since only null falls through.
        /// </summary>
        public UpdateUtil()
            : this(Environment.GetEnvironmentVariable("IXTELIN_UpdateServiceUrl") ?? ConfigurationManager.AppSettings["UpdateServiceUrl"] ?? DefaultServiceUrl)
        {
        }

        public UpdateUtil(string serviceUrl)
        {
            this.serviceUrl = serviceUrl.EndsWith("/") ? serviceUrl : serviceUrl + "/";
        }

        public void RegisterDevice(Device device)
        {
            Send("RegisterDevice", "vid", device.Vid.ToString(), "pid", device.Pid.ToString(), "edition", device.Edition.ToString(), "name", device.DeviceName);
        }

        public void RegisterModule(string product, string moduleId, Version version, UpdateModule updateModule)
        {
            Send("RegisterModule", "product", product, "module", moduleId, "version", version?.ToString(), "file", updateModule?.FileName);
        }

        public void RegisterProductWithDisplayVersion(string product, Version version, string displayVersion, string icon)
        {
            // Sent as RegisterProduct, not under the method's name.
            Send("RegisterProduct", "product", product, "version", version?.ToString(), "displayVersion", displayVersion, "icon", icon);
        }

        public void RemoveModule(string product, string moduleId)
        {
            Send("RemoveModule", "product", product, "module", moduleId);
        }

        public void SetEndpoint(string product, string endpoint)
        {
            Send("SetEndpoint", "product", product, "endpoint", endpoint);
        }

        public void SetLaunchDetails(string product, string path, string args)
        {
            Send("SetLaunchDetails", "product", product, "path", path, "args", args);
        }

        private void Send(string call, params string[] namesAndValues)
        {
            var values = new NameValueCollection();
            // Names and values go in pairs; a name without a value is dropped.
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                // A null value is sent as an empty field, so every name is present.
                values.Add(namesAndValues[i], namesAndValues[i + 1] ?? string.Empty);
            }

            using (var client = new WebClient())
            {
                // A form-encoded POST with a new WebClient per call; an error status throws
                // WebException.
                client.UploadValues(serviceUrl + call, "POST", values);
            }
        }
    }
}
