/*
 * Supplies a single design-time module row with every status element switched on at once, so the
 * row template's download, installation, uninstallation, success, waiting, warning and error parts
 * can all be previewed together. The constructor fills the module, download item, install item,
 * message and flags with fixed values. The step methods have empty bodies.
 */
namespace Ixtelin.WelmeVia
{
    public class ModuleInstallDesignTimeData : IModuleInstallViewModel, IViewModel
    {
        public IDownloadItem DownloadItem { get; set; }

        public IInstallItem InstallItem { get; set; }

        /// <summary>
        /// The status flags are get-only, so the constructor is the only place that sets them.
        /// </summary>
        public bool IsDownloadStatusVisible { get; }

        public bool IsErrorVisible { get; }

        public bool IsHidden { get; set; }

        public bool IsInstallationStatusVisible { get; }

        public bool IsSuccessfulVisible { get; }

        public bool IsUninstallationStatusVisible { get; }

        public bool IsWaitingVisible { get; }

        public bool IsWarningVisible { get; }

        public ISoftwareModule SoftwareModule { get; set; }

        public string StatusMessage { get; set; }

        public ModuleInstallDesignTimeData()
        {
            this.SoftwareModule = new SoftwareModuleWeb()
            {
                DisplayName = "IXTELIN COMMS WITH A REALLY LONG NAME",
                IconUrl = "IconComms",
                MarketingUrl = "http://www.softwarehub.example/comms",
                Version = "1.2.3.4"
            };
            // DownloadProgress is set directly rather than derived from the byte counts. The byte
            // counts themselves give 5234560 of 11223344 bytes, about 46.6%, near the explicit
            // 50.123.
            this.DownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 1234.56,
                FileSizeBytes = 11223344,
                TotalBytesDownloaded = 5234560,
                DownloadProgress = 50.123
            };
            // Installation and uninstallation progress get different values, so the two bars can
            // be told apart when both are visible.
            this.InstallItem = new DesignTimeInstallItem()
            {
                InstallProgress = 50.123,
                UninstallProgress = 30.123
            };
            this.StatusMessage = "Status";
            this.IsErrorVisible = true;
            this.IsDownloadStatusVisible = true;
            this.IsInstallationStatusVisible = true;
            this.IsSuccessfulVisible = true;
            this.IsUninstallationStatusVisible = true;
            this.IsWaitingVisible = true;
            this.IsWarningVisible = true;
        }

        public void InstallationCanceled()
        {
        }

        public void Uninstallation()
        {
        }

        public void WaitForNextStep()
        {
        }
    }
}
