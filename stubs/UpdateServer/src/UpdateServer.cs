// Stand-in for the vendor's update/manifest server, which can't be had here. Listens on 127.0.0.1
// only. It answers the update check (POST /update) with the products and modules found in its data
// folder, and serves their files (GET /files/..., from an offset with "Range: bytes=N-"). Names
// and versions come from the folder layout, sizes and checksums are computed from the files at each request:
//   <data>/<Product>/<Module>/<Version>/<the module's file>
//   <data>/<Product>/<Module>/<Version>/module.xml   optional: <Module> with more fields (InstallerType,
//                                                   InstallerArguments, VID_PID_List "1234:0601;..." ...)
// POST /deviceinfo answers a <COP><Device><VID/><PID/></Device></COP> request with the modules whose
// VID_PID_List names the device, each with the <ProductInfo> and <Capabilities> of its module.xml.
// Only the highest version of each module is offered. A request with a ProductList and/or DeviceList
// gets the named products plus the modules whose VID_PID_List names a listed device; a request
// without them (a bare <COP><Platform/></COP>) gets every product.
// More replies are added with AddRoute(pathPrefix, handler).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Ixtelin.Stubs
{
    public class UpdateServer : StubHttpServer
    {
        private const string DescriptionFile = "module.xml";
        private static readonly string[] ComputedFields = { "Name", "Version", "FileName", "FileSize", "Checksum", "ChecksumAlgorithm", "DownloadURL" };

        private readonly List<KeyValuePair<string, Action<HttpListenerContext>>> _routes = new List<KeyValuePair<string, Action<HttpListenerContext>>>();

        public UpdateServer(int port, string dataFolder)
            : base(port)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            AddRoute("/update", UpdateCheck);
            AddRoute("/files/", ServeFile);
            AddRoute("/deviceinfo", DeviceInfo);
        }

        public string DataFolder { get; private set; }

        /// <summary>Requests whose path starts with pathPrefix go to handler (first added wins).</summary>
        public void AddRoute(string pathPrefix, Action<HttpListenerContext> handler)
        {
            _routes.Add(new KeyValuePair<string, Action<HttpListenerContext>>(pathPrefix, handler));
        }

        protected override void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            try
            {
                var route = _routes.FirstOrDefault(r => path.StartsWith(r.Key, StringComparison.Ordinal));
                if (route.Value == null)
                {
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("no such page"));
                }
                else
                {
                    route.Value(context);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, path, e);
                try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, path, context.Response.StatusCode);
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private void UpdateCheck(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            XElement request = string.IsNullOrWhiteSpace(body) ? new XElement("COP") : XElement.Parse(body);
            var products = new HashSet<string>(request.Elements("ProductList").Elements("Product").Select(p => (string)p.Element("Name")), StringComparer.OrdinalIgnoreCase);
            var devices = request.Elements("DeviceList").Elements("Device").Select(d => new { VID = Hex((string)d.Element("VID")), PID = Hex((string)d.Element("PID")) }).ToList();
            bool all = products.Count == 0 && devices.Count == 0;

            string baseUrl = string.Format("http://{0}/files/", context.Request.Url.Authority);
            var productList = new XElement("ProductList");
            foreach (string productFolder in Directory.GetDirectories(DataFolder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string product = Path.GetFileName(productFolder);
                bool wanted = all || products.Contains(product);
                var modules = new List<XElement>();
                string productVersion = null;
                foreach (string moduleFolder in Directory.GetDirectories(productFolder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    XElement module = LatestModule(product, moduleFolder, baseUrl);
                    if (module == null)
                    {
                        continue;
                    }
                    var ids = ((string)module.Element("VID_PID_List") ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(e => e.Split(':')).Where(e => e.Length == 2).Select(e => new { VID = Hex(e[0]), PID = Hex(e[1]) });
                    if (wanted || ids.Any(id => devices.Any(d => d.PID == id.PID && (d.VID == 0 || d.VID == id.VID))))
                    {
                        modules.Add(module);
                        string version = (string)module.Element("Version");
                        productVersion = productVersion == null || CompareVersions(version, productVersion) > 0 ? version : productVersion;
                    }
                }
                if (modules.Count > 0)
                {
                    productList.Add(new XElement("Product",
                        new XElement("Name", product),
                        new XElement("DisplayVersion", productVersion),
                        new XElement("ModuleList", modules)));
                }
            }
            var reply = new XElement("COP", request.Element("Platform"), productList);
            Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString()));
        }

        /// <summary>The &lt;Module&gt; of the module folder's highest version, or null when it has no file.</summary>
        private static XElement LatestModule(string product, string moduleFolder, string baseUrl)
        {
            string versionFolder = Directory.GetDirectories(moduleFolder)
                .OrderByDescending(f => Path.GetFileName(f), Comparer<string>.Create(CompareVersions)).FirstOrDefault();
            if (versionFolder == null)
            {
                return null;
            }
            string file = Directory.GetFiles(versionFolder).Where(f => !string.Equals(Path.GetFileName(f), DescriptionFile, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            string name = Path.GetFileName(moduleFolder);
            string version = Path.GetFileName(versionFolder);
            string md5;
            using (var hash = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "");
            }
            var module = new XElement("Module",
                new XElement("Name", name),
                new XElement("Version", version),
                new XElement("FileName", Path.GetFileName(file)),
                new XElement("FileSize", new FileInfo(file).Length),
                new XElement("Checksum", md5),
                new XElement("ChecksumAlgorithm", "MD5"),
                new XElement("DownloadURL", baseUrl + string.Join("/", new[] { product, name, version, Path.GetFileName(file) }.Select(Uri.EscapeDataString))));
            string description = Path.Combine(versionFolder, DescriptionFile);
            if (File.Exists(description))
            {
                module.Add(XElement.Load(description).Elements().Where(e => !ComputedFields.Contains(e.Name.LocalName)));
            }
            if (module.Element("DisplayName") == null)
            {
                module.Add(new XElement("DisplayName", name));
            }
            return module;
        }

        private void DeviceInfo(HttpListenerContext context)
        {
            XElement request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = XElement.Parse(reader.ReadToEnd());
            }
            XElement asked = request.Element("Device") ?? new XElement("Device");
            uint vid = (uint?)asked.Element("VID") ?? 0, pid = (uint?)asked.Element("PID") ?? 0;
            string baseUrl = string.Format("http://{0}/files/", context.Request.Url.Authority);
            var modules = new List<XElement>();
            var capabilities = new List<string>();
            foreach (string moduleFolder in Directory.GetDirectories(DataFolder).SelectMany(Directory.GetDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement module = LatestModule(Path.GetFileName(Path.GetDirectoryName(moduleFolder)), moduleFolder, baseUrl);
                bool names = module != null && ((string)module.Element("VID_PID_List") ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(e => e.Split(':')).Any(e => e.Length == 2 && Hex(e[0]) == vid && Hex(e[1]) == pid);
                if (names)
                {
                    modules.Add(new XElement("Module", module.Element("Name"), module.Element("Version"), module.Element("ProductInfo")));
                    capabilities.AddRange(module.Elements("Capabilities").Elements("Capability").Select(c => (string)c));
                }
            }
            var device = new XElement("Device",
                new XElement("Capabilities", capabilities.Distinct().Select(c => new XElement("Capability", c))),
                new XElement("ModuleList", modules),
                new XElement("Name", modules.Select(m => (string)m.Element("ProductInfo")?.Element("DisplayName")).FirstOrDefault(n => n != null)),
                new XElement("PID", pid), new XElement("VID", vid));
            Reply(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XElement("COP", device).ToString()));
        }

        private void ServeFile(HttpListenerContext context)
        {
            string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.Substring("/files/".Length));
            string file = Path.GetFullPath(Path.Combine(DataFolder, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (!file.StartsWith(DataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file)
                || string.Equals(Path.GetFileName(file), DescriptionFile, StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/octet-stream";
            using (var stream = File.OpenRead(file))
            {
                long from;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-") && long.TryParse(range.Substring(6, range.Length - 7), out from) && from < stream.Length)
                {
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, stream.Length - 1, stream.Length));
                    stream.Seek(from, SeekOrigin.Begin);
                }
                context.Response.ContentLength64 = stream.Length - stream.Position;
                if (context.Request.HttpMethod != "HEAD")
                {
                    stream.CopyTo(context.Response.OutputStream);
                }
            }
            context.Response.Close();
        }

        private static int Hex(string text)
        {
            int value;
            return int.TryParse((text ?? "").Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>Dotted versions by number ("1.10" after "1.9"), others by text.</summary>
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
