/*
 * Code-behind for a product install page where the user picks software modules from a list and
 * chooses an install folder. The constructor subscribes to the view model's events and to the
 * list's container generator. Once the page is loaded, it reads the preselected module ids,
 * decides which list item containers are shown, and sets the text, enabled and expanded state of
 * the show-all toggle. Visibility is set on the generated ListBoxItem containers, so it is
 * reapplied each time the generator changes status and each time the view model reports a
 * selection change while the toggle is collapsed. A slide-in panel groups the selectable primary
 * modules by selection and fixed-location flag before the user picks a folder.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Ixtelin.WelmeVia.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;

namespace Ixtelin.WelmeVia
{
    public partial class ProductPageView : IxtelinWindowControlBase, IProductPageView
    {
        /// <summary>
        /// Built once in the constructor and reused for every folder click; its start directories
        /// may be filled in later by InstallationFolderOnClick.
        /// </summary>
        private CommonOpenFileDialog folderBrowserDialog;
        /// <summary>
        /// Reused each time the custom location panel opens; From is reset on each opening to the
        /// dialog's current rendered height.
        /// </summary>
        private DoubleAnimation slideAnimation = new DoubleAnimation();
        /// <summary>
        /// Set only through the ViewModel setter, which stores null when the value does not
        /// implement IProductPageViewModel.
        /// </summary>
        private IProductPageViewModel viewModel;


        /// <summary>
        /// Last showAll value passed to SetPriorityAppsVisibility, so that a generator status
        /// change reapplies the same mode to newly generated containers.
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// vm must not be null, because its InstallLocation and events are read at once; if
        /// InstallLocation is empty, the first folder click looks for an existing directory
        /// instead.
        /// </summary>
        public ProductPageView(IProductPageViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            ViewModel = vm;

            folderBrowserDialog = new CommonOpenFileDialog
            {
                InitialDirectory = vm.InstallLocation,
                DefaultDirectory = vm.InstallLocation,

                Title = Strings.ChooseAFolderMessage,
                IsFolderPicker = true,
                AddToMostRecentlyUsedList = false,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                ShowPlacesList = true
            };

            vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
            Loaded += ProductPageView_Loaded;
            vm.CustomizeLocationShouldInvisible += Vm_CustomizeLocationShouldInvisible;
            vm.SoftwareModulesChanged += Vm_SoftwareModulesChanged;
            // The containers whose Visibility this view sets exist only after the generator
            // creates them, so each status change triggers another visibility pass.
            ListBoxModules.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            ListBoxModules.ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
        }

        private void ItemContainerGenerator_ItemsChanged(object sender,
            System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            SetPriorityAppsVisibility(isExpanded);
        }

        private void Vm_SoftwareModulesChanged(object sender, EventArgs e)
        {
        }

        private void Vm_CustomizeLocationShouldInvisible(object sender, EventArgs e)
        {
            ShowCustomLocation(false);
        }

        /// <summary>
        /// Order matters: PreselectModules must be read before InitItemVisibilities, which consults
        /// it through SetPriorityAppsVisibility, and SetShowAllStatus then reads the collapsed
        /// state that pass produced. Both casts throw if the view model is not the concrete
        /// ProductPageViewModel.
        /// </summary>
        private void ProductPageView_Loaded(object sender, RoutedEventArgs e)
        {
            PreselectModules = ((ProductPageViewModel) ViewModel).PreselectModules;
            InitItemVisibilities();
            SetShowAllStatus();
            ShowCustomLocation(false);
            ((ProductPageViewModel) ViewModel).SelectionChanged += ProductPageView_SelectionChanged;
        }

        public IViewModel ViewModel
        {
            get { return viewModel; }
            // The as-cast means any IViewModel that is not an IProductPageViewModel leaves the
            // field null.
            private set { viewModel = value as IProductPageViewModel; }
        }

        /// <summary>
        /// Flips selection only when the item holds a module view model whose AllowSelect is true;
        /// other content is ignored.
        /// </summary>
        public void OnSoftwareModuleMouseDown(ListBoxItem item)
        {
            ISoftwareModuleViewModel svm = item.Content as ISoftwareModuleViewModel;
            if (svm != null && svm.AllowSelect)
            {
                svm.IsSelected = !svm.IsSelected;
            }
        }

        /// <summary>
        /// Content that is not a module view model sets the view model's current module to null.
        /// </summary>
        public void OnSoftwareModuleMouseEnter(ListBoxItem item)
        {
            ISoftwareModuleViewModel svm = item.Content as ISoftwareModuleViewModel;
            viewModel.SelectedSoftwareModule = svm;
        }

        /// <summary>
        /// The box is queued on the application dispatcher and owned by the main window. The
        /// callback starts asynchronously through BeginInvoke only after the user closes the box,
        /// since MessageBox.Show blocks until then.
        /// </summary>
        private void ErrorMessagePromptRequestOnRaised(object sender,
            Microsoft.Practices.Prism.Interactivity.InteractionRequest.InteractionRequestedEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow,
                    args.Context.Content.ToString(),
                    args.Context.Title,
                    System.Windows.MessageBoxButton.OK);
                args.Callback.BeginInvoke(null, null);
            }));
        }

        private void CustomizeInstallationFolderOnClick(object sender, RoutedEventArgs e)
        {
            ShowCustomLocation(true);
        }

        private void InstallationFolderOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only start directories that are still empty get filled. The walk climbs to the
                // nearest existing ancestor: for a location of A\B\C where only A exists, it tries
                // A\B and then stops at A. If no ancestor exists, the path ends up null or empty.
                if (string.IsNullOrEmpty(folderBrowserDialog.InitialDirectory) ||
                    string.IsNullOrEmpty(folderBrowserDialog.DefaultDirectory))
                {
                    var path = viewModel.InstallLocation;
                    while (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                        path = Path.GetDirectoryName(path);

                    if (string.IsNullOrEmpty(folderBrowserDialog.InitialDirectory))
                    {
                        folderBrowserDialog.InitialDirectory = path;
                    }

                    if (string.IsNullOrEmpty(folderBrowserDialog.DefaultDirectory))
                    {
                        folderBrowserDialog.DefaultDirectory = path;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Only an OK result changes InstallLocation; because IsFolderPicker is set, FileName
            // holds the chosen folder.
            if (folderBrowserDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                viewModel.InstallLocation = folderBrowserDialog.FileName;
            }
        }

        /// <summary>
        /// Closing the popup before setting it open again means every mouse enter goes through a
        /// close-and-open cycle instead of leaving an already open popup alone; the two handlers
        /// below do the same for their own popups.
        /// </summary>
        private void PanelNoSpaceOnMouseEnter(object sender, MouseEventArgs e)
        {
            if (PopupNoSpace.IsOpen)
            {
                PopupNoSpace.IsOpen = false;
            }

            PopupNoSpace.IsOpen = true;
        }

        private void PanelNoSpaceOnMouseEnter1(object sender, MouseEventArgs e)
        {
            if (PopupNoSpace1.IsOpen)
            {
                PopupNoSpace1.IsOpen = false;
            }

            PopupNoSpace1.IsOpen = true;
        }

        private void PanelNoSpaceOnMouseEnter2(object sender, MouseEventArgs e)
        {
            if (PopupNoSpace2.IsOpen)
            {
                PopupNoSpace2.IsOpen = false;
            }

            PopupNoSpace2.IsOpen = true;
        }

        /// <summary>
        /// Scrolls by the raw wheel delta: one notch away from the user (delta 120) lowers the
        /// offset by 120, which scrolls up. Marking the event handled stops the default scroll from
        /// also running.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer) sender;
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void ButtonSelectAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonUnselectAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseIcon_Click(object sender, RoutedEventArgs e)
        {
            ShowCustomLocation(false);
        }

        /// <summary>
        /// Showing slides the dialog in and rebuilds its four name lists from the current
        /// selection; hiding collapses the panel at once, with no animation.
        /// </summary>
        private void ShowCustomLocation(bool toShow)
        {
            if (toShow)
            {
                GridCustomizeLocation.Visibility = Visibility.Visible;

                var ease = new PowerEase();
                ease.EasingMode = EasingMode.EaseInOut;
                ease.Power = 3;
                slideAnimation.Duration = TimeSpan.FromMilliseconds(500);
                slideAnimation.EasingFunction = ease;

                slideAnimation.To = 0;
                // Animating the translate from the dialog's own height to 0 slides it up from
                // below by its full height, over 500 ms with a cubic ease-in-out.
                slideAnimation.From = GridCustomizeLocationDialog.RenderSize.Height;

                GridCustomizeLocationDialogTranslateTransform.BeginAnimation(TranslateTransform.YProperty,
                    slideAnimation);

                var productToInstallList = new List<string>();
                var productToInstallFixedLocationList = new List<string>();
                var productNotToInstallList = new List<string>();
                var productNotToInstallFixedLocationList = new List<string>();

                // Only modules that are both selectable and primary are listed. They are split by
                // IsSelected and ForceToUseFixedLocation into four lists of upper-cased display
                // names.
                foreach (ISoftwareModuleViewModel svm in viewModel.SoftwareModules)
                {
                    if (svm.AllowSelect && svm.SoftwareModule.IsPrimaryModule)
                    {
                        if (svm.IsSelected)
                        {
                            if (!svm.SoftwareModule.ForceToUseFixedLocation)
                            {
                                productToInstallList.Add(svm.SoftwareModule.DisplayName.ToUpper());
                            }
                            else
                            {
                                productToInstallFixedLocationList.Add(svm.SoftwareModule.DisplayName.ToUpper());
                            }
                        }
                        else
                        {
                            if (!svm.SoftwareModule.ForceToUseFixedLocation)
                            {
                                productNotToInstallList.Add(svm.SoftwareModule.DisplayName.ToUpper());
                            }
                            else
                            {
                                productNotToInstallFixedLocationList.Add(svm.SoftwareModule.DisplayName.ToUpper());
                            }
                        }
                    }
                }

                ProductToInstallItems.ItemsSource = productToInstallList;
                ProductNotToInstallItems.ItemsSource = productNotToInstallList;
                ProductToInstallItemsFixed.ItemsSource = productToInstallFixedLocationList;
                ProductNotToInstallItemsFixed.ItemsSource = productNotToInstallFixedLocationList;

                // The fixed-location section appears only when at least one listed module is
                // forced to a fixed location, whether selected or not.
                if (productToInstallFixedLocationList.Count > 0 || productNotToInstallFixedLocationList.Count > 0)
                {
                    PanelForFixedLocation.Visibility = Visibility.Visible;
                }
                else
                {
                    PanelForFixedLocation.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                GridCustomizeLocation.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The toggle's expanded state after the click becomes the show-all mode.
        /// </summary>
        private void ctlInstallModuleShowAll2_Click(object sender, EventArgs e)
        {
            IsShowAllModules = ctlInstallModuleShowAll2.IsExpanded;
            CheckModules();
        }

        public bool IsShowAllModules { get; private set; }

        /// <summary>
        /// Ends in collapsed mode, then syncs the toggle: it is expanded only when no generated
        /// container was left collapsed. Containers not yet generated are skipped by the null
        /// check.
        /// </summary>
        private void InitItemVisibilities()
        {
            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                if (!svm.IsSelected)
                {
                    break;
                }
            }

            bool hasCollapsedItem = false;
            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                ListBoxItem lbi = ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) as ListBoxItem;
                if (lbi != null && lbi.Visibility == Visibility.Collapsed)
                {
                    hasCollapsedItem = true;
                    break;
                }
            }

            SetPriorityAppsVisibility(false);
            if (hasCollapsedItem)
            {
                ctlInstallModuleShowAll2.IsExpanded = false;
            }
            else
            {
                ctlInstallModuleShowAll2.IsExpanded = true;
            }
        }

        /// <summary>
        /// In the selected-only branch, unselected modules are collapsed first. The final
        /// SetPriorityAppsVisibility call then shows the fixed products and preselected modules
        /// again, or every module when there are at most three primary modules.
        /// </summary>
        private void CheckModules()
        {
            if (IsShowAllModules)
            {
                // This case show all modules, no matter selected or not
                foreach (object item in ListBoxModules.Items)
                {
                    ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                    ListBoxItem lbi = ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) as ListBoxItem;
                    if (lbi != null && lbi.Visibility == Visibility.Collapsed)
                    {
                        lbi.Visibility = Visibility.Visible;
                    }
                }

                SetShowAllStatus();
            }
            else
            {
                // This case only show selected modules
                foreach (object item in ListBoxModules.Items)
                {
                    ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                    if (ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) is ListBoxItem lbi)
                    {
                        lbi.Visibility = svm.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                SetShowAllStatus();
            }

            // This last pass decides the final per-item visibility and overrides what the branches
            // above set.
            SetPriorityAppsVisibility(IsShowAllModules);
        }

        /// <summary>
        /// Every item must be an ISoftwareModuleViewModel, since IsSelected is read without a null
        /// check. The text reads ShowLessApps only when every module is selected and no generated
        /// container is collapsed; otherwise it reads ShowAllApps. The toggle is enabled only when
        /// at least one module is unselected, and expanded only when no container is collapsed.
        /// </summary>
        public void SetShowAllStatus()
        {
            ctlInstallModuleShowAll2.IsEnabled = false;
            bool anyModuleUnselected = false;

            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                if (!svm.IsSelected)
                {
                    anyModuleUnselected = true;
                    break;
                }
            }

            bool anyModuleCollapsed = false;
            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                ListBoxItem lbi = ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) as ListBoxItem;
                if (lbi != null && lbi.Visibility == Visibility.Collapsed)
                {
                    anyModuleCollapsed = true;
                    break;
                }
            }

            if (!anyModuleCollapsed && !anyModuleUnselected)
            {
                ctlInstallModuleShowAll2.Text = Strings.ShowLessApps;
            }
            else if (!anyModuleCollapsed && anyModuleUnselected)
            {
                ctlInstallModuleShowAll2.Text = Strings.ShowAllApps;
            }
            else if (anyModuleCollapsed)
            {
                ctlInstallModuleShowAll2.Text = Strings.ShowAllApps;
            }
            else
            {
                ctlInstallModuleShowAll2.Text = Strings.ShowAllApps;
            }

            if (anyModuleUnselected == false)
            {
                ctlInstallModuleShowAll2.IsEnabled = false;
            }
            else
            {
                ctlInstallModuleShowAll2.IsEnabled = true;
            }

            if (anyModuleCollapsed)
            {
                ctlInstallModuleShowAll2.IsExpanded = false;
            }
            else
            {
                ctlInstallModuleShowAll2.IsExpanded = true;
            }
        }

        /// <summary>
        /// count is the number of modules that are primary and not hidden. With count 3 or less,
        /// every container is visible and the toggle is hidden. With count 4 and showAll false, a
        /// module outside the fixed name set stays visible only if it is selected or preselected.
        /// </summary>
        private void SetPriorityAppsVisibility(bool showAll)
        {
            isExpanded = showAll;
            int count = 0;
            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                if (!svm.SoftwareModule.IsHiddenModule &&
                    svm.SoftwareModule.IsPrimaryModule)
                {
                    count++;
                }
            }

            HashSet<string> preselectedModules = PreselectModules;
            // found is reassigned for each item only when PreselectModules is not null; otherwise
            // it stays false for the whole loop.
            bool found = false;
            foreach (object item in ListBoxModules.Items)
            {
                ISoftwareModuleViewModel svm = item as ISoftwareModuleViewModel;
                string product = svm.Product;
                // Modules with these fixed product names are always made visible and skip the
                // other rules.
                if (product == "Sequoia" || product == "GameBooster2" || product == "Chroma" ||
                    product == "Emily3" || product == "Anne")
                {
                    if (ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) is ListBoxItem lbi)
                    {
                        lbi.Visibility = Visibility.Visible;
                    }
                    continue;
                }

                if (preselectedModules != null)
                {
                    found = preselectedModules.Contains(svm.ModuleId);
                }

                if ((showAll || svm.IsSelected || found) || count <= 3)
                {
                    if (ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) is ListBoxItem lbi)
                    {
                        lbi.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (ListBoxModules.ItemContainerGenerator.ContainerFromItem(svm) is ListBoxItem lbi)
                    {
                        lbi.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // The toggle is hidden when the same threshold makes every module visible anyway.
            if (count <= 3)
            {
                ctlInstallModuleShowAll2.Visibility = Visibility.Collapsed;
            }
            else
            {
                ctlInstallModuleShowAll2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reapplies collapsed mode only while the toggle is collapsed; in expanded mode a
        /// selection change hides nothing.
        /// </summary>
        private void ProductPageView_SelectionChanged(object sender, List<ISoftwareModuleViewModel> e)
        {
            if (!ctlInstallModuleShowAll2.IsExpanded)
            {
                SetPriorityAppsVisibility(false);
            }
        }
        
        /// <summary>
        /// Replaced on Loaded by the view model's set of preselected ids, which is matched against
        /// each module's ModuleId.
        /// </summary>
        HashSet<string> PreselectModules = new HashSet<string>();
    }
}
