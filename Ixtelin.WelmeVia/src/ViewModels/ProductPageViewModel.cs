using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The module choice of a new installation: the server's modules with their dependencies, the
    /// install folder and the space it has. Install hands the chosen modules, dependencies first, to
    /// the installation page.
    /// </summary>
    public class ProductPageViewModel : CancellationPromptViewModel, IProductPageViewModel
    {
        public static readonly string DefaultInstallLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ixtelin");

        private long availableSpace;
        private bool canSetInstallLocation;
        private bool isAllSelected;
        private long requiredSpace;
        private ISoftwareModuleViewModel selectedSoftwareModule;
        private int totalDownloadSize;

        public ProductPageViewModel(SoftwareModulesList softwareModulesList, InstallerSession session, IEventAggregator eventAggregator) : base(session, eventAggregator)
        {
            // Set before the preselection below, which reads it through Preselects.
            PreselectModules = session.PreselectModules;
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            // Created before the UpdateSpace call at the end of the constructor, which raises
            // CanExecuteChanged on it.
            CommandInstall = new DelegateCommand(Install, () => AllowInstallation);
            CommandSelectAll = new DelegateCommand(SelectAll);
            CommandResetInstallFolder = new DelegateCommand(() => InstallLocation = DefaultInstallLocation);

            SoftwareModules = new ObservableCollection<ISoftwareModuleViewModel>();
            // Offers and Preselects are virtual and called from this constructor. An override
            // therefore runs before the derived class's constructor body has set anything.
            var offered = softwareModulesList.Where(Offers).ToList();
            foreach (var module in offered)
            {
                // Each row gets the same collection that is being filled here.
                SoftwareModules.Add(new SoftwareModuleViewModel(module, SoftwareModules));
            }

            // The sorted rows go back into the same collection, not a new one, since every row
            // already holds a reference to it. OrderBy is stable, so rows that compare equal keep
            // the server's order.
            var sorted = SoftwareModules.OrderBy(m => m, Comparer<ISoftwareModuleViewModel>.Create((a, b) => a.CompareTo(b))).ToList();
            SoftwareModules.Clear();
            foreach (var module in sorted)
            {
                SoftwareModules.Add(module);
            }

            // The change handlers are attached only in the next loop. Preselecting therefore
            // neither updates the sizes nor raises SelectionChanged row by row; the single
            // UpdateSpace call below covers it.
            foreach (var module in SoftwareModules.Where(Preselects).ToList())
            {
                module.IsSelected = true;
            }

            foreach (var module in SoftwareModules)
            {
                module.RecheckPrimaryModuleAllowSelect();
                module.PropertyChanged += ModuleOnPropertyChanged;
            }

            // A copy taken once: each row followed by its optional modules, in the sorted order.
            // Later changes to SoftwareModules or to a row's optional list do not show here.
            SoftwareModulesFlattened = new ObservableCollection<ISoftwareModuleViewModel>(SoftwareModules.SelectMany(m => new[] { m }.Concat(m.OptionalSoftwareModules)));
            // Null when the list is empty or every module is hidden.
            SelectedSoftwareModule = SoftwareModules.FirstOrDefault(m => !m.SoftwareModule.IsHiddenModule);
            UpdateSpace();
        }

        public event EventHandler CustomizeLocationShouldInvisible;

        /// <summary>
        /// ProductPageView follows the selection through the concrete class.
        /// </summary>
        public event EventHandler<List<ISoftwareModuleViewModel>> SelectionChanged;

        /// <summary>
        /// The list is built once, in the constructor, so it never changes.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler SoftwareModulesChanged;
#pragma warning restore CS0067

        /// <summary>
        /// Hidden modules alone do not count as a choice, and equal space is enough. A failed
        /// free-space lookup gives 0, so after one only a selection needing 0 bytes can proceed.
        /// </summary>
        public bool AllowInstallation => SoftwareModules.Any(m => m.IsSelected && !m.SoftwareModule.IsHiddenModule) && RequiredSpace <= AvailableSpace;

        /// <summary>
        /// Module ids that start selected; ProductPageView keeps them shown in the collapsed list.
        /// </summary>
        public HashSet<string> PreselectModules { get; set; }

        public long AvailableSpace
        {
            get { return availableSpace; }
            private set { SetProperty(ref availableSpace, value, "AvailableSpace"); }
        }

        public bool CanSetInstallLocation
        {
            get { return canSetInstallLocation; }
            private set
            {
                // SetProperty reports only a real change. The event fires on a change from true to
                // false, not for a value that starts false.
                if (SetProperty(ref canSetInstallLocation, value, "CanSetInstallLocation") && !value)
                {
                    CustomizeLocationShouldInvisible?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public DelegateCommand CommandInstall { get; private set; }
        public ICommand CommandResetInstallFolder { get; private set; }
        public DelegateCommand CommandSelectAll { get; private set; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }

        public string InstallLocation
        {
            // The setter compares with the session value, not with this getter. Setting the
            // default while the session holds null therefore still stores it and notifies.
            get { return Session.InstallLocation ?? DefaultInstallLocation; }
            set
            {
                if (value != Session.InstallLocation)
                {
                    Session.InstallLocation = value;
                    NotifyPropertyChanged("InstallLocation");
                    NotifyPropertyChanged("IsResetInstallFolderVisible");
                    UpdateSpace();
                }
            }
        }

        public bool IsAllSelected
        {
            get { return isAllSelected; }
            private set { SetProperty(ref isAllSelected, value, "IsAllSelected"); }
        }

        /// <summary>
        /// Case-insensitive, as Windows paths are.
        /// </summary>
        public bool IsResetInstallFolderVisible => !string.Equals(InstallLocation, DefaultInstallLocation, StringComparison.OrdinalIgnoreCase);

        public long RequiredSpace
        {
            get { return requiredSpace; }
            private set { SetProperty(ref requiredSpace, value, "RequiredSpace"); }
        }

        public ISoftwareModuleViewModel SelectedSoftwareModule
        {
            get { return selectedSoftwareModule; }
            set { SetProperty(ref selectedSoftwareModule, value, "SelectedSoftwareModule"); }
        }

        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModules { get; set; }
        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }

        public int TotalDownloadSize
        {
            get { return totalDownloadSize; }
            set { SetProperty(ref totalDownloadSize, value, "TotalDownloadSize"); }
        }

        /// <summary>
        /// Which of the server's modules the page lists: all of them for a new installation.
        /// </summary>
        protected virtual bool Offers(ISoftwareModule module)
        {
            return true;
        }

        /// <summary>
        /// Which modules start selected: the preselected ones, else the primary modules.
        /// </summary>
        protected virtual bool Preselects(ISoftwareModuleViewModel module)
        {
            // A non-empty preselection replaces the primary-module rule entirely; an empty set
            // counts as none.
            return PreselectModules != null && PreselectModules.Count > 0
                ? PreselectModules.Contains(module.ModuleId)
                : module.SoftwareModule.IsPrimaryModule && !module.SoftwareModule.IsHiddenModule;
        }

        /// <summary>
        /// Hands the selected modules to the installation page, each after the modules it depends on.
        /// </summary>
        protected void Install()
        {
            try
            {
                // Also creates missing parent folders, and does nothing when the folder exists. On
                // failure the page stays and the session's module list is left as it was.
                Directory.CreateDirectory(InstallLocation);
            }
            catch (Exception ex)
            {
                ErrorMessagePromptRequest.Raise(new Confirmation { Title = Strings.InvalidPathMessage, Content = string.Format(Strings.CreateDirectoryForDestinationFailedErrorMessageFormat, ex.Message) }, c => { });
                return;
            }

            SetModulesToInstall(Session, SoftwareModules.Where(m => m.IsSelected).Select(m => m.SoftwareModule));
            Navigate(NavigationDirection.Forward);
        }

        /// <summary>
        /// Hands modules to the installation page, each after the modules it depends on (repair too).
        /// </summary>
        internal static void SetModulesToInstall(InstallerSession session, IEnumerable<ISoftwareModule> modules)
        {
            // Duplicate module ids throw here. Only dependencies among the given modules are
            // followed; others are not added. Example: A depends on B and both are given, so the
            // list becomes B, A.
            var selected = modules.ToDictionary(m => m.ModuleId);
            session.ModulesToInstall.Clear();
            foreach (var module in selected.Values)
            {
                AddWithDependencies(session.ModulesToInstall, module, selected);
            }
        }

        private static void AddWithDependencies(List<ISoftwareModule> modulesToInstall, ISoftwareModule module, Dictionary<string, ISoftwareModule> selected)
        {
            // A module already placed, for instance as another's dependency, is not added twice.
            if (modulesToInstall.Contains(module))
            {
                return;
            }

            foreach (string id in module.ModuleDependencies ?? new ModuleDependenciesList())
            {
                ISoftwareModule dependency;
                // A module that lists itself as a dependency is skipped.
                if (id != module.ModuleId && selected.TryGetValue(id, out dependency))
                {
                    AddWithDependencies(modulesToInstall, dependency, selected);
                }
            }

            if (!modulesToInstall.Contains(module))
            {
                modulesToInstall.Add(module);
            }
        }

        private void ModuleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                UpdateSpace();
                // A fresh list each time, raised per changed row, so Select all raises it once for
                // every row it changes.
                SelectionChanged?.Invoke(this, SoftwareModules.Where(m => m.IsSelected).ToList());
            }
        }

        private void SelectAll()
        {
            // With no rows, All is true and the command unticks.
            bool select = !IsAllSelected;
            // Unticking a row frees the rows it depends on, so the rows change until none is left to change.
            List<ISoftwareModuleViewModel> rows;
            do
            {
                // Ticking ignores AllowSelect; unticking touches only rows that allow it.
                rows = SoftwareModules.Where(m => m.IsSelected != select && (m.AllowSelect || select)).ToList();
                foreach (var module in rows)
                {
                    module.IsSelected = select;
                }
            }
            while (rows.Count > 0);
        }

        /// <summary>
        /// Sizes of the selection, the free space where it goes, and what follows from them.
        /// </summary>
        protected void UpdateSpace()
        {
            // A row's own size counts its hidden dependencies too, so the total adds each chosen module once.
            TotalDownloadSize = (int)SoftwareModules.Where(m => m.IsSelected).Sum(m => m.SoftwareModule.SizeBytes);
            // Each chosen module needs the larger of its installed and download sizes. A 300 MB
            // download that installs to 800 MB counts 800 MB.
            RequiredSpace = SoftwareModules.Where(m => m.IsSelected).Sum(m => Math.Max(m.SoftwareModule.InstalledSizeBytes, m.SoftwareModule.SizeBytes));
            // The drive is queried on every selection change and every location change.
            AvailableSpace = GetAvailableSpace(InstallLocation);
            IsAllSelected = SoftwareModules.All(m => m.IsSelected);
            // False when nothing is chosen. If it was true before, this raises
            // CustomizeLocationShouldInvisible.
            CanSetInstallLocation = SoftwareModules.Any(m => m.IsSelected && !m.SoftwareModule.ForceToUseFixedLocation);
            // AllowInstallation is computed, so its change is announced here, after both sizes are
            // set.
            NotifyPropertyChanged("AllowInstallation");
            CommandInstall.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Free bytes on the drive of the folder, or of its nearest existing parent.
        /// </summary>
        private static long GetAvailableSpace(string folder)
        {
            try
            {
                // Walks up to the nearest existing folder, so a folder not yet created still
                // reports its drive. GetDirectoryName of a root gives null and ends the loop.
                string path = Path.GetFullPath(folder);
                while (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    path = Path.GetDirectoryName(path);
                }

                // 0 when no part of the path exists or when any step throws, such as on an invalid
                // path or a drive that is not ready.
                return string.IsNullOrEmpty(path) ? 0 : new DriveInfo(Path.GetPathRoot(path)).AvailableFreeSpace;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
