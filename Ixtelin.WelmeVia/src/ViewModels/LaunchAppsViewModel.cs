namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// An installed app the finished page offers to start when the installer closes.
    /// </summary>
    public class LaunchAppsViewModel : ViewModelBase
    {
        private bool isSelected = true;

        public LaunchAppsViewModel(IInstallItem installItem, ISoftwareModule softwareModule)
        {
            InstallItem = installItem;
            SoftwareModule = softwareModule;
        }

        public string DisplayName => SoftwareModule.DisplayName;

        public IInstallItem InstallItem { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value, "IsSelected"); }
        }

        public ISoftwareModule SoftwareModule { get; private set; }
    }
}
