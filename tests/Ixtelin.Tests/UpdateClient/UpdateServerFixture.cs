using System;
using System.IO;
using Ixtelin.Emily.Common;
using Ixtelin.Stubs;
using Ixtelin.Storage;
using Ixtelin.UpdateClient;
using Xunit;

namespace Ixtelin.Tests.UpdateClient
{
    /// <summary>Tests that use the MainStorage singleton or the update server setting run one at a time.</summary>
    [CollectionDefinition("MainStorage")]
    public class MainStorageCollection
    {
    }

    /// <summary>
    /// A temp folder holding the stand-in server's data folder and the project's storage, the
    /// stand-in started on a free loopback port and named by the update server setting.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        public UpdateServerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixtelin-uc-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Data);
            Server = new UpdateServer(0, Data);
            Server.Start();
            Environment.SetEnvironmentVariable(RzUpdate.ServerUrlVariable, Server.BaseUrl + "update");
            Singleton<MainStorage>.Instance.DataRoot = Path.Combine(Root, "userdata");
            Singleton<MainStorage>.Instance.Initialize(Storage_Project.Synapse);
            UpdaterWorkList.DiscardPendingUpdates();
        }

        public string Root { get; private set; }
        public string Data { get; private set; }
        public UpdateServer Server { get; private set; }

        /// <summary>Puts a module file at data/product/module/version/file, with an optional module.xml.</summary>
        public string AddModule(string product, string module, string version, string file, string content, string description = null)
        {
            string folder = Path.Combine(Data, product, module, version);
            Directory.CreateDirectory(folder);
            if (description != null)
            {
                File.WriteAllText(Path.Combine(folder, "module.xml"), description);
            }
            string path = Path.Combine(folder, file);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The update check as the installer manifest runs it, for one product.</summary>
        public RzUpdateList Check(string product, int devicePid = 0)
        {
            RzUpdateList list = new RzUpdateList();
            RzUpdate update = Singleton<RzUpdate>.Instance;
            update.UnregisterAllUpdates();
            update.RegisterForProductUpdates(product);
            if (devicePid != 0)
            {
                update.RegisterForDeviceUpdatesByPid(devicePid);
            }
            Assert.True(update.CheckForUpdates(ref list));
            return list;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(RzUpdate.ServerUrlVariable, null);
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
