using System.Linq;
using Ixtelin.WelmeVia;
using Unity;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// The installer's pages, in the order of the flows that PageFlow walks.
    /// </summary>
    public enum InstallerPage
    {
        Initialization,
        NetworkError,
        ProductInfo,
        ProductPage,
        ProductUpdatePage,
        Installation,
        FinishedInstallation,
        FailedInstallation,
        UninstallSelection,
        ProductUninstallPage,
        UninstallAll,
    }

    /// <summary>
    /// What the shell knows when a page asks to go forward.
    /// </summary>
    public class FlowState
    {
        /// <summary>
        /// The server's manifest was had; without it only the network error page can follow the splash.
        /// </summary>
        public bool ManifestLoaded { get; set; }
        public bool AnyModuleInstalled { get; set; }
        /// <summary>
        /// An installed module has a newer version on the server.
        /// </summary>
        public bool AnyUpdateAvailable { get; set; }
        /// <summary>
        /// A module of the installation page ended with an error.
        /// </summary>
        public bool InstallationFailed { get; set; }
        /// <summary>
        /// What the uninstall selection page chose.
        /// </summary>
        public MaintenanceChoice Choice { get; set; }
    }

    /// <summary>
    /// Which page follows which. Going back is the shell's history, so only Forward is decided here:
    /// new install: initialization, product info, product page, installation, finished or failed;
    /// installed product: initialization, uninstall selection, then the update page when the server
    /// offers newer versions, else the removal list and uninstall-all; network error when the manifest
    /// can't be had (its retry goes back to the splash).
    /// </summary>
    public static class PageFlow
    {
        public const InstallerPage FirstPage = InstallerPage.Initialization;

        /// <summary>
        /// The facts come from the modules list that the splash page fills from the server's manifest,
        /// and from the rows of the installation page when it is the page shown.
        /// </summary>
        public static FlowState GetState(IUnityContainer container, object shownViewModel)
        {
            var modules = container.Resolve<SoftwareModulesList>();
            var installation = shownViewModel as IInstallationPageViewModel;
            return new FlowState
            {
                ManifestLoaded = modules.Count > 0,
                AnyModuleInstalled = modules.Any(m => m.IsModuleInstalled()),
                AnyUpdateAvailable = modules.Any(m => m.IsModuleInstalled() && m.IsServerVersionNewer()),
                InstallationFailed = installation?.Modules != null && installation.Modules.Any(m => m.IsErrorVisible),
                Choice = container.Resolve<InstallerSession>().Choice,
            };
        }

        /// <summary>
        /// The page after current; current itself where the flow ends (its page exits the program).
        /// </summary>
        public static InstallerPage Forward(InstallerPage current, FlowState state)
        {
            switch (current)
            {
                case InstallerPage.Initialization:
                    if (!state.ManifestLoaded)
                    {
                        return InstallerPage.NetworkError;
                    }

                    return state.AnyModuleInstalled ? InstallerPage.UninstallSelection : InstallerPage.ProductInfo;
                case InstallerPage.NetworkError:
                    return InstallerPage.Initialization;
                case InstallerPage.ProductInfo:
                    return InstallerPage.ProductPage;
                case InstallerPage.ProductPage:
                case InstallerPage.ProductUpdatePage:
                case InstallerPage.FailedInstallation:
                    return InstallerPage.Installation;
                case InstallerPage.Installation:
                    return state.InstallationFailed ? InstallerPage.FailedInstallation : InstallerPage.FinishedInstallation;
                case InstallerPage.UninstallSelection:
                    if (state.Choice == MaintenanceChoice.Repair || state.Choice == MaintenanceChoice.UninstallAll)
                    {
                        return state.Choice == MaintenanceChoice.Repair ? InstallerPage.Installation : InstallerPage.UninstallAll;
                    }

                    return state.AnyUpdateAvailable ? InstallerPage.ProductUpdatePage : InstallerPage.ProductUninstallPage;
                case InstallerPage.ProductUninstallPage:
                    return InstallerPage.UninstallAll;
                default:
                    return current;
            }
        }
    }
}
