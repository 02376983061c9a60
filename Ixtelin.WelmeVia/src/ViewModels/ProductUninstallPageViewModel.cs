using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The removal list: the installed modules; choosing one also chooses the modules that depend on
    /// it. Uninstall hands the choice to the uninstall page.
    /// </summary>
    public class ProductUninstallPageViewModel : CancellationPromptViewModel, IProductUninstallPageViewModel
    {
        private ISoftwareModuleViewModel selectedSoftwareModule;

        public ProductUninstallPageViewModel(SoftwareModulesList softwareModulesList, InstallerSession session, IEventAggregator eventAggregator) : base(session, eventAggregator)
        {
            SoftwareModulesFlattened = new ObservableCollection<ISoftwareModuleViewModel>();
            // Only installed modules, in the given list's order; this page does not sort.
            foreach (var module in softwareModulesList.Where(m => m.IsModuleInstalled()))
            {
                // Rows look up their links in this collection each time, so rows added after them
                // are still found.
                var viewModel = new UninstallSwModViewModel(module, SoftwareModulesFlattened);
                viewModel.PropertyChanged += ModuleOnPropertyChanged;
                SoftwareModulesFlattened.Add(viewModel);
            }

            CommandGoBack = new DelegateCommand(() => Navigate(NavigationDirection.Backward));
            CommandSelectAll = new DelegateCommand(SelectAll);
            // Enabled only while something is chosen; the handler below refreshes it.
            CommandUninstall = new DelegateCommand(Uninstall, () => SoftwareModulesFlattened.Any(m => m.IsSelected));
        }

        public DelegateCommand CommandGoBack { get; set; }
        public DelegateCommand CommandSelectAll { get; private set; }
        public DelegateCommand CommandUninstall { get; private set; }

        public ISoftwareModuleViewModel SelectedSoftwareModule
        {
            get { return selectedSoftwareModule; }
            set { SetProperty(ref selectedSoftwareModule, value, "SelectedSoftwareModule"); }
        }

        public ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }

        private void ModuleOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                CommandUninstall.RaiseCanExecuteChanged();
            }
        }

        private void SelectAll()
        {
            // Unticks all when all are ticked, otherwise ticks all; with no rows it unticks
            // nothing. Each change cascades through IsSelected, and the setter leaves alone rows
            // already changed that way.
            bool select = !SoftwareModulesFlattened.All(m => m.IsSelected);
            foreach (var module in SoftwareModulesFlattened)
            {
                module.IsSelected = select;
            }
        }

        private void Uninstall()
        {
            Session.ModulesToUninstall.Clear();
            // In list order, with no ordering by dependency.
            Session.ModulesToUninstall.AddRange(SoftwareModulesFlattened.Where(m => m.IsSelected).Select(m => m.SoftwareModule));
            Navigate(NavigationDirection.Forward);
        }
    }
}
