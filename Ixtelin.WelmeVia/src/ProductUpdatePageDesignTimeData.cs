/*
 * Supplies fixed sample values for the update and uninstall page and its cancel prompt, so the
 * designer can draw the module list, selection, size figures and a blocked install state without
 * live data. The constructor builds two module descriptions and wraps each in a
 * SoftwareModuleViewModel that receives the page's own SoftwareModules collection. It then fills
 * that collection and takes a flattened copy of it. The other properties are set once, most of
 * them get-only, and every command and method body here does nothing.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.ObjectModel;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Designer data for the update and uninstall page. It shows the module list, size figures and
    /// a blocked install state.
    /// </summary>
    public class ProductUpdatePageDesignTimeData : IProductUpdatePageViewModel, IViewModel, ICancellationPromptViewModel
    {
        public bool AllowInstallation { get; }

        /// <summary>
        /// AvailableSpace and RequiredSpace are long, so byte counts above int.MaxValue
        /// (2147483647) fit, unlike TotalDownloadSize, which is int.
        /// </summary>
        public long AvailableSpace { get; }

        public DelegateCommand CommandCancel { get; set; }

        public System.Windows.Input.ICommand CommandGoBack { get; }

        public DelegateCommand CommandHideCancelPrompt { get; }

        public DelegateCommand<string> CommandLaunchUrl { get; }

        public DelegateCommand CommandSelectAll { get; }

        public DelegateCommand CommandShowCancelPrompt { get; }

        public DelegateCommand CommandUninstall { get; }

        public DelegateCommand CommandUpdate { get; }

        public string DownloadLinkText { get; set; }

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

        /// <summary>
        /// Created but never raised in this class, so no error dialog opens in the designer.
        /// </summary>
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }

        public bool HasProduct
        {
            get;
        }

        public bool IsAllSelected { get; }

        public bool IsCancellationPromptVisible { get; }

        public string ProductMessage { get; }

        public long RequiredSpace { get; }

        public string SelectAllMessage { get; set; }

        public ISoftwareModuleViewModel SelectedSoftwareModule { get; set; }

        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModules
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the same entries as SoftwareModules at the moment of the copy, duplicates
        /// included: eight entries that point to two objects.
        /// </summary>
        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }

        public int TotalDownloadSize
        {
            get;
            set;
        }

        public ProductUpdatePageDesignTimeData()
        {
            // Created before the view models because each of them takes this collection in its
            // constructor; assigning it later would hand them null.
            this.SoftwareModules = new ObservableCollection<ISoftwareModuleViewModel>();
            ISoftwareModule commsModule = new SoftwareModuleWeb()
            {
                AdditionalDescription = "* Currently only supported on the Ixtelin Lancehead and Ixtelin Lancehead Tournament Edition Gaming Mice.",
                Description = "Ixtelin Comms is a free all-in-one communications solution for gamers, offering crystal clear VoIP and versatile instant messaging with group chat capabilities. ",
                DisplayName = "IXTELIN COMMS",
                IconUrl = "IconComms",
                MarketingImage = "http://assets.softwarehub.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-comms-usp.png",
                MarketingUrl = "http://www.softwarehub.example/comms",
                SizeBytes = 12345677,
                Version = "1.2.3.4"
            };
            ISoftwareModule cortexModule = new SoftwareModuleWeb()
            {
                AdditionalDescription = "* Currently only supported on the Ixtelin Lancehead and Ixtelin Lancehead Tournament Edition Gaming Mice.",
                Description = "Ixtelin Cortex finds you the best game deals, improves your PC performance, records your best in-game moments, and even backs up your save games in the cloud. ",
                DisplayName = "IXTELIN CORTEX",
                IconUrl = "IconCortex",
                MarketingImage = "http://assets.softwarehub.example/eeimages/categories/14594/ixtelin-gaming-softwares-category-gamebooster-usp.png",
                MarketingUrl = "http://www.softwarehub.example/cortex",
                SizeBytes = 254353644,
                Version = "2.3.4.5"
            };
            // Each view model receives the shared SoftwareModules collection, which is still empty
            // at this point and is filled below.
            SoftwareModuleViewModel commsViewModel = new SoftwareModuleViewModel(commsModule, this.SoftwareModules)
            {
                IsSelected = true
            };
            // Created without setting IsSelected, so it keeps whatever default the view model
            // class gives it.
            SoftwareModuleViewModel cortexViewModel = new SoftwareModuleViewModel(cortexModule, this.SoftwareModules);
            // The selected item is the comms view model, which is also the first entry added
            // below.
            this.SelectedSoftwareModule = commsViewModel;
            // Entry 0 is comms and entries 1 to 7 are the same cortex object, eight entries in
            // all.
            this.SoftwareModules.Add(commsViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            // The second view model is added seven times, which gives a long list to check
            // scrolling; all seven entries are one object.
            this.SoftwareModules.Add(cortexViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            this.SoftwareModules.Add(cortexViewModel);
            // A copy taken now, so later changes to SoftwareModules do not show up in it.
            this.SoftwareModulesFlattened = new ObservableCollection<ISoftwareModuleViewModel>(this.SoftwareModules);
            // Update is disabled, which matches AllowInstallation being false and RequiredSpace
            // exceeding AvailableSpace.
            this.CommandUpdate = new DelegateCommand(() => { }, () => false);
            // None of these commands has a predicate, so each reports CanExecute as true, unlike
            // CommandUpdate.
            this.CommandGoBack = new DelegateCommand(() => { });
            // Set directly: 12345678 is one byte more than the comms SizeBytes of 12345677 and is
            // not summed from the modules' sizes.
            this.TotalDownloadSize = 12345678;
            this.CommandSelectAll = new DelegateCommand(() => { });
            this.CommandCancel = new DelegateCommand(() => { });
            this.CommandHideCancelPrompt = new DelegateCommand(() => { });
            this.CommandShowCancelPrompt = new DelegateCommand(() => { });
            this.CommandLaunchUrl = new DelegateCommand<string>((string s) => { });
            this.CommandUninstall = new DelegateCommand(() => { });
            this.ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            this.IsCancellationPromptVisible = false;
            this.HasProduct = true;
            this.ProductMessage = string.Format(Resources.Strings.CancelPromptProductMessageFormat, "Death Adder");
            // Fixed to true and get-only, so it is not recomputed from the view models' IsSelected
            // flags, of which only comms is set.
            this.IsAllSelected = true;
            this.SelectAllMessage = "Select All";
            // AllowInstallation is get-only, so this false holds for the life of the instance.
            this.AllowInstallation = false;
            // 500000000 bytes required against 400000000 available, a 100000000-byte shortfall,
            // which drives the not-enough-space display.
            this.RequiredSpace = 500000000;
            this.AvailableSpace = 400000000;
            this.DownloadLinkText = Resources.Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
        }

        /// <summary>
        /// Accepts a delay but does nothing, so no timed move to the next module happens in the
        /// designer.
        /// </summary>
        public void DelayNextSoftwareModule(int delayMilliSec)
        {
        }

        /// <summary>
        /// Declared for the interface and never raised here.
        /// </summary>
        public event EventHandler SoftwareModulesChanged;

        /// <summary>
        /// Empty, so SelectedSoftwareModule does not change when the view asks for the next module.
        /// </summary>
        public void ViewNextSoftwareModule()
        {
        }

        /// <summary>
        /// Empty as well, so stepping back leaves the selection on the comms view model.
        /// </summary>
        public void ViewPreviousSoftwareModule()
        {
        }
    }
}
