using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The analytics events of the installer's runs, in the stage form KinesisDataItem reads from a
    /// CrossPromData ("DownloadStart", "InstallDone", "UninstallDone"...): the installer was started
    /// directly, for the module's product. A client's events go out one after the other, in the
    /// background: the client renews its stream connection when two sends fetch credentials at once.
    /// </summary>
    internal static class InstallerEvents
    {
        private static readonly ConditionalWeakTable<KinesisBigDataClient, Task[]> LastSends = new ConditionalWeakTable<KinesisBigDataClient, Task[]>();

        public static void Send(KinesisBigDataClient client, ILog logger, string stage, ISoftwareModule module, bool isUninstall = false)
        {
            var data = new CrossPromData { CurProductName = module.Product, PromType = PromType.Direct.ToString(), PromVStage = stage };
            var item = KinesisDataItem.ToKinesisDataItem(data, module is SoftwareModuleWebDrivers, isUninstall);
            Task[] lastSend = LastSends.GetValue(client, c => new Task[] { Task.FromResult(0) });
            lock (lastSend)
            {
                lastSend[0] = lastSend[0].ContinueWith(previous => client.SendDataAsync(item)).Unwrap().ContinueWith(sent =>
                {
                    if (sent.IsFaulted)
                    {
                        logger?.Warn("Analytics event " + stage + " not sent: " + sent.Exception.GetBaseException().Message);
                    }
                });
            }
        }
    }
}
