/*
 * Fills an installation page view model with fixed sample data so the page, its cancellation
 * prompt and its network error prompt can be previewed without running any download. The
 * constructor builds five modules and gives each its own download item and install item. It wraps
 * each trio in a row view model whose flags select one visual state, and it puts the rows into
 * Modules. It then assigns do-nothing commands, fixed visibility flags, three marketing entries
 * and resource-based prompt text. The only computed members are the two download-link getters,
 * which derive an address from DownloadLinkText each time they are read.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Implements the page, cancellation-prompt and network-error interfaces together, so one
    /// instance can back all three views.
    /// </summary>
    public class InstallationPageDesignTimeData : IInstallationPageViewModel, IViewModel, ICancellationPromptViewModel, INetworkErrorViewModel
    {
        public DelegateCommand CommandCancel { get; set; }

        public ICommand CommandCancelInstallation { get; }

        public string DownloadLinkText { get; set; }

        /// <summary>
        /// Builds a new Uri from DownloadLinkUrl on every read. The Uri constructor throws if the
        /// built text is not a valid absolute address.
        /// </summary>
        public Uri DownloadLinkTextUri
        {
            get
            {
                return new Uri(this.DownloadLinkUrl);
            }
        }

        public string DownloadLinkUrl
        {
            get
            {
                return string.Format("http://www." + this.DownloadLinkText);
            }
        }

        public DelegateCommand CommandExitApplication { get; set; }

        public DelegateCommand CommandGoBack { get; set; }

        public DelegateCommand CommandGoToNextMarketingMaterial { get; }

        public DelegateCommand CommandGoToPreviousMarketingMaterial { get; }

        public DelegateCommand CommandHideCancelPrompt { get; }

        public DelegateCommand<string> CommandLaunchUrl { get; }

        public ICommand CommandRetry { get; }

        public DelegateCommand CommandShowCancelPrompt { get; }

        public DelegateCommand CommandStartDownloads { get; set; }

        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }

        public string ErrorPromptHeader { get; }

        public string ErrorPromptMessage { get; }

        public bool HasProduct { get; }

        public TimeSpan InstallationTimeLeft { get; }

        public bool IsCancellationPromptVisible { get; }

        public bool IsCancelVisible { get; set; }

        public bool IsErrorVisible { get; set; }

        public bool IsExitVisible { get; set; }

        public bool IsGoBackVisible { get; set; }

        public bool IsLaunchAppVisible { get; set; }

        public bool IsStartDownloadsVisible { get; set; }

        public bool LaunchAppAfterExit { get; set; }

        public int MarketingMaterialItemNumber { get; }

        public ObservableCollection<MarketingMaterial> MarketingMaterials { get; set; }

        public ObservableCollection<IModuleInstallViewModel> Modules { get; set; }

        public string ProductMessage { get; }

        public string ProductName
        {
            get
            {
                return "Deathadder";
            }
        }

        public string ProgressButton { get; }

        public string ProgressHeader { get; }

        public string ProgressionButtonToolTip { get; }

        public MarketingMaterial SelectedMarketingMaterial { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Everything is built from literals and resource strings. Get-only properties such as
        /// HasProduct and the marketing commands can be set here because assignment in the
        /// constructor is allowed for them.
        /// </summary>
        public InstallationPageDesignTimeData()
        {
            // The dependency list names "hidden", the same string given as ModuleId to
            // hiddenModule below, so the comms module refers to the hidden module by id.
            ISoftwareModule commsModule = new SoftwareModuleWeb()
            {
                DisplayName = "IXTELIN COMMS WITH A REALLY LONG NAME",
                IconUrl = "IconComms",
                MarketingUrl = "http://www.softwarehub.example/comms",
                ModuleDependencies = new ModuleDependenciesList(new List<string>()
                {
                    "hidden"
                })
            };
            ISoftwareModule cortexModule = new SoftwareModuleWeb()
            {
                DisplayName = "IXTELIN CORTEX",
                IconUrl = "IconCortex",
                MarketingUrl = "http://www.softwarehub.example/cortex"
            };
            ISoftwareModule synapseModule = new SoftwareModuleWeb()
            {
                DisplayName = "IXTELIN SYNAPSE",
                IconUrl = "IconSynapse",
                MarketingUrl = "http://www.softwarehub.example/synapse"
            };
            ISoftwareModule surroundModule = new SoftwareModuleWeb()
            {
                DisplayName = "IXTELIN SURROUND",
                IconUrl = "IconSurround",
                MarketingUrl = "http://www.softwarehub.example/surround"
            };
            // Marked hidden twice: on the module (IsHiddenModule) and again on its row (IsHidden)
            // below. It reuses the surround icon and link.
            ISoftwareModule hiddenModule = new SoftwareModuleWeb()
            {
                DisplayName = "HIDDEN",
                IconUrl = "IconSurround",
                MarketingUrl = "http://www.softwarehub.example/surround",
                IsHiddenModule = true,
                ModuleId = "hidden"
            };
            // Download items differ mainly in how many bytes count as downloaded. For example,
            // comms has 123456 of 11223344 bytes (about 1.1%), synapse has 12342256 of 122334224
            // (about 10.1%), and surround has 6123456 of 11223344 (about 54.6%).
            DesignTimeDownloadItem commsDownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 1234.56,
                FileSizeBytes = 11223344,
                TotalBytesDownloaded = 123456
            };
            DesignTimeDownloadItem cortexDownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 6456463.56,
                FileSizeBytes = 122334224,
                TotalBytesDownloaded = 612342256
            };
            DesignTimeDownloadItem synapseDownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 6456463.56,
                FileSizeBytes = 122334224,
                TotalBytesDownloaded = 12342256
            };
            DesignTimeDownloadItem surroundDownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 1234.56,
                FileSizeBytes = 11223344,
                TotalBytesDownloaded = 6123456
            };
            DesignTimeDownloadItem hiddenDownloadItem = new DesignTimeDownloadItem()
            {
                DownloadBytesPerSecond = 1234.56,
                FileSizeBytes = 11223344,
                TotalBytesDownloaded = 6123456
            };
            // Install items are created with no initializer, so only the download side carries
            // sample numbers.
            IInstallItem commsInstallItem = new DesignTimeInstallItem();
            IInstallItem cortexInstallItem = new DesignTimeInstallItem();
            IInstallItem synapseInstallItem = new DesignTimeInstallItem();
            IInstallItem surroundInstallItem = new DesignTimeInstallItem();
            IInstallItem hiddenInstallItem = new DesignTimeInstallItem();
            // Each row turns on a different mix of flags, giving one state per row: success with
            // uninstallation status, error with installation status, warning with download status,
            // waiting, and hidden.
            DesignTimeModuleInstallViewModel commsRow = new DesignTimeModuleInstallViewModel(commsDownloadItem, commsInstallItem, commsModule)
            {
                IsSuccessfulVisible = true,
                IsUninstallationStatusVisible = true,
                StatusMessage = "Download Process Complete"
            };
            DesignTimeModuleInstallViewModel cortexRow = new DesignTimeModuleInstallViewModel(cortexDownloadItem, cortexInstallItem, cortexModule)
            {
                IsErrorVisible = true,
                IsInstallationStatusVisible = true,
                StatusMessage = "Some message"
            };
            DesignTimeModuleInstallViewModel synapseRow = new DesignTimeModuleInstallViewModel(synapseDownloadItem, synapseInstallItem, synapseModule)
            {
                IsWarningVisible = true,
                IsDownloadStatusVisible = true,
                StatusMessage = "Some message"
            };
            DesignTimeModuleInstallViewModel surroundRow = new DesignTimeModuleInstallViewModel(surroundDownloadItem, surroundInstallItem, surroundModule)
            {
                IsWaitingVisible = true,
                StatusMessage = "Some message"
            };
            DesignTimeModuleInstallViewModel hiddenRow = new DesignTimeModuleInstallViewModel(hiddenDownloadItem, hiddenInstallItem, hiddenModule)
            {
                IsHidden = true,
                StatusMessage = "Some message"
            };
            // The surround row is added twice, so the list holds six entries backed by five view
            // models, and the two copies share one object.
            this.Modules = new ObservableCollection<IModuleInstallViewModel>()
            {
                commsRow,
                cortexRow,
                synapseRow,
                surroundRow,
                surroundRow,
                hiddenRow
            };
            // Every command has an empty body, so bound controls respond but change nothing. A
            // Prism DelegateCommand built without a can-execute delegate reports itself as
            // executable.
            this.CommandStartDownloads = new DelegateCommand(() => { });
            this.CommandGoBack = new DelegateCommand(() => { });
            this.CommandCancel = new DelegateCommand(() => { });
            this.CommandExitApplication = new DelegateCommand(() => { });
            this.CommandHideCancelPrompt = new DelegateCommand(() => { });
            this.CommandShowCancelPrompt = new DelegateCommand(() => { });
            this.CommandLaunchUrl = new DelegateCommand<string>((string s) => { });
            // Previous is disabled and next is enabled, which fits the first marketing entry being
            // selected below.
            this.CommandGoToPreviousMarketingMaterial = new DelegateCommand(() => { }, () => false);
            this.CommandGoToNextMarketingMaterial = new DelegateCommand(() => { }, () => true);
            // Replaces the command assigned to this property a few lines earlier. The replacement
            // also states explicitly that it can always execute.
            this.CommandShowCancelPrompt = new DelegateCommand(() => { }, () => true);
            this.CommandCancelInstallation = new DelegateCommand(() => { });
            this.CommandRetry = new DelegateCommand(() => { });
            // Shows the start-downloads, cancel, go-back and launch-app controls and hides exit.
            // The cancellation prompt and the error view start closed.
            this.IsStartDownloadsVisible = true;
            this.IsCancelVisible = true;
            this.IsGoBackVisible = true;
            this.IsExitVisible = false;
            this.IsLaunchAppVisible = true;
            this.LaunchAppAfterExit = true;
            this.IsCancellationPromptVisible = false;
            this.IsErrorVisible = false;
            this.InstallationTimeLeft = TimeSpan.FromMinutes(1);
            this.Status = "Sample status message...";
            // Three entries with identical text and image link give the marketing pager something
            // to step through.
            ObservableCollection<MarketingMaterial> marketingMaterials = new ObservableCollection<MarketingMaterial>()
            {
                new MarketingMaterial()
                {
                    Description = "Description",
                    Header = "Header",
                    Image = "http://assets.softwarehub.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-gamebooster-usp.png"
                },
                new MarketingMaterial()
                {
                    Description = "Description",
                    Header = "Header",
                    Image = "http://assets.softwarehub.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-gamebooster-usp.png"
                },
                new MarketingMaterial()
                {
                    Description = "Description",
                    Header = "Header",
                    Image = "http://assets.softwarehub.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-gamebooster-usp.png"
                }
            };
            this.MarketingMaterials = marketingMaterials;
            // Selects the first entry by reference. MarketingMaterialItemNumber is set on its own
            // and is not derived from this selection.
            this.SelectedMarketingMaterial = marketingMaterials[0];
            this.MarketingMaterialItemNumber = 2;
            this.HasProduct = true;
            // Inserts a fixed product name into the cancellation prompt's resource format string.
            // ProductName keeps its own constant, separate from this text.
            this.ProductMessage = string.Format(Resources.Strings.CancelPromptProductMessageFormat, "Death Adder");
            // A new interaction request with no handler attached is enough for the error prompt
            // binding to resolve.
            this.ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            this.ErrorPromptHeader = Resources.Strings.NetworkErrorHeaderMessage;
            this.ErrorPromptMessage = Resources.Strings.NetworkErrorMessage;
            // Looks up the link text by resource key. ResourceManager.GetString returns null for
            // an unknown key, and DownloadLinkUrl would then produce only its prefix.
            this.DownloadLinkText = Resources.Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
        }
    }
}
