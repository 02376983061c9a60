using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;

namespace Ixtelin.UpdateClient
{
    /// <summary>The modules found newer than what is installed.</summary>
    public class RzUpdateList : List<IxtelinUpdate>
    {
    }

    /// <summary>
    /// Asks the update server for the modules of the registered products and devices and makes
    /// the newer ones the pending work list. The request is a POST of
    /// &lt;COP&gt;&lt;Platform/&gt;&lt;ProductList&gt;&lt;Product&gt;&lt;Name/&gt;...&lt;DeviceList&gt;&lt;Device&gt;&lt;VID/&gt;&lt;PID/&gt;...
    /// (ids in hex); the reply is &lt;COP&gt;&lt;ProductList&gt;&lt;Product&gt;&lt;ModuleList&gt;&lt;Module&gt;...
    /// The server's URL is the environment variable IXTELIN_UPDATE_SERVER, else the app setting UpdateServerUrl.
    /// </summary>
    public class RzUpdate
    {
        public const string ServerUrlVariable = "IXTELIN_UPDATE_SERVER";
        public const string ServerUrlSetting = "UpdateServerUrl";
        private const int TimeoutMs = 15000;

        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly XmlSerializer moduleSerializer = new XmlSerializer(typeof(IxtelinUpdate), new XmlRootAttribute("Module"));

        private readonly List<string> _products = new List<string>();
        private readonly List<KeyValuePair<int, int>> _devices = new List<KeyValuePair<int, int>>();

        public static string ServerUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(ServerUrlVariable);
                return string.IsNullOrEmpty(url) ? ConfigurationManager.AppSettings[ServerUrlSetting] : url;
            }
        }

        public void UnregisterAllUpdates()
        {
            _products.Clear();
            _devices.Clear();
        }

        public void RegisterForProductUpdates(string productName)
        {
            if (!string.IsNullOrEmpty(productName) && !_products.Contains(productName))
            {
                _products.Add(productName);
            }
        }

        public void RegisterForDeviceUpdates(RzDevice device)
        {
            AddDevice(device.VID, device.PID);
        }

        /// <summary>A device of any vendor with this product id.</summary>
        public void RegisterForDeviceUpdatesByPid(int pid)
        {
            AddDevice(0, pid);
        }

        /// <summary>
        /// Fills updateList with the offered modules that are not installed or newer than the
        /// installed version, and when there are any, stores them (plus the AlwaysExecute modules)
        /// as the pending work list, to be reloaded: this program with its arguments.
        /// False when the server can't be asked or its reply can't be read.
        /// </summary>
        public bool CheckForUpdates(ref RzUpdateList updateList)
        {
            if (updateList == null)
            {
                updateList = new RzUpdateList();
            }
            List<IxtelinUpdate> offered;
            try
            {
                offered = AskServer();
            }
            catch (Exception e)
            {
                _logger.Error(e, "{0}: update check failed", MethodBase.GetCurrentMethod().Name);
                return false;
            }

            Dictionary<string, string> installed = Singleton<MainStorage>.Instance.GetUserData<Dictionary<string, string>>(UpdaterWorkList.InstalledModules)
                ?? new Dictionary<string, string>();
            var workItems = new List<UpdaterWorkItem>();
            foreach (IxtelinUpdate module in offered)
            {
                string installedVersion;
                UpdaterWorkAction action = UpdaterWorkAction.None;
                if (!installed.TryGetValue(module.Name, out installedVersion))
                {
                    action = UpdaterWorkAction.ADD_EXT;
                }
                else if (CompareVersions(module.Version, installedVersion) > 0)
                {
                    action = UpdaterWorkAction.TPC_UPDATE_EXT;
                }
                _logger.Debug("{0}: {1} offered {2}, installed {3}: {4}", MethodBase.GetCurrentMethod().Name, module.Name, module.Version, installedVersion, action);
                if (action != UpdaterWorkAction.None)
                {
                    updateList.Add(module);
                }
                if (action != UpdaterWorkAction.None || module.AlwaysExecute)
                {
                    workItems.Add(new UpdaterWorkItem { UpdateItem = module, UpdateAction = action });
                }
            }

            if (updateList.Count > 0)
            {
                UpdaterWorkList.Current = new UpdaterWorkList
                {
                    WorkList = workItems,
                    CallerToReload = Util.GetProcessExeName(),
                    CallerToReloadArguments = Environment.GetCommandLineArgs().Skip(1).ToList()
                };
            }
            return true;
        }

        private void AddDevice(int vid, int pid)
        {
            var device = new KeyValuePair<int, int>(vid, pid);
            if (!_devices.Contains(device))
            {
                _devices.Add(device);
            }
        }

        /// <summary>The modules of the server's reply, each name once.</summary>
        private List<IxtelinUpdate> AskServer()
        {
            string url = ServerUrl;
            if (string.IsNullOrEmpty(url))
            {
                throw new InvalidOperationException(string.Format("No update server set ({0} or app setting {1})", ServerUrlVariable, ServerUrlSetting));
            }

            XElement request = new XElement("COP",
                new XElement("Platform",
                    new XElement("OS", Environment.OSVersion.Platform.ToString()),
                    new XElement("OSVer", Environment.OSVersion.Version.ToString()),
                    new XElement("Locale", CLocalization.getInstance().getCulture().Name)),
                new XElement("ProductList", _products.Select(p => new XElement("Product", new XElement("Name", p)))),
                new XElement("DeviceList", _devices.Select(d => new XElement("Device",
                    d.Key == 0 ? null : new XElement("VID", d.Key.ToString("X4")),
                    new XElement("PID", d.Value.ToString("X4"))))));

            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = "POST";
            web.ContentType = "text/xml; charset=utf-8";
            web.Timeout = TimeoutMs;
            web.ReadWriteTimeout = TimeoutMs;
            byte[] body = Encoding.UTF8.GetBytes(request.ToString());
            using (Stream stream = web.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            XDocument reply;
            using (WebResponse response = web.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                reply = XDocument.Load(stream);
            }

            var modules = new List<IxtelinUpdate>();
            foreach (XElement element in reply.Root.Elements("ProductList").Elements("Product").Elements("ModuleList").Elements("Module"))
            {
                using (var reader = element.CreateReader())
                {
                    IxtelinUpdate module = (IxtelinUpdate)moduleSerializer.Deserialize(reader);
                    if (!string.IsNullOrEmpty(module.Name) && !modules.Any(m => m.Name == module.Name))
                    {
                        modules.Add(module);
                    }
                }
            }
            return modules;
        }

        /// <summary>Compares dotted versions by number ("1.10" &gt; "1.9"); others by text.</summary>
        private static int CompareVersions(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            {
                return va.CompareTo(vb);
            }
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
