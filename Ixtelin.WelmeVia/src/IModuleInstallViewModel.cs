/*
 * Per-module view model on the installation page. It pairs a download item, an install item and a
 * software module, exposes one visibility flag for each status state the view can show, and has
 * three methods that switch it into the cancelled, uninstalling or waiting state.
 */
namespace Ixtelin.WelmeVia
{
    public interface IModuleInstallViewModel : IViewModel
    {
        IDownloadItem DownloadItem { get; set; }
        IInstallItem InstallItem { get; set; }
        bool IsDownloadStatusVisible { get; }
        bool IsErrorVisible { get; }
        bool IsHidden { get; }
        bool IsInstallationStatusVisible { get; }
        bool IsSuccessfulVisible { get; }
        bool IsUninstallationStatusVisible { get; }
        bool IsWaitingVisible { get; }
        bool IsWarningVisible { get; }
        ISoftwareModule SoftwareModule { get; set; }
        string StatusMessage { get; set; }

        void InstallationCanceled();
        void Uninstallation();
        void WaitForNextStep();
    }
}
