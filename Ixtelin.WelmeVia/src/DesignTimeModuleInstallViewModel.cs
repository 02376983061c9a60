/*
 * Supplies a design-time row view model for a software module's install status. The constructor
 * takes the download item, install item and module the row shows, and every other member is a
 * plain settable property, so callers set the visibility flags and status message directly. The
 * three step methods have empty bodies.
 */
namespace Ixtelin.WelmeVia
{
    public class DesignTimeModuleInstallViewModel : IModuleInstallViewModel, IViewModel
    {
        /// <summary>
        /// Stores the three arguments as given, with no null checks, so a row may be built around
        /// missing items.
        /// </summary>
        public DesignTimeModuleInstallViewModel(IDownloadItem downloadItem, IInstallItem installItem, ISoftwareModule softwareModule)
        {
            this.DownloadItem = downloadItem;
            this.InstallItem = installItem;
            this.SoftwareModule = softwareModule;
        }

        public IDownloadItem DownloadItem { get; set; }

        public IInstallItem InstallItem { get; set; }

        public bool IsDownloadStatusVisible { get; set; }

        public bool IsErrorVisible { get; set; }

        public bool IsHidden { get; set; }

        public bool IsInstallationStatusVisible { get; set; }

        public bool IsSuccessfulVisible { get; set; }

        public bool IsUninstallationStatusVisible { get; set; }

        public bool IsWaitingVisible { get; set; }

        public bool IsWarningVisible { get; set; }

        public ISoftwareModule SoftwareModule { get; set; }

        public string StatusMessage { get; set; }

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
