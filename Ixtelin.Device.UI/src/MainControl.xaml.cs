/*
 * A tabbed device panel whose view model drives profiles, mic controls and stream mix controls,
 * and whose tab changes are recorded in a shared navigation history. InitializePlugin must run
 * before any other handler here, because it creates the view model and the handlers use it. It
 * sets the view model as DataContext, subscribes to language, profile-reload and property-change
 * events, then starts a background worker. The worker loads profiles on the UI thread, loads the
 * controls and starts polling off it. Unloading undoes most of this unless the high-contrast flag
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;
using Ixtelin.Synapse3.DeviceViewModel;
using Ixtelin.Synapse3.Logging;
using Ixtelin.Synapse3;
using System.Diagnostics;
using System.Windows.Threading;

namespace Ixtelin.Device.UI
{
    /// <summary>
    /// MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl, CommonNavigationalPropertiesInterface
    {
        //Local variables
        private bool isMouseUp = false;
        private bool isMouseDown = false;
        private PluginModel pluginModel;
        /// <summary>
        /// Passed to TraceAndUpdateUserNavigationHistory on each history update; this class itself
        /// only ever sets it to -1.
        /// </summary>
        private int isBackForward;
        /// <summary>
        /// Shared instance from GetInstance, assigned in InitializePlugin; UpdatePluginHistory
        /// clears its IsHistoryUpdate flag before each trace.
        /// </summary>
        private UserNavigationHistory objUserNavigationHistory;
        DeviceViewModel objDeviceVM;
        bool isLoading = false;

        /// <summary>
        /// Getter-Setter for Plugin Model.
        /// </summary>
        public PluginModel PluginModelObject
        {
            get
            {
                return pluginModel;
            }
            set
            {
                pluginModel = value;
            }
        }

        /// <summary>
        /// Getter-Setter for IsBackForward.
        /// </summary>
        public int IsBackForward
        {
            get
            {
                return isBackForward;
            }
            set
            {
                isBackForward = value;
            }
        }

        /// <summary>
        /// Getter-Setter for SelectedTab.
        /// </summary>
        public int SelectedTab
        {
            set
            {
                // Writing the index raises tbPluginSubMenu_SelectionChanged, so this setter can
                // record history and change the view model's tab like a user click.
                tbPluginSubMenu.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Getter-Setter for SelectedGrid.
        /// </summary>
        public string SelectedGrid
        {
            set
            {
            }
        }

        /// <summary>
        /// Getter for IsMouseDwon.
        /// </summary>
        public bool IsMouseDown
        {
            get;
            set;
        }
        /// <summary>
        /// Getter for IsMouseUp.
        /// </summary>
        public bool IsMouseUp
        {
            get;
            set;
        }
    
        /// <summary>
        /// Getter setter for IsFirstRun
        /// </summary>
        public bool IsFirstRun
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor for Panel Control.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();
            Loaded += MainControl_Loaded;
            Unloaded += MainControl_Unloaded;

        }

        /// <summary>
        /// To initilaize the plugin.
        /// </summary>
        public void InitializePlugin()
        {
            // Starts at -1, the same value UpdatePluginHistory restores after each history update.
            IsBackForward = -1;
            objUserNavigationHistory = UserNavigationHistory.GetInstance();
            objDeviceVM = new DeviceViewModel();
            this.DataContext = objDeviceVM;
            objDeviceVM.PropertyChanged += ObjDeviceVM_PropertyChanged;
            UtilityFunctions.LanguageChange += UtilityFunctions_LanguageChanged;
            streamMixProfileDropDown.ReloadProfiles += ReloadProfiles;

            var worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            // Worker_DoWork never reads the false argument.
            worker.RunWorkerAsync(false);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Worker_DoWork catches its own exceptions, so the busy animation is hidden whether
            // loading succeeded or failed.
            streamMicBusyAnimation.Visibility = Visibility.Collapsed;  
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (objDeviceVM.SelectedProfile != null)
                {
                    // On a new view model SelectedProfile may still be null, in which case the
                    // active profile is left as it was.
                    ApplicationSetting._instance.ActiveProfile = objDeviceVM.SelectedProfile.DeviceProfile;
                }
                // Invoke blocks the worker until the delegate finishes, so profiles are loaded and
                // the animation is visible before the mic and stream mix controls load.
                this.Dispatcher.Invoke(new Action(() =>
                {   
                    streamMicBusyAnimation.Visibility = Visibility.Visible;
                    objDeviceVM.LoadProfiles();
                }));
                objDeviceVM.LoadMicControls();
                objDeviceVM.LoadStreamMixControls();
                // Polling starts last, after the controls exist, and is stopped in
                // MainControl_Unloaded.
                objDeviceVM.StartPolling();
            }
            catch (Exception ex)
            {
                // A failure ends the remaining steps; for example, if LoadMicControls throws,
                // stream mix controls never load and polling never starts.
                RzLogger.WriteLine("Exception:" + ex);
            }

        }

        /// <summary>
        /// MainControl_Loaded event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// UtilityFunctions_LanguageChanged event.
        /// </summary>
        void UtilityFunctions_LanguageChanged()
        {
            objDeviceVM.LanguageChanged();
        }

        /// <summary>
        /// MainControl Unloaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // With the high-contrast flag set, this unload only clears the flag, leaving
            // subscriptions, polling and tab state in place.
            if (ApplicationSetting.GetApplicationSettingInstance().WindowsHighContrastTheme)
            {
                ApplicationSetting.GetApplicationSettingInstance().WindowsHighContrastTheme = false;
            }
            else
            {
                // Full teardown: event handlers are detached so the static LanguageChange event no
                // longer calls into this control.
                UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChanged;
                streamMixProfileDropDown.ReloadProfiles -= ReloadProfiles;
                (DataContext as DeviceViewModel).SelectedTabIndex = -1;
                // Resetting both indices to -1 makes the next real selection differ from the view
                // model's index, so the check in tbPluginSubMenu_SelectionChanged lets it through.
                tbPluginSubMenu.SelectedIndex = -1;
                objDeviceVM.StopPolling();
                objDeviceVM.Unloaded(null);
            }
        }

        /// <summary>
        /// SelectedProfileChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ObjDeviceVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored here.
            if (e.PropertyName == "SelectedProfile")
            {
                objDeviceVM.SelectedProfileChanged();
            }
        }

        /// <summary>
        /// To navigate to selected tab.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPluginSubMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index -1 (a cleared selection, as in Unloaded) is skipped, as is an index the
                // view model already has. For example, with view model tab 2, selecting tab 2
                // again does nothing, while selecting tab 1 records history and then sets the view
                // model to 1.
                if ((sender is TabControl) && ((sender as TabControl).SelectedIndex != -1)
                    && ((DataContext as DeviceViewModel).SelectedTabIndex != (sender as TabControl).SelectedIndex) && !isLoading)
                {
                    // The flag guards against re-entry while the history update and the view model
                    // change run; the catch below clears it when either throws.
                    isLoading = true;
                    // History is recorded before the view model index changes, using the header of
                    // the newly selected tab.
                    UpdatePluginHistory();
                    if (objDeviceVM.SelectedProfile != null)
                    {
                        ApplicationSetting._instance.ActiveProfile = objDeviceVM.SelectedProfile.DeviceProfile;
                    }
                    (DataContext as DeviceViewModel).SelectedTabIndex = (sender as TabControl).SelectedIndex;
                    isLoading = false;
                }
            }
            catch (Exception ex)
            {
                isLoading = false;
                RzLogger.WriteLine("Exception:" + ex);
            }

        }

        /// <summary>
        /// ReloadProfiles
        /// </summary>
        private void ReloadProfiles()
        {
            objDeviceVM.ReloadProfiles();
        }

        /// <summary>
        /// To update the UI.
        /// </summary>
        private void UpdatePluginHistory()
        {
            try
            {
                TabItem objTabItem = tbPluginSubMenu.SelectedItem as TabItem;

                // MenuItem is the first pluginListDictionary key whose value is 3, or null if
                // there is none. The header must be a Label, otherwise the cast throws and is
                // logged below.
                UserNavigationModel objUserNavigationModel = new UserNavigationModel()
                {
                    MenuItem = UtilityFunctions.pluginListDictionary.Where(p => p.Value == 3).Select(p => p.Key).FirstOrDefault(),
                    SubMenuItem = ((Label)objTabItem.Header).Content.ToString(),
                    SubMenuItemIndex = tbPluginSubMenu.SelectedIndex,
                    IsCurrent = true,
                    DeviceName = PluginModelObject.Name
                };
                // The flag is cleared before each trace call.
                objUserNavigationHistory.IsHistoryUpdate = false;
                objUserNavigationModel.DeviceInfo = UtilityFunctions.ConvertDevice(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice);
                UtilityFunctions.TraceAndUpdateUserNavigationHistory(objUserNavigationModel, IsBackForward);
                // Resetting here means a value written to IsBackForward applies to one history
                // update only; if an exception occurs earlier, the old value remains for the next
                // update.
                IsBackForward = -1;
            }
            catch (Exception ex)
            {
                // CurrentDevice may be null, the usual cause of the failure above.
                RzLogger.WriteLogs("Device Name: " + ApplicationSetting.GetApplicationSettingInstance().CurrentDevice?.Name + Environment.NewLine + "Stack Trace: " + Environment.NewLine + ex.StackTrace.ToString());
            }
        }
    }
}
