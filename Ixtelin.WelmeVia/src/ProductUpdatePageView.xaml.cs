/*
 * Code-behind for the update page, which lists software modules in ListBoxModules and decides
 * which of their containers are shown or collapsed. In collapsed mode, a module stays visible if
 * it is on a fixed ID list, selected, or in the view model's PreselectModules set, or if there are
 * three or fewer visible primary modules. Loaded, container generation, the show-all control's
 * click and the view model's SelectionChanged all run SetPriorityAppsVisibility. That method
 * stores its mode in isExpanded so that later passes reapply the same mode. SetShowAllStatus then
 * derives the show-all control's text, enabled state and expanded state from the current
 * selections and visibilities.
 */
using System.Collections.Generic;
using log4net;
using System;
using UpdateUtility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Class to show update view
    /// </summary>
    public partial class ProductUpdatePageView : IxtelinWindowControlBase, IProductPageView
    {
        /// <summary>
        /// Set only from the show-all control's IsExpanded when it is clicked, and used by
        /// CheckModules to pick expanded or collapsed mode.
        /// </summary>
        public bool IsShowAllModules { get; private set; }

        /// <summary>
        /// The constructor replaces this set with the view model's own set, so later changes to
        /// that set are seen here.
        /// </summary>
        HashSet<string> PreselectModules = new HashSet<string>();

        private IProductUpdatePageViewModel viewModel;
        /// <summary>
        /// Last mode passed to SetPriorityAppsVisibility, reused when the list's containers are
        /// regenerated.
        /// </summary>
        private bool isExpanded = false;

        public ProductUpdatePageView(IProductUpdatePageViewModel vm) : base()
        {
            // InitializeComponent must run first, because ListBoxModules and the show-all control
            // are used further down.
            InitializeComponent();
            DataContext = vm;
            ViewModel = vm;
            vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
            this.Loaded += ProductUpdatePageView_Loaded;
            ((ProductUpdatePageViewModel)ViewModel).SelectionChanged += ProductUpdatePageView_SelectionChanged;

            PreselectModules = ((ProductUpdatePageViewModel)ViewModel).PreselectModules;

            vm.SoftwareModulesChanged += Vm_SoftwareModulesChanged;
            // Until containers are generated, ContainerFromItem returns null and visibility passes
            // skip those items, so each generator status change reapplies the stored mode.
            ListBoxModules.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Call when the list box items are loaded.
        /// To prevent ListBox.ItemContainerGenerator.ContainerFromItem() return null
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            SetPriorityAppsVisibility(this.isExpanded);
        }

        /// <summary>
        /// Call when SoftwareModules object is changed
        /// </summary>
        private void Vm_SoftwareModulesChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Call back for the Loaded event
        /// </summary>
        private void ProductUpdatePageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in collapsed mode, then computes the show-all control's status from the
            // visibilities that pass produced.
            InitItemVisibilities();
            SetShowAllStatus();
        }

        /// <summary>
        /// Init the list items' visibilities
        /// </summary>
        private void InitItemVisibilities()
        {
            SetPriorityAppsVisibility(false);
        }

        /// <summary>
        /// ViewModel
        /// </summary>
        public IViewModel ViewModel
        {
            get
            {
                return viewModel;
            }

            private set
            {
                // The value is stored through an 'as' cast, so a view model not implementing
                // IProductUpdatePageViewModel leaves the field null.
                viewModel = value as IProductUpdatePageViewModel;
            }
        }

        public void OnSoftwareModuleMouseDown(ListBoxItem item)
        {
            // Clicks on items whose content is not a module view model are ignored.
            ISoftwareModuleViewModel data = item.Content as ISoftwareModuleViewModel;
            if (data != null)
            {
                // AllowSelect gates the toggle, so locked modules keep their selection state.
                if (data.AllowSelect)
                {
                    data.IsSelected = !data.IsSelected;
                }
            }
        }

        public void OnSoftwareModuleMouseEnter(ListBoxItem item)
        {
            ISoftwareModuleViewModel data = item.Content as ISoftwareModuleViewModel;
            // Content that is not a module view model sets the selected module to null.
            viewModel.SelectedSoftwareModule = data;
        }
        
        /// <summary>
        /// Show popup message
        /// </summary>
        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // The message box is queued on the application dispatcher, so it runs on the UI thread
            // whichever thread raised the request.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, args.Context.Content.ToString(), args.Context.Title, MessageBoxButton.OK);
                // The interaction callback runs through the delegate's asynchronous BeginInvoke
                // after the box is dismissed, so the dispatcher does not wait for it.
                args.Callback.BeginInvoke(null, null);
            }));
        }

        /// <summary>
        /// Mouse enter DISK usage visibility
        /// </summary>
        private void PanelNoSpaceOnMouseEnter(object sender, MouseEventArgs e)
        {

            // Closing first makes IsOpen actually change when it is set to true again, so a popup
            // that is already open is shown again.
            if (PopupNoSpace.IsOpen)
            {
                PopupNoSpace.IsOpen = false;
            }
             
            PopupNoSpace.IsOpen = true;

        }

        /// <summary>
        /// Scroll the viewer by the mouse wheel delta
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // A positive Delta (wheel forward, 120 per notch) lowers the offset and scrolls up,
            // with one Delta unit per unit of offset.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            // Marking the event handled stops the default scrolling from also applying the delta.
            e.Handled = true;
        }

        /// <summary>
        /// Call when the Show All Event fired
        /// </summary>
        private void ctlInstallModuleShowAll2_Click(object sender, EventArgs e)
        {
            IsShowAllModules = ctlInstallModuleShowAll2.IsExpanded;
            CheckModules();
        }

        /// <summary>
        /// Check the visibility of the show all module
        /// </summary>
        private void CheckModules()
        {
            if (IsShowAllModules)
            {
                foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
                {
                    ListBoxItem item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;

                    // In expanded mode, items that have no container yet are skipped here and
                    // later made visible through the StatusChanged pass.
                    if (item != null && item.Visibility == Visibility.Collapsed)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
                SetShowAllStatus();
            }
            else
            {
                foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
                {
                    ListBoxItem item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;                    
                    if (item != null)
                    {
                        // In collapsed mode, this shows only selected modules.
                        // SetPriorityAppsVisibility below then makes visible the listed IDs,
                        // preselected modules, or all modules when there are three or fewer
                        // primary modules.
                        item.Visibility = (module.IsSelected) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                // The status is computed from visibilities as set by the loop above, before
                // SetPriorityAppsVisibility adjusts them.
                SetShowAllStatus();
            }

            SetPriorityAppsVisibility(IsShowAllModules);
        }

        /// <summary>
        /// Set the text and visibility for ShowAll Module
        /// </summary>
        public void SetShowAllStatus()
        {
            ctlInstallModuleShowAll2.IsEnabled = false;
            bool anyModuleUnselected = false;
            // anyModuleUnselected becomes true when at least one module is unselected.
            foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
            {
                if (!module.IsSelected)
                {
                    anyModuleUnselected = true;
                    break;
                }
            }

            bool anyModuleCollapsed = false;
            // anyModuleCollapsed becomes true when at least one item is currently hidden.
            foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
            {
                ListBoxItem item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;                
                if (item != null && item.Visibility == Visibility.Collapsed)
                {
                    anyModuleCollapsed = true;
                    break;
                }
            }

            // ShowLessApps appears only when no item is collapsed and every module is selected,
            // and every other case shows ShowAllApps. For example, with an empty list both flags
            // stay false and the text is ShowLessApps.
            if (!anyModuleCollapsed && !anyModuleUnselected)
            {
                ctlInstallModuleShowAll2.Text = Ixtelin.WelmeVia.Resources.Strings.ShowLessApps;
            }
            else if (!anyModuleCollapsed && anyModuleUnselected)
            {
                ctlInstallModuleShowAll2.Text = Ixtelin.WelmeVia.Resources.Strings.ShowAllApps;
            }
            else if (anyModuleCollapsed)
            {
                ctlInstallModuleShowAll2.Text = Ixtelin.WelmeVia.Resources.Strings.ShowAllApps;
            }
            else
            {
                ctlInstallModuleShowAll2.Text = Ixtelin.WelmeVia.Resources.Strings.ShowAllApps;
            }

            // The control is enabled only when some module is unselected, because when all modules
            // are selected there is nothing more to reveal.
            if (!anyModuleUnselected)
            {
                ctlInstallModuleShowAll2.IsEnabled = false;
            }
            else
            {
                ctlInstallModuleShowAll2.IsEnabled = true;
            }

            // Expanded means no generated container is collapsed, and items without a container
            // count as not collapsed.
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
        /// Call when the selection is changed
        /// </summary>
        private void ProductUpdatePageView_SelectionChanged(object sender, List<ISoftwareModuleViewModel> e)
        {
            // In collapsed mode, a selection change reruns the pass so that newly selected modules
            // appear and deselected ones may collapse.
            if (!this.ctlInstallModuleShowAll2.IsExpanded)
            {
                SetPriorityAppsVisibility(false);
            }
        }

        /// <summary>
        /// Set the visibility of primer apps
        /// </summary>
        private void SetPriorityAppsVisibility(bool showAll)
        {
            isExpanded = showAll;

            // count of primary module
            var primaryModuleCount = 0;
            foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
            {
                // Only primary modules that are not hidden count. This count decides both whether
                // anything can be collapsed and whether the show-all control is shown.
                if (!module.SoftwareModule.IsHiddenModule && module.SoftwareModule.IsPrimaryModule)
                    primaryModuleCount += 1;
            }

            HashSet<string> preselectedModules = PreselectModules;
            bool found = false;
            foreach (ISoftwareModuleViewModel module in ListBoxModules.Items)
            {
                switch (module.ModuleId)
                {
                    // Modules with these IDs are made visible whatever the mode or selection.
                    case "Sequoia":
                    case "GameBooster2":
                    case "Chroma":
                    case "Emily3":
                    case "Anne":

                        ListBoxItem item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;
                        if (item != null)
                        {
                            item.Visibility = Visibility.Visible;
                        }
                        break;

                    default:
                        // When PreselectModules is null, found stays false for every module.
                        if (preselectedModules != null)
                        {
                            found = preselectedModules.Contains(module.ModuleId);
                        }

                        // For example, with 5 counted primary modules, showAll false, and a module
                        // that is neither selected nor preselected, every condition is false and
                        // the module collapses. With 3 primary modules, the count test alone keeps
                        // every module visible.
                        if (showAll || module.IsSelected || found || primaryModuleCount <= 3)
                        {
                            item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;
                            if (item != null)
                            {
                                item.Visibility = Visibility.Visible;
                            }      
                            break;
                        }else
                        {
                            item = ListBoxModules.ItemContainerGenerator.ContainerFromItem(module) as ListBoxItem;
                            if (item != null)
                            {
                                item.Visibility = Visibility.Collapsed;
                            }
                        }
                        break;

                }
            }

            
            // The show-all control appears only when collapsing is possible, that is when more
            // than three primary modules are counted.
            if (primaryModuleCount > 3)
            {
                ctlInstallModuleShowAll2.Visibility = Visibility.Visible;
            }else
            {
                ctlInstallModuleShowAll2.Visibility = Visibility.Collapsed;
            }
        }
    }
}
