using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// One installed module in the removal list; selected means "to be removed". Removing a module
    /// removes the modules that depend on it (Children); keeping it keeps the modules it depends on
    /// (Parents).
    /// </summary>
    public class UninstallSwModViewModel : ViewModelBase, IUninstallSwModViewModel
    {
        private readonly ObservableCollection<ISoftwareModuleViewModel> allModules;
        private bool highlightUpdateVersion;
        private string installLocation;
        private bool isInstalled;
        private bool isSelected;
        private ISoftwareModule softwareModule;

        /// <param name="softwareModule">The module shown</param>
        /// <param name="allModules">The page's list, where the links are looked up by module id</param>
        public UninstallSwModViewModel(ISoftwareModule softwareModule, ObservableCollection<ISoftwareModuleViewModel> allModules)
        {
            this.allModules = allModules;
            this.softwareModule = softwareModule;
            OptionalSoftwareModules = new ObservableCollection<ISoftwareModuleViewModel>();
            isInstalled = softwareModule.IsModuleInstalled();
        }

        /// <summary>
        /// Every row can be ticked here.
        /// </summary>
        public bool AllowSelect => true;

        public int CalculatedDownloadSize => IsSelected ? Size : 0;

        /// <summary>
        /// Counts only a chosen module that is not installed or has a newer version on the server.
        /// </summary>
        public int CalculatedDownloadSizeForModify => IsSelected && (!IsInstalled || SoftwareModule.IsServerVersionNewer()) ? Size : 0;

        /// <summary>
        /// Rebuilt on each read: the rows whose dependency list names this module directly. Further
        /// dependents follow through the cascade in IsSelected.
        /// </summary>
        public ObservableCollection<ISoftwareModuleViewModel> Children =>
            new ObservableCollection<ISoftwareModuleViewModel>(allModules.Where(m => m != this && DependsOn(m, ModuleId)));

        public string DisplayServerVersion => SoftwareModule.Version;

        public bool HighlightUpdateVersion
        {
            get { return highlightUpdateVersion; }
            set { SetProperty(ref highlightUpdateVersion, value, "HighlightUpdateVersion"); }
        }

        public string InstalledVersion => IsInstalled ? SoftwareModule.GetInstalledVersion() : null;

        public string InstallLocation
        {
            get { return installLocation; }
            set { SetProperty(ref installLocation, value, "InstallLocation"); }
        }

        public bool IsInstalled
        {
            get { return isInstalled; }
            set
            {
                if (SetProperty(ref isInstalled, value, "IsInstalled"))
                {
                    NotifyPropertyChanged("InstalledVersion");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Ends the cascade: a linked row that sets this one back finds it already at the
                // value.
                if (value == isSelected)
                {
                    return;
                }

                // Sets its own state first, without cascading, so links in a cycle stop at the
                // check above.
                ForceSelect(value);
                // Ticking pulls in dependents; unticking releases what this module depends on.
                // Example: C depends on B and B on A. Ticking A ticks B, then C; unticking C
                // unticks B, then A.
                foreach (var linked in (value ? Children : Parents).Where(m => m.IsSelected != value))
                {
                    linked.IsSelected = value;
                }
            }
        }

        public string ModuleId => SoftwareModule.ModuleId;

        public ObservableCollection<ISoftwareModuleViewModel> OptionalSoftwareModules { get; set; }

        /// <summary>
        /// Rebuilt on each read: the rows this module directly names as dependencies.
        /// </summary>
        public ObservableCollection<ISoftwareModuleViewModel> Parents =>
            new ObservableCollection<ISoftwareModuleViewModel>(allModules.Where(m => m != this && DependsOn(this, m.ModuleId)));

        public string Product => SoftwareModule.Product;

        public HashSet<string> ProductsCombined => new HashSet<string>(SoftwareModule.ProductsCombined);

        public string ServerVersion => SoftwareModule.Version;

        public ISoftwareModule SoftwareModule
        {
            get { return softwareModule; }
            set { SetProperty(ref softwareModule, value, "SoftwareModule"); }
        }

        private int Size => (int)SoftwareModule.SizeBytes;

        public int CalculateHiddenDependencyDownloadSize()
        {
            // Rows not chosen contribute 0 through CalculatedDownloadSize.
            return Parents.Where(m => m.SoftwareModule.IsHiddenModule && !m.IsInstalled).Sum(m => m.CalculatedDownloadSize);
        }

        public int CalculateHiddenDependencyInstallSize()
        {
            return Parents.Where(m => m.SoftwareModule.IsHiddenModule && !m.IsInstalled && m.IsSelected).Sum(m => (int)m.SoftwareModule.InstalledSizeBytes);
        }

        public int CalculateOptionalDownloadSize()
        {
            return OptionalSoftwareModules.Sum(m => m.CalculatedDownloadSize);
        }

        public int CalculateOptionalInstallSize()
        {
            return OptionalSoftwareModules.Where(m => m.IsSelected).Sum(m => (int)m.SoftwareModule.InstalledSizeBytes);
        }

        /// <summary>
        /// Required modules first, then primary ones, then by installation priority and name.
        /// </summary>
        public int CompareTo(ISoftwareModuleViewModel other)
        {
            if (other == null)
            {
                // Any row sorts before null.
                return -1;
            }

            // Operands are swapped so that true sorts first; the same holds for IsPrimaryModule
            // below.
            int result = other.SoftwareModule.IsRequired.CompareTo(SoftwareModule.IsRequired);
            if (result == 0)
            {
                result = other.SoftwareModule.IsPrimaryModule.CompareTo(SoftwareModule.IsPrimaryModule);
            }

            if (result == 0)
            {
                // Lower priority values come first.
                result = SoftwareModule.InstallationPriority.CompareTo(other.SoftwareModule.InstallationPriority);
            }

            // Ordinal, so the name order is case-sensitive.
            return result != 0 ? result : string.CompareOrdinal(SoftwareModule.DisplayName, other.SoftwareModule.DisplayName);
        }

        /// <summary>
        /// Sets the value without touching linked rows; the size properties are announced only when
        /// it changes.
        /// </summary>
        public void ForceSelect(bool selected)
        {
            if (SetProperty(ref isSelected, selected, "IsSelected"))
            {
                NotifyPropertyChanged("CalculatedDownloadSize");
                NotifyPropertyChanged("CalculatedDownloadSizeForModify");
            }
        }

        /// <summary>
        /// Any installed module may be removed.
        /// </summary>
        public void RecheckPrimaryModuleAllowSelect()
        {
        }

        private static bool DependsOn(ISoftwareModuleViewModel module, string moduleId)
        {
            // A null dependency list counts as none.
            return module.SoftwareModule.ModuleDependencies != null && module.SoftwareModule.ModuleDependencies.Contains(moduleId);
        }
    }
}
