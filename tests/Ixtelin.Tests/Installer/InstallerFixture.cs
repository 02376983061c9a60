using System;
using System.IO;
using System.Threading;
using Ixtelin.Stubs;
using Ixtelin.WelmeVia;
using log4net;

namespace Ixtelin.Tests.Installer
{
    /// <summary>
    /// A temp folder with the update server stand-in's data folder, the stand-in started on a free
    /// loopback port, and a folder for downloads.
    /// </summary>
    public sealed class InstallerFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the root name keeps each fixture instance's files apart from every other's.
        /// </summary>
        public InstallerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixtelin-inst-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Data);
            // Port 0 lets the server take a free port. BaseUrl then carries the port it chose.
            Server = new UpdateServer(0, Data);
            Server.Start();
        }

        /// <summary>
        /// Static, so nested types and helpers without a fixture reference can log.
        /// </summary>
        public static ILog Log { get; } = LogManager.GetLogger("Installer tests");

        public string Data { get; }
        public string Root { get; }
        public UpdateServer Server { get; }

        /// <summary>Puts a module file at data/product/module/version/file, with an optional module.xml.</summary>
        public string AddModule(string product, string module, string version, string file, byte[] content, string description = null)
        {
            // This layout matches the URL FileUrl builds: product/module/version/file.
            string folder = Path.Combine(Data, product, module, version);
            Directory.CreateDirectory(folder);
            if (description != null)
            {
                File.WriteAllText(Path.Combine(folder, "module.xml"), description);
            }

            string path = Path.Combine(folder, file);
            File.WriteAllBytes(path, content);
            return path;
        }

        public string FileUrl(string product, string module, string version, string file)
        {
            return Server.BaseUrl + "files/" + product + "/" + module + "/" + version + "/" + file;
        }

        public string NewFolder(string name)
        {
            // Eight hex digits of a GUID keep folders distinct across calls that pass the same
            // name.
            string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                // An IOException, such as a file still in use, leaves the folder behind instead of
                // failing the class. Any other exception still surfaces.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Waits for an event's arguments set by a handler, failing after a timeout.</summary>
        public static T Wait<T>(Func<T> result, int timeoutMs = 30000) where T : class
        {
            // Polls every 20 ms. A null result means "not yet", so T must be a reference type. The
            // default timeout of 30000 ms is 30 s.
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            T value;
            while ((value = result()) == null)
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("no result");
                }

                Thread.Sleep(20);
            }

            return value;
        }
    }

    /// <summary>The local update service as the Windows service list would show it installed.</summary>
    internal sealed class UpdateServiceInstalled : IServicesHelper
    {
        /// <summary>
        /// Every name reports Running, but only the update service counts as installed. Each
        /// control call throws, so any attempt to pause, start, stop or restart a service fails the
        /// test.
        /// </summary>
        public System.ServiceProcess.ServiceControllerStatus GetServiceStatus(string serviceName) => System.ServiceProcess.ServiceControllerStatus.Running;
        public bool IsServiceInstalled(string serviceName) => serviceName == VarNames.NatashaServiceName;
        public bool PauseService(string serviceName) => throw new NotSupportedException();
        public bool PauseService(string serviceName, int timeoutMilliSec) => throw new NotSupportedException();
        public bool RestartService(string serviceName) => throw new NotSupportedException();
        public bool RestartService(string serviceName, int timeoutMilliSec) => throw new NotSupportedException();
        public bool StartService(string serviceName) => throw new NotSupportedException();
        public bool StartService(string serviceName, int timeoutMilliSec) => throw new NotSupportedException();
        public bool StopService(string serviceName) => throw new NotSupportedException();
        public bool StopService(string serviceName, int timeoutMilliSec) => throw new NotSupportedException();
    }
}
