/*
 * Runs one install pass on a background task in two phases: every row is downloaded first, and
 * only when all downloads succeed are the rows installed one by one. Start, on the caller's
 * thread, builds the rows and launches Run; Cancel, from the prompt, may arrive at any time. The
 * two sides share isRunning, cancelRequested and the step in progress (currentDownload or
 * currentInstall), all read and written under myLock, so a cancel either stops a step before it
 * starts or finds it and stops it. Every download, install and uninstall is waited on by
 * subscribing to the item's finished event and blocking on a ManualResetEvent. Progress goes to
 * the task bar as a share of two steps per row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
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
    /// Downloads, then installs, the modules the product page chose, one row (ModuleInstallViewModel)
    /// per module, and registers what got installed with the update service. A failed download stops
    /// the run before any install and shows the network error prompt (retry, cancel). A cancel stops
    /// the running step, removes what this run installed and ends the program. When all is done it
    /// moves on; the shell picks the finished or the failed page from the rows.
    /// </summary>
    public class InstallationPageViewModel : CancellationPromptViewModel, IInstallationPageViewModel, INavigationAware
    {
        private readonly IDownloadItemFactory downloadItemFactory;
        private readonly IInstallFilePathFactory installFilePathFactory;
        private readonly InstallerConfiguration installerConfiguration;
        private readonly IInstallItemFactory installItemFactory;
        private readonly KinesisBigDataClient analytics;
        private readonly ILog logger;
        private readonly IModuleInstallViewModelFactory moduleInstallViewModelFactory;
        private readonly IModuleRegistrationHelper moduleRegistrationHelper;
        private readonly SoftwareModulesList softwareModulesList;
        /// <summary>
        /// Guards isRunning, cancelRequested, currentDownload and currentInstall, which the run's
        /// task and the cancel command both touch.
        /// </summary>
        private readonly object myLock = new object();

        /// <summary>
        /// Set by Cancel and cleared by Start; checked before each download and each install, and
        /// read once more at the end of the run.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// The download Cancel must stop, or null between steps.
        /// </summary>
        private IDownloadItem currentDownload;
        /// <summary>
        /// The install Cancel must stop, or null between steps.
        /// </summary>
        private IInstallItem currentInstall;
        private string errorPromptMessage;
        private TimeSpan installationTimeLeft;
        private bool isErrorVisible;
        private bool isRunning;
        private int marketingMaterialItemNumber;
        private MarketingMaterial selectedMarketingMaterial;
        private string status;

        public InstallationPageViewModel(IDownloadItemFactory downloadItemFactory, IInstallItemFactory installItemFactory, IModuleInstallViewModelFactory moduleInstallViewModelFactory,
            IInstallFilePathFactory installFilePathFactory, IModuleRegistrationHelper moduleRegistrationHelper, InstallerConfiguration installerConfiguration,
            SoftwareModulesList softwareModulesList, KinesisBigDataClient analytics, InstallerSession session, IEventAggregator eventAggregator, ILog logger) : base(session, eventAggregator)
        {
            this.analytics = analytics;
            this.downloadItemFactory = downloadItemFactory;
            this.installItemFactory = installItemFactory;
            this.moduleInstallViewModelFactory = moduleInstallViewModelFactory;
            this.installFilePathFactory = installFilePathFactory;
            this.moduleRegistrationHelper = moduleRegistrationHelper;
            this.installerConfiguration = installerConfiguration;
            this.softwareModulesList = softwareModulesList;
            this.logger = logger;

            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            // Disabled while a run is going; retry is the same command object, so retrying after a
            // network error is simply starting again.
            CommandStartDownloads = new DelegateCommand(() => Start(), () => !IsRunning);
            CommandRetry = CommandStartDownloads;
            // The network error prompt's cancel shares the page's own cancel command.
            CommandCancelInstallation = CommandCancel;
            CommandGoBack = new DelegateCommand(() => Navigate(NavigationDirection.Backward), () => !IsRunning);
            // Moves forward or back through the materials; ShowMarketingMaterial wraps the index,
            // so both ends loop round.
            CommandGoToNextMarketingMaterial = new DelegateCommand(() => ShowMarketingMaterial(MarketingMaterialItemNumber + 1));
            CommandGoToPreviousMarketingMaterial = new DelegateCommand(() => ShowMarketingMaterial(MarketingMaterialItemNumber - 1));

            Modules = new ObservableCollection<IModuleInstallViewModel>();
            // The materials of all chosen modules in module order; modules with no list add
            // nothing.
            MarketingMaterials = new ObservableCollection<MarketingMaterial>(
                Session.ModulesToInstall.Where(m => m.AdditionalMarketingMaterial != null).SelectMany(m => m.AdditionalMarketingMaterial));
            // Selects the first material, or does nothing when there is none.
            ShowMarketingMaterial(0);
            ProgressHeader = Session.ProductName;
            ErrorPromptHeader = Strings.NetworkErrorHeaderMessage;
        }

        public ICommand CommandCancelInstallation { get; private set; }
        public DelegateCommand CommandGoBack { get; private set; }
        public DelegateCommand CommandGoToNextMarketingMaterial { get; private set; }
        public DelegateCommand CommandGoToPreviousMarketingMaterial { get; private set; }
        public ICommand CommandRetry { get; private set; }
        public DelegateCommand CommandStartDownloads { get; private set; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }
        public string ErrorPromptHeader { get; private set; }

        public string ErrorPromptMessage
        {
            get { return errorPromptMessage; }
            private set { SetProperty(ref errorPromptMessage, value, "ErrorPromptMessage"); }
        }

        public TimeSpan InstallationTimeLeft
        {
            get { return installationTimeLeft; }
            private set { SetProperty(ref installationTimeLeft, value, "InstallationTimeLeft"); }
        }

        /// <summary>
        /// Derived from IsRunning; the IsRunning setter raises the change notice for this and the
        /// next two properties.
        /// </summary>
        public bool IsCancelVisible => IsRunning;

        public bool IsErrorVisible
        {
            get { return isErrorVisible; }
            private set { SetProperty(ref isErrorVisible, value, "IsErrorVisible"); }
        }

        /// <summary>
        /// Running stays set once a run has begun, so after the first start these buttons stay
        /// hidden even when the run has ended.
        /// </summary>
        public bool IsGoBackVisible => !IsRunning && Running == null;

        public bool IsStartDownloadsVisible => !IsRunning && Running == null;

        public int MarketingMaterialItemNumber
        {
            get { return marketingMaterialItemNumber; }
            private set { SetProperty(ref marketingMaterialItemNumber, value, "MarketingMaterialItemNumber"); }
        }

        public ObservableCollection<MarketingMaterial> MarketingMaterials { get; set; }
        public ObservableCollection<IModuleInstallViewModel> Modules { get; set; }

        public string ProgressButton { get; private set; }
        public string ProgressHeader { get; private set; }
        public string ProgressionButtonToolTip { get; private set; }

        /// <summary>
        /// The run started by the page; null before.
        /// </summary>
        public Task Running { get; private set; }

        public MarketingMaterial SelectedMarketingMaterial
        {
            get { return selectedMarketingMaterial; }
            set { SetProperty(ref selectedMarketingMaterial, value, "SelectedMarketingMaterial"); }
        }

        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value, "Status"); }
        }

        private bool IsRunning
        {
            // Read under the lock because the task and the cancel command read it from different
            // threads.
            get { lock (myLock) { return isRunning; } }
            set
            {
                // The field is written under the lock, but the notices are raised after it is
                // released.
                lock (myLock)
                {
                    isRunning = value;
                }

                NotifyPropertyChanged("IsCancelVisible");
                NotifyPropertyChanged("IsGoBackVisible");
                NotifyPropertyChanged("IsStartDownloadsVisible");
                // Commands bound to the running state are told to re-check CanExecute.
                CommandStartDownloads.RaiseCanExecuteChanged();
                CommandGoBack.RaiseCanExecuteChanged();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The page starts its work as soon as it is shown.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // If a run is already going, Start returns without doing anything, so showing the page
            // again starts no second run.
            Start();
        }

        /// <summary>
        /// Builds one row per module and starts the run in the background (again, after a failed run).
        /// </summary>
        private void Start()
        {
            // Checking and setting isRunning in one lock means two calls cannot both pass and
            // start two runs.
            lock (myLock)
            {
                if (isRunning)
                {
                    return;
                }

                isRunning = true;
                // A new run starts with no cancel pending.
                cancelRequested = false;
            }

            // The field is already true; going through the property raises the notices and command
            // updates.
            IsRunning = true;
            IsErrorVisible = false;
            // With no location in the session the product page's default is used.
            string installLocation = Session.InstallLocation ?? ProductPageViewModel.DefaultInstallLocation;
            Modules.Clear();
            // Again after an error: what this run's earlier tries installed stays as it is.
            var installedIds = Session.InstalledItems.SelectMany(i => i.GetAllModuleIds()).ToList();
            foreach (ISoftwareModule module in Session.ModulesToInstall.Where(m => !installedIds.Contains(m.ModuleId)))
            {
                // A module without a file has nothing to download; its install only records it.
                string filePath = installFilePathFactory.GetFilePath(module);
                // A null file path gives no download item, and Download then counts that row as
                // downloaded.
                IDownloadItem downloadItem = filePath != null ? downloadItemFactory.Create(module, filePath) : null;
                IInstallItem installItem = installItemFactory.Create(filePath, installLocation, module);
                Modules.Add(moduleInstallViewModelFactory.Create(downloadItem, installItem, module));
            }

            // Run gets a copy of the rows, so a later Modules.Clear from another Start does not
            // change the list the task walks.
            Running = Task.Factory.StartNew(() => Run(Modules.ToList(), installLocation));
        }

        private void Run(List<IModuleInstallViewModel> rows, string installLocation)
        {
            // Items whose install completed in this run; used for rollback on cancel or for
            // registration otherwise.
            var installed = new List<IInstallItem>();
            try
            {
                ReportTaskbarProgress(0);
                // Two steps per row, one download and one install: with 3 rows there are 6 steps,
                // and after all downloads the bar stands at 3 of 6.
                int steps = rows.Count * 2, done = 0;
                var downloaded = new List<IModuleInstallViewModel>();
                foreach (var row in rows)
                {
                    // A cancel stops the download phase before the next row; rows after it are
                    // never downloaded.
                    if (IsCanceled())
                    {
                        break;
                    }

                    Status = row.SoftwareModule.DisplayName;
                    InstallerEvents.Send(analytics, logger, "DownloadStart", row.SoftwareModule);
                    // Sums the sizes of the rows from the current one on, as long as each earlier
                    // download succeeded; with 4 rows and 1 done, the last 3 count.
                    InstallationTimeLeft = EstimateTimeLeft(rows.Skip(downloaded.Count));
                    // A failed download does not end the loop; the remaining rows are still tried.
                    if (Download(row))
                    {
                        downloaded.Add(row);
                    }

                    // A failed download still counts as a finished step.
                    SetProgress(++done, steps);
                }

                // Without all its files the run installs nothing: the network error prompt offers
                // to try again.
                bool allDownloaded = downloaded.Count == rows.Count;
                // Install progress always starts from the halfway mark, even if the download loop
                // ended early.
                done = rows.Count;
                // With a missing download the loop runs zero times; a cancel is checked before
                // each install.
                for (int i = 0; i < downloaded.Count && allDownloaded && !IsCanceled(); i++)
                {
                    Status = Strings.InstallingMessage;
                    // Only the final install is told it is the last one.
                    bool succeeded = Install(downloaded[i], i == downloaded.Count - 1);
                    if (succeeded)
                    {
                        // A failed install leaves its item out, so it is neither rolled back nor
                        // registered, but it still sends its event and moves the bar.
                        installed.Add(downloaded[i].InstallItem);
                    }

                    InstallerEvents.Send(analytics, logger, succeeded ? "InstallDone" : "InstallFailed", downloaded[i].SoftwareModule);

                    SetProgress(++done, steps);
                }

                InstallationTimeLeft = TimeSpan.Zero;
                // After a cancel, rows are marked canceled, what this run installed is removed,
                // and the program ends without registering anything.
                if (IsCanceled())
                {
                    // A row whose download had just started when the cancel came shows it now.
                    foreach (var row in rows)
                    {
                        row.InstallationCanceled();
                    }

                    // Each installed item came from one of these rows, so RollBack can always find
                    // its row.
                    RollBack(rows, installed);
                    Status = Strings.UserCanceledMessage;
                    Session.RequestExit();
                    return;
                }

                // Recorded in the session before registration; this is also what makes a later
                // start skip these modules.
                Session.InstalledItems.AddRange(installed);
                Register(installed, installLocation);
                // When any row shows an error, the last status text stays; otherwise the
                // completion message replaces it.
                Status = rows.Any(r => r.IsErrorVisible) ? Status : Strings.InstallCompletedSuccessfullyMessage;
            }
            catch (Exception ex)
            {
                logger?.Error("Installation failed: " + ex.Message, ex);
                Status = ex.Message;
            }
            finally
            {
                // Clearing the flag here, whatever happened, lets retry start a new run; progress
                // 1 also clears the task bar state.
                IsRunning = false;
                ReportTaskbarProgress(1);
            }

            // A visible network error keeps the page for retry or cancel; otherwise the run moves
            // on, also after an exception.
            if (!IsCanceled() && !IsErrorVisible)
            {
                Navigate(NavigationDirection.Forward);
            }
        }

        /// <summary>
        /// Starts the row's download and waits for its end; a failed download shows the network
        /// error prompt's text.
        /// </summary>
        private bool Download(IModuleInstallViewModel row)
        {
            // A module without a file has nothing to fetch and counts as downloaded.
            if (row.DownloadItem == null)
            {
                return true;
            }

            DownloadStatusEventArgs result = null;
            using (var finished = new ManualResetEvent(false))
            {
                // Subscribed before Start so a download that ends at once still reaches this
                // handler.
                EventHandler<DownloadStatusEventArgs> handler = (s, e) => { result = e; finished.Set(); };
                row.DownloadItem.DownloadFinishedEvent += handler;
                bool started;
                lock (myLock)
                {
                    // A cancel either comes before (nothing starts) or finds the download to stop.
                    currentDownload = row.DownloadItem;
                    // Start runs inside the lock, so Cancel either sets cancelRequested first and
                    // nothing starts, or finds this download in currentDownload and stops it.
                    started = !cancelRequested && row.DownloadItem.Start(true);
                }

                // A download that did not start is not waited on; result stays null and counts as
                // a failure.
                if (started)
                {
                    finished.WaitOne();
                }

                // Unsubscribed so later events from the item cannot write to this call's locals.
                row.DownloadItem.DownloadFinishedEvent -= handler;
                lock (myLock)
                {
                    currentDownload = null;
                }
            }

            // No result means the download never started; a result that did not complete is a
            // failure too.
            if (result == null || !result.DownloadCompleted)
            {
                // The download's own error text is shown when it has one, else the general network
                // error message.
                ErrorPromptMessage = result != null && !string.IsNullOrEmpty(result.ErrorMessage) ? result.ErrorMessage : Strings.NetworkErrorMessage;
                // A failure caused by a cancel does not bring up the network error prompt.
                IsErrorVisible = !IsCanceled();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the row's installer and waits for its end; a restart asked by an installer is kept for
        /// the finished page.
        /// </summary>
        private bool Install(IModuleInstallViewModel row, bool isLastModule)
        {
            InstallationStatusEventArgs result = null;
            using (var finished = new ManualResetEvent(false))
            {
                // Same wait pattern as Download: subscribe first, then start, then block until the
                // finished event.
                EventHandler<InstallationStatusEventArgs> handler = (s, e) => { result = e; finished.Set(); };
                row.InstallItem.InstallationFinishedEvent += handler;
                bool started;
                lock (myLock)
                {
                    currentInstall = row.InstallItem;
                    started = !cancelRequested;
                    if (started)
                    {
                        // Install is called inside the lock, so Cancel sees either cancelRequested
                        // set before any start or this item in currentInstall.
                        row.InstallItem.Install(false, true, isLastModule);
                    }
                }

                if (started)
                {
                    finished.WaitOne();
                }
                row.InstallItem.InstallationFinishedEvent -= handler;
                lock (myLock)
                {
                    currentInstall = null;
                }
            }

            // Null only when the install never started because of a cancel.
            if (result == null)
            {
                return false;
            }

            // The restart request is kept whether or not the install reports completion; the
            // return value comes only from InstallationCompleted.
            if (result.ErrorCode == InstallerErrorCodes.RestartRequired)
            {
                Session.IsRestartRequired = true;
            }

            return result.InstallationCompleted;
        }

        /// <summary>
        /// Removes, last first, what this run installed before the cancel.
        /// </summary>
        private void RollBack(List<IModuleInstallViewModel> rows, List<IInstallItem> installed)
        {
            // Reverse order: installed A, B, C are removed as C, B, A, and A, at index 0, is the
            // one flagged as last.
            for (int i = installed.Count - 1; i >= 0; i--)
            {
                var item = installed[i];
                // The row is switched to its uninstall display before the uninstall starts.
                rows.First(r => r.InstallItem == item).Uninstallation();
                using (var finished = new ManualResetEvent(false))
                {
                    EventHandler<UninstallationStatusEventArgs> handler = (s, e) => finished.Set();
                    item.UninstallationFinishedEvent += handler;
                    item.Uninstall(true, i == 0);
                    // Each uninstall is waited on before the next, and its outcome is not checked.
                    finished.WaitOne();
                    item.UninstallationFinishedEvent -= handler;
                }
            }
        }

        /// <summary>
        /// Tells the update service what this run installed.
        /// </summary>
        private void Register(List<IInstallItem> installed, string installLocation)
        {
            // With nothing installed the update service is not called.
            if (installed.Count == 0)
            {
                return;
            }

            try
            {
                // This run's items go in the first item list and an empty list in the second; the
                // uninstall page passes them the other way round.
                moduleRegistrationHelper.RegisterInstalledModulesAndDevices(softwareModulesList, new Dictionary<Device, List<UpdateModule>>(), installed,
                    new List<IInstallItem>(), Session.ProductList, installLocation, installerConfiguration);
            }
            catch (Exception ex)
            {
                // A failed registration is only logged; the run still counts as done.
                logger?.Error("Registering the installed modules failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The prompt's "yes": stops the running download or installer; the run then removes what it
        /// installed and ends the program. Before or after the run it just ends the program.
        /// </summary>
        protected override void Cancel()
        {
            IDownloadItem download;
            IInstallItem install;
            lock (myLock)
            {
                // With no run going, the base page's cancel handles it.
                if (!isRunning)
                {
                    base.Cancel();
                    return;
                }

                // The flag and the current step are taken in one lock, so the run cannot start a
                // new step between them.
                cancelRequested = true;
                download = currentDownload;
                install = currentInstall;
            }

            CommandHideCancelPrompt.Execute();
            // Rows are marked canceled at once instead of waiting for the run to notice.
            foreach (var row in Modules)
            {
                row.InstallationCanceled();
            }

            // Stopped outside the lock; the stopped step's finished event then releases the run's
            // wait, and the run goes on to rollback.
            download?.Stop();
            install?.Cancel();
        }

        private bool IsCanceled()
        {
            lock (myLock)
            {
                return cancelRequested;
            }
        }

        /// <summary>
        /// Time for the bytes still to download at the speed of the last download.
        /// </summary>
        private TimeSpan EstimateTimeLeft(IEnumerable<IModuleInstallViewModel> remaining)
        {
            // Uses the speed of the last row with a positive rate; with none yet the estimate is
            // zero.
            var last = Modules.LastOrDefault(m => m.DownloadItem != null && m.DownloadItem.DownloadBytesPerSecond > 0);
            if (last == null)
            {
                return TimeSpan.Zero;
            }

            long bytes = remaining.Sum(m => m.SoftwareModule.SizeBytes);
            // Example: 50,000,000 bytes left at 5,000,000 bytes per second gives 10 seconds.
            return TimeSpan.FromSeconds(bytes / last.DownloadItem.DownloadBytesPerSecond);
        }

        /// <summary>
        /// Share of the run done, 0 to 1: downloads and installs count alike.
        /// </summary>
        private void SetProgress(int done, int steps)
        {
            // With no rows there are no steps, and the bar counts as full.
            ReportTaskbarProgress(steps == 0 ? 1 : (double)done / steps);
        }

        private void ShowMarketingMaterial(int number)
        {
            if (MarketingMaterials.Count == 0)
            {
                return;
            }

            // Wraps round: with 3 materials, -1 becomes 2 and 3 becomes 0.
            MarketingMaterialItemNumber = (number + MarketingMaterials.Count) % MarketingMaterials.Count;
            SelectedMarketingMaterial = MarketingMaterials[MarketingMaterialItemNumber];
        }

        /// <summary>
        /// The task bar's progress is a WPF type; where WPF isn't there (Mono) there is no task bar to
        /// show it, so the call is kept out of the methods that run everywhere.
        /// </summary>
        private void ReportTaskbarProgress(double progress)
        {
            try
            {
                // Type load failures are raised when this call's target is compiled, which happens
                // inside the try and is then ignored.
                PublishTaskbarProgress(progress);
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
            }
        }

        /// <summary>
        /// Kept out of inlining so the WPF task bar types are only loaded when this method itself
        /// is compiled, not with its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishTaskbarProgress(double progress)
        {
            // Progress of 1 or more hides the task bar progress; anything less shows it as normal
            // progress.
            var state = progress >= 1 ? System.Windows.Shell.TaskbarItemProgressState.None : System.Windows.Shell.TaskbarItemProgressState.Normal;
            EventAggregator.GetEvent<TaskbarProgressEvent>().Publish(new TaskbarProgressEventArgs(state, progress));
        }
    }
}
