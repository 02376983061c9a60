// Stand-in for the local update service ("Natasha") that UpdateUtility's UpdateUtil registers
// products, modules and devices with; the real service can't be had here. It listens on 127.0.0.1,
// takes each call as a form POST to /<call> and records it: in Calls, and one line each in the
// record file when one is given. It keeps what is registered: Products, Modules (product/module ->
// version), Devices, and forgets a module on RemoveModule.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Ixtelin.Stubs
{
    public class UpdateServiceCall
    {
        public string Name { get; set; }
        public NameValueCollection Values { get; set; }

        public override string ToString()
        {
            return Name + " " + string.Join(" ", Values.AllKeys.Select(k => k + "=" + Values[k]));
        }
    }

    public class UpdateService : StubHttpServer
    {
        private readonly object _lock = new object();

        public UpdateService(int port, string recordFile = null)
            : base(port)
        {
            RecordFile = recordFile;
        }

        public string RecordFile { get; private set; }
        public List<UpdateServiceCall> Calls { get; } = new List<UpdateServiceCall>();
        public Dictionary<string, string> Products { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Modules { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<string> Devices { get; } = new List<string>();

        protected override void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var call = new UpdateServiceCall { Name = context.Request.Url.AbsolutePath.Trim('/'), Values = HttpUtility.ParseQueryString(body) };
            int status = 200;
            lock (_lock)
            {
                Calls.Add(call);
                string product = call.Values["product"];
                switch (call.Name)
                {
                    case "RegisterProduct":
                        Products[product] = call.Values["version"];
                        break;
                    case "RegisterModule":
                        Modules[product + "/" + call.Values["module"]] = call.Values["version"];
                        break;
                    case "RemoveModule":
                        Modules.Remove(product + "/" + call.Values["module"]);
                        break;
                    case "RegisterDevice":
                        Devices.Add(call.Values["vid"] + ":" + call.Values["pid"]);
                        break;
                    case "SetEndpoint":
                    case "SetLaunchDetails":
                        status = Products.ContainsKey(product) ? 200 : 404;
                        break;
                    default:
                        status = 404;
                        break;
                }
                Console.WriteLine("{0} -> {1}", call, status);
                if (RecordFile != null)
                {
                    File.AppendAllText(RecordFile, call + Environment.NewLine);
                }
            }
            context.Response.StatusCode = status;
            context.Response.Close();
        }
    }

    static class Program
    {
        // Usage: mono UpdateService.exe <port> [record file]   (port 0 picks a free one)
        static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: UpdateService.exe <port> [record file]");
                return 2;
            }
            using (var service = new UpdateService(port, args.Length > 1 ? args[1] : null))
            {
                service.RunUntilCancelled("Update service stand-in: IXTELIN_UpdateServiceUrl=" + service.BaseUrl);
            }
            return 0;
        }
    }
}
