using System;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The analytics events of the installer's runs, in the stage form KinesisDataItem reads from a
    /// CrossPromData ("DownloadStart", "InstallDone", "UninstallDone"...): the installer was started
    /// directly, for the module's product.
    /// </summary>
    internal static class InstallerEvents
    {
        public static void Send(KinesisBigDataClient client, ILog logger, string stage, ISoftwareModule module, bool isUninstall = false)
        {
            try
            {
                var data = new CrossPromData { CurProductName = module.Product, PromType = PromType.Direct.ToString(), PromVStage = stage };
                client.SendDataAsync(KinesisDataItem.ToKinesisDataItem(data, module is SoftwareModuleWebDrivers, isUninstall));
            }
            catch (Exception ex)
            {
                logger?.Warn("Analytics event " + stage + " not sent: " + ex.Message, ex);
            }
        }
    }
}
