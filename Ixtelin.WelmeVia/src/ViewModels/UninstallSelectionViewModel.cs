/*
 * Offers the three choices for a product that is already installed and sends the pick on by
 * storing it in the session and publishing a forward navigation event. Repair first puts every
 * installed module into the session's install list, so the following pages install them again.
 * Each time the page is shown, the choice and the removal list are reset and the computed flags
 * are announced again, since installed state may have changed while other pages ran. Cancel ends
 * the program.
 */
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The first page for an installed product: modify (the update list when the server has newer
    /// versions, else the removal list), repair (install the installed modules again) or uninstall all.
    /// </summary>
    public class UninstallSelectionViewModel : ViewModelBase, IUninstallSelectionViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly InstallerSession session;
        private readonly SoftwareModulesList softwareModulesList;

        public UninstallSelectionViewModel(SoftwareModulesList softwareModulesList, InstallerSession session, IEventAggregator eventAggregator)
        {
            this.softwareModulesList = softwareModulesList;
            this.session = session;
            this.eventAggregator = eventAggregator;
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            CommandModify = new DelegateCommand(() => Choose(MaintenanceChoice.Modify));
            // Repair and uninstall all are offered only while some module is installed; modify is
            // always offered.
            CommandRepair = new DelegateCommand(Repair, () => IsAnySoftwareModuleInstalled);
            CommandUninstallAll = new DelegateCommand(() => Choose(MaintenanceChoice.UninstallAll), () => IsAnySoftwareModuleInstalled);
            // Ends the program directly, with no prompt.
            CommandCancelUninstallation = new DelegateCommand(session.RequestExit);
        }

        /// <summary>
        /// True when at least one installed module has a newer version on the server.
        /// </summary>
        public bool AreUpdatesAvailable => softwareModulesList.Any(m => m.IsModuleInstalled() && m.IsServerVersionNewer());
        public ICommand CommandCancelUninstallation { get; private set; }
        public ICommand CommandModify { get; private set; }
        public DelegateCommand CommandRepair { get; private set; }
        public DelegateCommand CommandUninstallAll { get; private set; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }
        public bool IsAnySoftwareModuleInstalled => softwareModulesList.Any(m => m.IsModuleInstalled());

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Coming back here starts a new choice.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A choice or removal list from an earlier pass does not carry over.
            session.Choice = MaintenanceChoice.None;
            session.ModulesToUninstall.Clear();
            // Both are computed on each read, so the notices make the view read the current
            // installed state.
            NotifyPropertyChanged("AreUpdatesAvailable");
            NotifyPropertyChanged("IsAnySoftwareModuleInstalled");
        }

        private void Repair()
        {
            // The installed modules become the install list before the choice is published.
            ProductPageViewModel.SetModulesToInstall(session, softwareModulesList.Where(m => m.IsModuleInstalled()));
            Choose(MaintenanceChoice.Repair);
        }

        private void Choose(MaintenanceChoice choice)
        {
            // Stored before the forward event is published, so whatever handles that event can
            // read it.
            session.Choice = choice;
            eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(NavigationDirection.Forward));
        }
    }
}
