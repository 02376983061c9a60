using System;
using System.IO;
using System.Threading;
using Ixtelin.Stubs;
using Ixtelin.WelmeVia;
using log4net;

namespace Ixtelin.Tests.Installer
{
    /// <summary>Tests that set the installer's settings (IXTELIN_... environment variables) run one at a time.</summary>
    [Xunit.CollectionDefinition("InstallerSettings")]
    public class InstallerSettingsCollection
    {
    }

    /// <summary>
    /// A temp folder with the update server stand-in's data folder, the stand-in started on a free
    /// loopback port, and a folder for downloads.
    /// </summary>
    public sealed class InstallerFixture : IDisposable
    {
        public InstallerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixtelin-inst-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Data);
            Server = new UpdateServer(0, Data);
            Server.Start();
        }

        public static ILog Log { get; } = LogManager.GetLogger("Installer tests");

        public string Data { get; }
        public string Root { get; }
        public UpdateServer Server { get; }

        /// <summary>Puts a module file at data/product/module/version/file, with an optional module.xml.</summary>
        public string AddModule(string product, string module, string version, string file, byte[] content, string description = null)
        {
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
            string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Waits for an event's arguments set by a handler, failing after a timeout.</summary>
        public static T Wait<T>(Func<T> result, int timeoutMs = 30000) where T : class
        {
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
}
