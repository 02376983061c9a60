/*
 * Removes a list of modules on a background task, one at a time, in an order where a module goes
 * before anything it depends on. The list is fixed in the constructor: the session's chosen
 * modules, or else every installed module. Start runs at most once per page instance; Run builds
 * an install item per module, waits for its uninstall, records analytics and progress, and tells
 * the update service what went. Cancel sets a flag and stops the uninstaller in progress, and the
 * loop stops before the next module; isUninstalling, cancelRequested and currentItem are shared
 * under myLock. Exit may remove the installer's own files once nothing of the product is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using log4net;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;
using Ixtelin.WelmeVia.Resources;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Removes the modules the removal list chose, or every installed module after the user confirms
    /// "uninstall all": dependants before what they depend on, then tells the update service what went.
    /// </summary>
    public class UninstallAllViewModel : ViewModelBase, IUninstallAllViewModel
    {
        private readonly ICleaner cleaner;
        private readonly IEventAggregator eventAggregator;
        private readonly IInstallFilePathFactory installFilePathFactory;
        private readonly InstallerConfiguration installerConfiguration;
        private readonly IInstallItemFactory installItemFactory;
        private readonly KinesisBigDataClient analytics;
        private readonly ILog logger;
        private readonly IModuleRegistrationHelper moduleRegistrationHelper;
        private readonly InstallerSession session;
        private readonly SoftwareModulesList softwareModulesList;
        /// <summary>
        /// Guards isUninstalling, cancelRequested and currentItem, which the run's task and the
        /// cancel command both touch.
        /// </summary>
        private readonly object myLock = new object();

        private bool cancelRequested;
        private IInstallItem currentItem;
        /// <summary>
        /// Written by Run at the end; read through the two panel properties.
        /// </summary>
        private bool isAllUninstalled;
        private bool isAwaitingDecision;
        private bool isFinishedUninstalling;
        private bool isUninstalling;
        private double uninstallProgress;

        public UninstallAllViewModel(IInstallItemFactory installItemFactory, IInstallFilePathFactory installFilePathFactory, IModuleRegistrationHelper moduleRegistrationHelper,
            InstallerConfiguration installerConfiguration, SoftwareModulesList softwareModulesList, KinesisBigDataClient analytics, InstallerSession session, IEventAggregator eventAggregator, ILog logger, ICleaner cleaner)
        {
            this.cleaner = cleaner;
            this.analytics = analytics;
            this.installItemFactory = installItemFactory;
            this.installFilePathFactory = installFilePathFactory;
            this.moduleRegistrationHelper = moduleRegistrationHelper;
            this.installerConfiguration = installerConfiguration;
            this.softwareModulesList = softwareModulesList;
            this.session = session;
            this.eventAggregator = eventAggregator;
            this.logger = logger;

            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            // Start ignores the command while a run is going or after one has finished.
            CommandUninstallAll = new DelegateCommand(() => Start());
            CommandCancelUninstallation = new DelegateCommand(CancelUninstallation);
            CommandExit = new DelegateCommand(Exit);
            // Going back is left to whatever handles the navigation event.
            CommandStartProcessAgain = new DelegateCommand(() => eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(NavigationDirection.Backward)));
            CommandLaunchUrl = new DelegateCommand<string>(CancellationPromptViewModel.LaunchUrl);
            DownloadLinkText = Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
            // Chosen once: a non-empty removal choice wins, otherwise every module the list
            // reports as installed.
            InstalledModulesList = new SoftwareModulesList(session.ModulesToUninstall.Count > 0
                ? session.ModulesToUninstall
                : softwareModulesList.Where(m => m.IsModuleInstalled()));
        }

        public ICommand CommandCancelUninstallation { get; private set; }
        public ICommand CommandExit { get; private set; }
        public DelegateCommand<string> CommandLaunchUrl { get; private set; }
        public ICommand CommandStartProcessAgain { get; private set; }
        public ICommand CommandUninstallAll { get; private set; }
        public string DownloadLinkText { get; set; }
        public Uri DownloadLinkTextUri => new Uri(DownloadLinkUrl);
        public string DownloadLinkUrl => $"http://www.{DownloadLinkText}";
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }
        public SoftwareModulesList InstalledModulesList { get; private set; }

        public bool IsAwaitingDecision
        {
            get { return isAwaitingDecision; }
            private set { SetProperty(ref isAwaitingDecision, value, "IsAwaitingDecision"); }
        }

        public bool IsFinishedUninstalling
        {
            get { return isFinishedUninstalling; }
            private set
            {
                SetProperty(ref isFinishedUninstalling, value, "IsFinishedUninstalling");
                // The two panel properties are computed from this value, so their notices are
                // raised with it.
                NotifyPropertyChanged("StackPanelFinishingUninstalling");
                NotifyPropertyChanged("StackPanelFinishingUninstalling2");
            }
        }

        public bool IsUninstalling
        {
            get { return isUninstalling; }
            private set { SetProperty(ref isUninstalling, value, "IsUninstalling"); }
        }

        /// <summary>
        /// The run started by the page; null before.
        /// </summary>
        public Task Running { get; private set; }

        /// <summary>
        /// Finished, and every module went.
        /// </summary>
        public bool StackPanelFinishingUninstalling => IsFinishedUninstalling && isAllUninstalled;

        /// <summary>
        /// Finished, but some module stayed.
        /// </summary>
        public bool StackPanelFinishingUninstalling2 => IsFinishedUninstalling && !isAllUninstalled;

        public double UninstallProgress
        {
            get { return uninstallProgress; }
            private set { SetProperty(ref uninstallProgress, value, "UninstallProgress"); }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// A choice made on the removal list starts at once; "uninstall all" waits for the user's yes.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A removal list choice starts at once; otherwise the page waits for the uninstall all
            // command.
            if (session.ModulesToUninstall.Count > 0)
            {
                Start();
            }
            else
            {
                IsAwaitingDecision = true;
            }
        }

        private void Start()
        {
            lock (myLock)
            {
                // A page that has finished never runs again, because isFinishedUninstalling is not
                // cleared here.
                if (isUninstalling || isFinishedUninstalling)
                {
                    return;
                }

                isUninstalling = true;
            }

            // The field was set directly under the lock, so the notice is raised by hand.
            NotifyPropertyChanged("IsUninstalling");
            IsAwaitingDecision = false;
            Running = Task.Factory.StartNew(Run);
        }

        private void Run()
        {
            var uninstalled = new List<IInstallItem>();
            // Dependants first, so nothing is removed while a module still to go relies on it.
            var modules = OrderDependantsFirst(InstalledModulesList);
            string installLocation = session.InstallLocation ?? ProductPageViewModel.DefaultInstallLocation;
            try
            {
                // A cancel ends the loop before the next module, and the rest stay installed.
                for (int i = 0; i < modules.Count && !IsCanceled(); i++)
                {
                    // A fresh item per module from its file path; the items are not shared with
                    // the install page.
                    var item = installItemFactory.Create(installFilePathFactory.GetFilePath(modules[i]), installLocation, modules[i]);
                    bool succeeded = Uninstall(item, i == modules.Count - 1);
                    if (succeeded)
                    {
                        uninstalled.Add(item);
                    }

                    InstallerEvents.Send(analytics, logger, succeeded ? "UninstallDone" : "UninstallFailed", modules[i], true);

                    // Percent of modules done: after 1 of 4 the bar shows 25.
                    UninstallProgress = 100.0 * (i + 1) / modules.Count;
                }

                // Only called when something went; the removed items go in the second item list.
                if (uninstalled.Count > 0)
                {
                    moduleRegistrationHelper.RegisterInstalledModulesAndDevices(softwareModulesList, new Dictionary<Device, List<UpdateModule>>(), new List<IInstallItem>(),
                        uninstalled, session.ProductList, installLocation, installerConfiguration);
                }
            }
            catch (Exception ex)
            {
                logger?.Error("Uninstallation failed: " + ex.Message, ex);
                ErrorMessagePromptRequest.Raise(new Confirmation { Title = Strings.UninstallingMessage, Content = ex.Message }, c => { });
            }

            // Example: 3 of 4 removed gives false and the second panel; an empty list gives 0 == 0
            // and true.
            isAllUninstalled = uninstalled.Count == modules.Count;
            // The bar is full at the end even after a cancel or an error.
            UninstallProgress = 100;
            lock (myLock)
            {
                isUninstalling = false;
            }

            NotifyPropertyChanged("IsUninstalling");
            // Set after isAllUninstalled, so the panel notices it raises read the final value.
            IsFinishedUninstalling = true;
        }

        /// <summary>
        /// Once no module of the product is left, the installer removes its own files as it ends.
        /// </summary>
        private void Exit()
        {
            // The installed check is made again now, not taken from the run's result; self cleanup
            // only happens after a run and with nothing left.
            if (IsFinishedUninstalling && !softwareModulesList.Any(m => m.IsModuleInstalled()))
            {
                try
                {
                    cleaner.CleanUp();
                }
                catch (Exception ex)
                {
                    // A failed cleanup is logged and the program still ends.
                    logger?.Error("Self-cleanup failed: " + ex.Message, ex);
                }
            }

            session.RequestExit();
        }

        private bool Uninstall(IInstallItem item, bool isLastModule)
        {
            UninstallationStatusEventArgs result = null;
            using (var finished = new ManualResetEvent(false))
            {
                // Subscribed before Uninstall so an immediate finish still reaches the handler.
                EventHandler<UninstallationStatusEventArgs> handler = (s, e) => { result = e; finished.Set(); };
                item.UninstallationFinishedEvent += handler;
                lock (myLock)
                {
                    currentItem = item;
                }

                // Started outside the lock, and no cancel check comes first; a cancel only reaches
                // the item through currentItem.
                item.Uninstall(true, isLastModule);
                // WaitOne returns only after the handler has stored result, so result is set when
                // it is read below.
                finished.WaitOne();
                item.UninstallationFinishedEvent -= handler;
                lock (myLock)
                {
                    currentItem = null;
                }
            }

            if (!result.UninstallationCompleted)
            {
                logger?.Error(result.ErrorMessage);
            }

            return result.UninstallationCompleted;
        }

        /// <summary>
        /// Before the run it ends the program; during it, it stops the running uninstaller and the
        /// modules after it stay.
        /// </summary>
        private void CancelUninstallation()
        {
            IInstallItem item;
            lock (myLock)
            {
                // Outside a run no flag is set, so the check below ends the program.
                if (!isUninstalling)
                {
                    item = null;
                }
                else
                {
                    cancelRequested = true;
                    item = currentItem;
                }
            }

            // During a run the flag was just set, so this goes on to stop the current item instead
            // of exiting.
            if (!IsCanceled())
            {
                session.RequestExit();
                return;
            }

            // Between modules there is no current item; the loop then sees the flag before the
            // next one.
            item?.Cancel();
        }

        private bool IsCanceled()
        {
            lock (myLock)
            {
                return cancelRequested;
            }
        }

        /// <summary>
        /// A module goes only when no module still to go depends on it.
        /// </summary>
        private static List<ISoftwareModule> OrderDependantsFirst(IEnumerable<ISoftwareModule> modules)
        {
            var remaining = modules.ToList();
            var ordered = new List<ISoftwareModule>();
            while (remaining.Count > 0)
            {
                // Picks the first module no other remaining module depends on; with [B, A] where A
                // depends on B, A goes first, then B. If every module is depended on, the first
                // remaining one is taken so the loop still ends.
                var next = remaining.FirstOrDefault(m => !remaining.Any(o => o != m && o.ModuleDependencies != null && o.ModuleDependencies.Contains(m.ModuleId)))
                           ?? remaining[0];
                ordered.Add(next);
                remaining.Remove(next);
            }

            return ordered;
        }
    }
}
