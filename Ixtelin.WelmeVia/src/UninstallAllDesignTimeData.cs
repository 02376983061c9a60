/*
 * Supplies fixed sample data that implements IUninstallAllViewModel so an uninstall-all page can
 * be populated at design time. The constructor fills InstalledModulesList with four sample web
 * modules, assigns commands that do nothing, and sets the state flags so that the uninstall is
 * both in progress and finished at once. The two StackPanel properties derive from
 * IsFinishedUninstalling and a private flag that is fixed at construction. The navigation members
 * accept every request and ignore navigation events.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;

namespace Ixtelin.WelmeVia
{
    public class UninstallAllDesignTimeData : IUninstallAllViewModel
    {
        public ICommand CommandCancelUninstallation { get; private set; }
        public ICommand CommandExit { get; private set; }
        public DelegateCommand<string> CommandLaunchUrl { get; private set; }
        public ICommand CommandStartProcessAgain { get; }
        public ICommand CommandUninstallAll { get; private set; }
        public string DownloadLinkText { get; set; }
        public Uri DownloadLinkTextUri => new Uri(DownloadLinkUrl);
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public string DownloadLinkUrl => $"http://{DownloadLinkText}";

        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }
        public SoftwareModulesList InstalledModulesList { get; private set; }
        public bool IsAwaitingDecision { get; set; }
        public bool IsFinishedUninstalling { get; set; }
        public bool IsUninstalling { get; set; }
        /// <summary>
        /// When finishing, exactly one of these two is true, chosen by isAllUninstalled; with the
        /// sample values (finished true, all uninstalled false) only
        /// StackPanelFinishingUninstalling2 is true.
        /// </summary>
        public bool StackPanelFinishingUninstalling => IsFinishedUninstalling && isAllUninstalled;
        public bool StackPanelFinishingUninstalling2 => IsFinishedUninstalling && !isAllUninstalled;
        // ReSharper restore UnusedAutoPropertyAccessor.Global
        public double UninstallProgress { get; set; }
        /// <summary>
        /// Readonly and set only in the constructor, so which finishing panel is active cannot
        /// change afterwards.
        /// </summary>
        private readonly bool isAllUninstalled;

        public UninstallAllDesignTimeData()
        {
            ISoftwareModule commsModule = new SoftwareModuleWeb
            {
                DisplayName = "IXTELIN COMMS",
                IconUrl = "IconComms",
                MarketingUrl = "http://www.vendor.example/comms"
            };
            ISoftwareModule cortexModule = new SoftwareModuleWeb
            {
                DisplayName = "IXTELIN CORTEX",
                IconUrl = "IconCortex",
                MarketingUrl = "http://www.vendor.example/cortex"
            };
            ISoftwareModule synapseModule = new SoftwareModuleWeb
            {
                DisplayName = "IXTELIN SYNAPSE",
                IconUrl = "IconSynapse",
                MarketingUrl = "http://www.vendor.example/synapse"
            };
            ISoftwareModule surroundModule = new SoftwareModuleWeb
            {
                DisplayName = "IXTELIN SURROUND",
                IconUrl = "IconSurround",
                MarketingUrl = "http://www.vendor.example/surround"
            };

            InstalledModulesList = new SoftwareModulesList
                               {commsModule, cortexModule, synapseModule, surroundModule};

            CommandUninstallAll = new DelegateCommand(() => { });
            CommandCancelUninstallation = new DelegateCommand(() => { });
            CommandExit = new DelegateCommand(() => { });
            CommandLaunchUrl = new DelegateCommand<string>(s => { });
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            IsAwaitingDecision = false;
            // Both flags are true together, so content bound to either state is visible at the
            // same time.
            IsFinishedUninstalling = true;
            IsUninstalling = true;
            UninstallProgress = 50;
            DownloadLinkText = "vendor.example/software";
            isAllUninstalled = false;
        }

        /// <summary>
        /// Returning true tells Prism's region navigation to reuse this instance for any navigation
        /// request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
