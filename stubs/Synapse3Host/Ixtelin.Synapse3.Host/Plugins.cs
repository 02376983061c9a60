// Stand-in for the device configurator's plug-in contract and the device view model that the
// device plug-in (Ixtelin.Device.UI) derives from and binds to. There is no audio device here: the view
// model keeps its profile list and tab state; loading the mic and stream-mix controls and
// polling find nothing to do.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;

namespace Ixtelin.Synapse3.Configurator.Plugins
{
    public abstract class PluginBase
    {
        protected PluginBase()
        {
        }

        /// <summary>The plug-in's model, set by the host when it registers the plug-in.</summary>
        public PluginModel GetSetPluginModel { get; set; }

        public abstract UserControl GetUiContent();

        public virtual void OnPluginStart()
        {
        }

        public virtual void OnPluginStop()
        {
        }

        public virtual void OnPluginStateChanged(bool isMaximized, TabControl objtab)
        {
        }
    }
}

namespace Ixtelin.Synapse3.DeviceViewModel
{
    public class DeviceViewModel : INotifyPropertyChanged
    {
        private ProfileModel selectedProfile;
        private int selectedTabIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly List<ProfileModel> Profiles = new List<ProfileModel>();

        public ProfileModel SelectedProfile
        {
            get { return selectedProfile; }
            set { selectedProfile = value; OnPropertyChanged(nameof(SelectedProfile)); }
        }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set { selectedTabIndex = value; OnPropertyChanged(nameof(SelectedTabIndex)); }
        }

        /// <summary>Lists the device's profiles (the active one, else a default) and selects the first.</summary>
        public void LoadProfiles()
        {
            if (Profiles.Count == 0)
            {
                Profiles.Add(new ProfileModel { DeviceProfile = ApplicationSetting.GetApplicationSettingInstance().ActiveProfile ?? "Default" });
            }
            SelectedProfile = Profiles[0];
        }

        public void ReloadProfiles()
        {
            Profiles.Clear();
            LoadProfiles();
        }

        public void SelectedProfileChanged()
        {
            ApplicationSetting.GetApplicationSettingInstance().ActiveProfile = SelectedProfile?.DeviceProfile;
        }

        public void LoadMicControls()
        {
        }

        public void LoadStreamMixControls()
        {
        }

        public void StartPolling()
        {
        }

        public void StopPolling()
        {
        }

        public void Unloaded(object sender)
        {
        }

        public void LanguageChanged()
        {
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
