/*
 * Supplies fixed sample data that implements IProductPageViewModel so a product page can be
 * populated at design time. The constructor builds two sample web modules, wraps them in view
 * models sharing the SoftwareModules collection, marks the first as selected with the second as
 * its optional child, and fills a flattened copy. Commands are no-ops and the navigation methods
 * do nothing, so nothing here changes state after construction. The space and selection values are
 * picked so that installation comes out disallowed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    public class ProductPageDesignTimeData : IProductPageViewModel
    {
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        public string DownloadLinkText { get; set; }
        public Uri DownloadLinkTextUri => new Uri(DownloadLinkUrl);
        public string DownloadLinkUrl => $"http://www.{DownloadLinkText}";
        /// <summary>
        /// Get-only auto properties like this one can only be assigned in the constructor, so their
        /// sample values stay fixed for the object's lifetime.
        /// </summary>
        public bool AllowInstallation { get; }
        public long AvailableSpace { get; }
        public bool CanSetInstallLocation { get; }
        public DelegateCommand CommandCancel { get; set; }
        public DelegateCommand CommandHideCancelPrompt { get; }
        public DelegateCommand CommandInstall { get; }
        public DelegateCommand<string> CommandLaunchUrl { get; }
        public ICommand CommandResetInstallFolder { get; }
        public DelegateCommand CommandSelectAll { get; }
        public DelegateCommand CommandShowCancelPrompt { get; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        public bool HasProduct { get; }
        public string InstallLocation { get; set; }
        public bool IsAllSelected { get; }
        public bool IsCancellationPromptVisible { get; }
        public bool IsResetInstallFolderVisible { get; }
        public string ProductMessage { get; }
        public long RequiredSpace { get; }
        public ISoftwareModuleViewModel SelectedSoftwareModule { get; set; }
        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModules { get; set; }

        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }

        public int TotalDownloadSize { get; set; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global

        public event EventHandler CustomizeLocationShouldInvisible;
        public event EventHandler SoftwareModulesChanged;

        /// <summary>
        /// The three navigation methods are empty bodies that only satisfy the interface.
        /// </summary>
        public void DelayNextSoftwareModule(int delayMilliSec)
        {
        }

        public void ViewNextSoftwareModule()
        {
        }

        public void ViewPreviousSoftwareModule()
        {
        }

        public ProductPageDesignTimeData()
        {
            // Must be created before the view models below, because each SoftwareModuleViewModel
            // is handed this collection in its constructor.
            SoftwareModules = new ObservableCollection<ISoftwareModuleViewModel>();

            ISoftwareModule moduleCore = new SoftwareModuleWeb
            {
                AdditionalDescription =
                    "* Currently only supported on the Ixtelin Lancehead and Ixtelin Lancehead Tournament Edition Gaming Mice.",
                Description =
                    "Ixtelin Comms is a free all-in-one communications solution for gamers, offering crystal clear VoIP and versatile instant messaging with group chat capabilities. ",
                DisplayName = "IXTELIN COMMS WITH A REALLY LONG NAME",
                IconUrl = "IconComms",
                MarketingImage =
                    "http://assets.vendor.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-comms-usp.png",
                MarketingUrl = "http://www.vendor.example/comms",
                SizeBytes = 12345677,
                Version = "1.2.3.4"
            };
            ISoftwareModule moduleOptional = new SoftwareModuleWeb
            {
                AdditionalDescription =
                    "* Currently only supported on the Ixtelin Lancehead and Ixtelin Lancehead Tournament Edition Gaming Mice.",
                Description =
                    "Ixtelin Cortex finds you the best game deals, improves your PC performance, records your best in-game moments, and even backs up your save games in the cloud. ",
                DisplayName = "IXTELIN CORTEX",
                IconUrl = "IconCortex",
                MarketingImage =
                    "http://assets.vendor.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-gamebooster-usp.png",
                MarketingUrl = "http://www.vendor.example/cortex",
                SizeBytes = 254353644,
                Version = "2.3.4.5"
            };
            // Only the core module starts selected; the optional one keeps its default selection
            // state.
            ISoftwareModuleViewModel moduleViewModelCore =
                new SoftwareModuleViewModel(moduleCore, SoftwareModules) {IsSelected = true};
            ISoftwareModuleViewModel moduleViewModelOptional =
                new SoftwareModuleViewModel(moduleOptional, SoftwareModules);
            // Attaches the optional module as a child of the core module, so it appears both there
            // and in the top-level list.
            moduleViewModelCore.OptionalSoftwareModules.Add(moduleViewModelOptional);
            SelectedSoftwareModule = moduleViewModelCore;
            SoftwareModules.Add(moduleViewModelCore);
            SoftwareModules.Add(moduleViewModelOptional);
            // The same optional instance is added six times to pad the list; all six rows share
            // one object, so a property change on one shows on all.
            SoftwareModules.Add(moduleViewModelOptional);
            SoftwareModules.Add(moduleViewModelOptional);
            SoftwareModules.Add(moduleViewModelOptional);
            SoftwareModules.Add(moduleViewModelOptional);
            SoftwareModules.Add(moduleViewModelOptional);

            // A one-time copy: modules added to SoftwareModules later do not appear in the
            // flattened collection.
            SoftwareModulesFlattened = new ObservableCollection<ISoftwareModuleViewModel>(SoftwareModules);

            // CanExecute always returns false, so anything bound to the install command stays
            // disabled.
            CommandInstall = new DelegateCommand(() => { }, () => false);
            CommandSelectAll = new DelegateCommand(() => { });
            // Set independently of the modules' SizeBytes, which sum to 12,345,677 + 254,353,644 =
            // 266,699,321, not this value.
            TotalDownloadSize = 12345678;
            CommandCancel = new DelegateCommand(() => { });
            CommandHideCancelPrompt = new DelegateCommand(() => { });
            CommandShowCancelPrompt = new DelegateCommand(() => { });
            CommandLaunchUrl = new DelegateCommand<string>(s => { });
            CommandResetInstallFolder = new DelegateCommand(() => { });
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            IsCancellationPromptVisible = false;
            CanSetInstallLocation = true;
            IsResetInstallFolderVisible = true;
            // Environment.SpecialFolder.ProgramFiles resolves to the 32-bit Program Files folder
            // when the process runs as 32-bit on a 64-bit system.
            InstallLocation = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ixtelin");
            HasProduct = true;
            ProductMessage = string.Format(Strings.CancelPromptProductMessageFormat, "Death Adder");

            IsAllSelected = true;
            AllowInstallation = false;
            // RequiredSpace exceeds AvailableSpace by 500,000,000 − 400,000,000 = 100,000,000
            // bytes, consistent with AllowInstallation being false.
            RequiredSpace = 500000000;
            AvailableSpace = 400000000;
            // ResourceManager.GetString returns null when the key is missing; the link properties
            // above then build their URL from an empty host part.
            DownloadLinkText = Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
        }
    }
}
