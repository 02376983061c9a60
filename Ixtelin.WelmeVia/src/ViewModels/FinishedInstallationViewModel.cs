/*
 * Shows the installed items that can be launched as ticked rows, and on exit launches the ticked
 * ones, then ends the session directly or after a restart prompt. The rows are built once in the
 * constructor from the session's installed items, each paired with the module it is shown as. Each
 * failed launch is logged and reported and the loop goes on, so one failure never blocks the
 * others or the exit. The restart decision comes from the session flag that install steps set, and
 * the prompt's callback is where the program ends in that case.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The last page of a good run: exit starts the installed apps the user kept ticked, offers the
    /// restart an installer asked for, and ends the program.
    /// </summary>
    public class FinishedInstallationViewModel : ViewModelBase, IFinishedInstallationViewModel
    {
        private readonly ILog logger;
        private readonly InstallerSession session;

        public FinishedInstallationViewModel(InstallerSession session, ILog logger)
        {
            this.session = session;
            this.logger = logger;
            ConfirmationPromptRequest = new InteractionRequest<Confirmation>();
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            CommandExitApplication = new DelegateCommand(ExitApplication);
            CommandLaunchUrl = new DelegateCommand<string>(CancellationPromptViewModel.LaunchUrl);
            // Only items whose CanLaunch is true get a row; each row shows the first visible
            // module, or the first module when all are hidden, so each launchable item is expected
            // to hold at least one module.
            LaunchAppsViewModels = new ObservableCollection<LaunchAppsViewModel>(
                session.InstalledItems.Where(i => i.CanLaunch())
                       .Select(i => new LaunchAppsViewModel(i, i.GetAllModules().FirstOrDefault(m => !m.IsHiddenModule) ?? i.GetAllModules().First())));
        }

        public DelegateCommand CommandExitApplication { get; private set; }
        public DelegateCommand<string> CommandLaunchUrl { get; private set; }
        public InteractionRequest<Confirmation> ConfirmationPromptRequest { get; private set; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }
        /// <summary>
        /// Read from the collection built once in the constructor, so the value does not change
        /// while the page is shown.
        /// </summary>
        public bool IsLaunchAppsVisible => LaunchAppsViewModels.Count > 0;
        public ObservableCollection<LaunchAppsViewModel> LaunchAppsViewModels { get; private set; }

        private void ExitApplication()
        {
            // Only rows still ticked are launched, in row order.
            foreach (var app in LaunchAppsViewModels.Where(a => a.IsSelected))
            {
                try
                {
                    app.InstallItem.Launch();
                }
                catch (Exception ex)
                {
                    // A failed launch is logged and shown per app, and the loop continues with the
                    // next ticked row.
                    logger?.Error("Launching " + app.DisplayName + " failed: " + ex.Message, ex);
                    ErrorMessagePromptRequest.Raise(new Confirmation { Title = app.DisplayName, Content = string.Format(Strings.FailedToLaunchMessageFormat, app.DisplayName, ex.Message) }, c => { });
                }
            }

            // Without a requested restart the program ends here and the prompt is never raised.
            if (!session.IsRestartRequired)
            {
                session.RequestExit();
                return;
            }

            // The view shows the restart prompt; "restart" restarts the machine, "later" just exits.
            ConfirmationPromptRequest.Raise(new Confirmation { Title = session.ProductName }, confirmation =>
            {
                // Either answer ends the program; only a confirmed one tries the restart first.
                if (confirmation.Confirmed)
                {
                    Restart();
                }

                session.RequestExit();
            });
        }

        private void Restart()
        {
            try
            {
                // Restarts the machine with no delay; a failure to start shutdown is only logged,
                // and the exit after it still happens.
                Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                logger?.Error("Restart failed: " + ex.Message, ex);
            }
        }
    }
}
