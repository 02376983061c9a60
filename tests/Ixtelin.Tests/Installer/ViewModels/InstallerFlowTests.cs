using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixtelin.DalveLioApp;
using Ixtelin.WelmeVia;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Unity;
using Xunit;

namespace Ixtelin.Tests.Installer.ViewModels
{
    /// <summary>
    /// The installer's flows through its pages' view models, from the splash page to the last page,
    /// against the update server stand-in.
    /// </summary>
    [Collection("InstallerShell")]
    public class InstallerFlowTests
    {
        /// <summary>
        /// Fragments for the modules added below: synapse is the primary module and depends on
        /// natasha, natasha is required, and audio depends on chroma.
        /// </summary>
        private const string Synapse = "<IsProductPrimaryModule>true</IsProductPrimaryModule><ModuleDependencies><ModuleDependency>natasha</ModuleDependency></ModuleDependencies>";
        private const string Natasha = "<IsRequired>true</IsRequired>";
        private const string Audio = "<ModuleDependencies><ModuleDependency>chroma</ModuleDependency></ModuleDependencies>";

        /// <summary>
        /// Each installer's content is its module id plus " installer", so sizes and downloaded
        /// files can be checked. For example, 17 + 17 characters give the total download size of 34
        /// checked below.
        /// </summary>
        private static InstallerShell ShellWithProduct(string synapseVersion = "1.0")
        {
            var shell = new InstallerShell();
            shell.AddModule("Synapse", "synapse", synapseVersion, "synapse installer", Synapse);
            shell.AddModule("Synapse", "natasha", "1.0", "natasha installer", Natasha);
            return shell;
        }

        private static void Wait(Task task)
        {
            // A page whose work never ends fails the test after 30 seconds instead of hanging the
            // run.
            Assert.True(task.Wait(30000), "the page's work didn't end");
        }

        /// <summary>
        /// A synchronization context with one thread of its own, as a UI thread's is.
        /// </summary>
        private sealed class UiThread : SynchronizationContext
        {
            /// <summary>
            /// One thread takes the queue in order, so posted actions run one at a time in the
            /// order they were posted. The queue is never completed, and the background thread only
            /// stops when the process ends.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public UiThread()
            {
                new Thread(() =>
                {
                    // Set on its own thread, so SynchronizationContext.Current inside posted
                    // actions is this instance, which the flow test compares against.
                    SetSynchronizationContext(this);
                    foreach (var action in queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only Post is overridden; the base Send still runs the callback on the caller's
                // thread.
                queue.Add(() => d(state));
            }

            /// <summary>
            /// Runs action on the thread, after what was posted before it, and waits for it.
            /// </summary>
            public void Run(Action action)
            {
                // The exception is caught on the UI thread and reported here, so it fails the
                // calling test and leaves the loop alive for later runs.
                Exception error = null;
                using (var done = new ManualResetEvent(false))
                {
                    Post(state =>
                    {
                        try { action(); } catch (Exception ex) { error = ex; }
                        done.Set();
                    }, null);
                    // A blocked UI thread fails the test instead of hanging it.
                    Assert.True(done.WaitOne(30000));
                }

                Assert.Null(error);
            }
        }

        [Fact]
        public void InstallDownloadsTheChosenAndTheRequiredModuleAndHandsThemToTheirInstallers()
        {
            using (var shell = ShellWithProduct())
            {
                shell.Start();
                var info = shell.WaitFor<IProductInfoViewModel>(InstallerPage.ProductInfo);
                Assert.Equal("synapse", info.ProductInfo.DisplayName);
                info.CommandGoToNext.Execute(null);

                var product = shell.WaitFor<IProductPageViewModel>(InstallerPage.ProductPage);
                var rows = product.SoftwareModules.ToDictionary(m => m.ModuleId);
                Assert.True(rows["natasha"].IsSelected);
                Assert.False(rows["natasha"].AllowSelect);
                Assert.True(rows["synapse"].IsSelected);
                Assert.Equal("synapse installer".Length + "natasha installer".Length, product.TotalDownloadSize);
                Assert.True(product.AllowInstallation);
                // As in the app, the page is made on the UI thread, whose buttons hear its commands there.
                var ui = new UiThread();
                InstallationPageViewModel installation = null;
                var heardOn = new ConcurrentQueue<SynchronizationContext>();
                // The command runs on the UI thread, so the installation page it makes, and the
                // handler added to it, belong to that thread.
                ui.Run(() =>
                {
                    product.CommandInstall.Execute();
                    installation = (InstallationPageViewModel)shell.ViewModel;
                    installation.CommandStartDownloads.CanExecuteChanged += (s, e) => heardOn.Enqueue(SynchronizationContext.Current);
                });
                Wait(installation.Running);
                // Running nothing waits until every notification posted before it has run, so all
                // the events are heard before they are checked.
                ui.Run(() => { });
                // Without this check, the next assertion would also pass on an empty queue.
                Assert.NotEmpty(heardOn);
                Assert.All(heardOn, c => Assert.Same(ui, c));
                // Natasha comes first because synapse depends on it.
                Assert.Equal(new[] { "natasha", "synapse" }, installation.Modules.Select(m => m.SoftwareModule.ModuleId));
                Assert.True(Directory.Exists(shell.Session.InstallLocation));
                foreach (var module in new[] { "natasha", "synapse" })
                {
                    // Each download lands in downloads/<module>/<module>.exe with the server's
                    // content.
                    Assert.Equal(module + " installer", File.ReadAllText(Path.Combine(shell.Root, "downloads", module, module + ".exe")));
                }

                // Off Windows no installer passes the signature check, so the installer is never run.
                Assert.All(installation.Modules, m => Assert.True(m.IsErrorVisible));
                Assert.All(installation.Modules, m => Assert.Equal(InstallerErrorCodes.InstallErrorInvalildSignature, m.InstallItem.ErrorCode));
                var failed = (FailedInstallationViewModel)shell.WaitFor<IFailedInstallationViewModel>(InstallerPage.FailedInstallation);
                // Four records are expected: a download start and a failure for each of the two
                // modules.
                Assert.True(shell.Analytics.WaitForRecords(4, 10000));
                Assert.Equal(2, shell.Analytics.Records.Count(r => r.Data.Contains("\"EventCategory\":\"Download\",\"EventAction\":\"Start\"")));
                Assert.Equal(2, shell.Analytics.Records.Count(r => r.Data.Contains("\"EventAction\":\"Failed\"")));

                // Retry runs the installation page again for what isn't installed.
                failed.CommandRetry.Execute(null);
                var again = (InstallationPageViewModel)shell.WaitFor<IInstallationPageViewModel>(InstallerPage.Installation);
                Wait(again.Running);
                // Neither module got installed, so the retry takes both again.
                Assert.Equal(new[] { "natasha", "synapse" }, again.Modules.Select(m => m.SoftwareModule.ModuleId));
            }
        }

        [Fact]
        public void AnInstallFolderThatCantBeMadeIsReportedAndTheProductPageStays()
        {
            using (var shell = ShellWithProduct())
            {
                shell.AddModule("Synapse", "audio", "1.0", "audio installer", Audio);
                shell.AddModule("Synapse", "chroma", "1.0", "chroma installer", "");
                shell.Start();
                shell.WaitFor<IProductInfoViewModel>(InstallerPage.ProductInfo).CommandGoToNext.Execute(null);
                var product = shell.WaitFor<IProductPageViewModel>(InstallerPage.ProductPage);
                // Select all, then unselect all: only the required module stays, not what audio depended on.
                product.CommandSelectAll.Execute();
                product.CommandSelectAll.Execute();
                Assert.Equal(new[] { "natasha" }, product.SoftwareModules.Where(m => m.IsSelected).Select(m => m.ModuleId));
                // A file sits where a parent folder should be, so the install folder under it
                // can't be created.
                string file = Path.Combine(shell.Root, "a-file");
                File.WriteAllText(file, "");
                product.InstallLocation = Path.Combine(file, "Ixtelin");
                Confirmation shown = null;
                product.ErrorMessagePromptRequest.Raised += (s, e) => shown = (Confirmation)e.Context;

                product.CommandInstall.Execute();

                Assert.NotNull(shown);
                // Only the text before the first placeholder is compared, since the rest depends
                // on the path.
                Assert.StartsWith(Ixtelin.WelmeVia.Resources.Strings.CreateDirectoryForDestinationFailedErrorMessageFormat.Split('{')[0], (string)shown.Content);
                // The failure keeps the product page; no installation page is shown.
                Assert.Equal(InstallerPage.ProductPage, shell.Page);
            }
        }

        [Fact]
        public void UpdateInstallsOnlyTheModuleWithANewerVersion()
        {
            using (var shell = ShellWithProduct("2.0"))
            {
                // Installed at 1.0 while the server has synapse at 2.0, so only synapse is newer.
                // Installed modules make the shell open on the uninstall selection page.
                shell.SetInstalled("synapse", "1.0");
                shell.SetInstalled("natasha", "1.0");
                shell.Start();
                var selection = shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection);
                Assert.True(selection.AreUpdatesAvailable);
                selection.CommandModify.Execute(null);

                var update = shell.WaitFor<IProductUpdatePageViewModel>(InstallerPage.ProductUpdatePage);
                // Back goes to the choice; the update page shown again is the one shown before.
                update.CommandGoBack.Execute(null);
                shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection).CommandModify.Execute(null);
                // Going back keeps the update page's view model instead of making a new one.
                Assert.Same(update, shell.WaitFor<IProductUpdatePageViewModel>(InstallerPage.ProductUpdatePage));
                Assert.Equal(new[] { "synapse" }, update.SoftwareModules.Select(m => m.ModuleId));
                Assert.True(update.SoftwareModules[0].IsSelected);
                update.CommandUpdate.Execute();

                var installation = (InstallationPageViewModel)shell.ViewModel;
                Wait(installation.Running);
                Assert.Equal("synapse", installation.Modules.Single().SoftwareModule.ModuleId);
                Assert.Equal("synapse installer", File.ReadAllText(Path.Combine(shell.Root, "downloads", "synapse", "synapse.exe")));
            }
        }

        [Fact]
        public void RepairOfModulesAtTheServersVersionRunsDependenciesFirstAndEndsOnTheFinishedPage()
        {
            using (var shell = ShellWithProduct())
            {
                // Required, so that at the server's version they are not run again.
                shell.AddModule("Synapse", "audio", "1.0", "audio installer", Natasha + Audio);
                shell.AddModule("Synapse", "chroma", "1.0", "chroma installer", Natasha);
                shell.SetInstalled("natasha", "1.0");
                shell.SetInstalled("audio", "1.0");
                shell.SetInstalled("chroma", "1.0");
                shell.Start();
                var selection = shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection);
                Assert.False(selection.AreUpdatesAvailable);
                selection.CommandRepair.Execute();

                var installation = (InstallationPageViewModel)shell.ViewModel;
                Wait(installation.Running);
                // Chroma comes before audio, which depends on it. Synapse isn't installed, so it
                // isn't in the list.
                Assert.Equal(new[] { "chroma", "audio", "natasha" }, installation.Modules.Select(m => m.SoftwareModule.ModuleId));
                Assert.All(installation.Modules, m => Assert.True(m.IsSuccessfulVisible));
                var finished = shell.WaitFor<IFinishedInstallationViewModel>(InstallerPage.FinishedInstallation);
                Assert.False(finished.IsLaunchAppsVisible);
                finished.CommandExitApplication.Execute();
                // A zero wait works because exiting is signalled before the command returns.
                Assert.True(shell.Exited.WaitOne(0));
            }
        }

        [Fact]
        public void UninstallRemovesTheChosenModuleKeepsTheOthersAndTellsTheUpdateService()
        {
            using (var shell = ShellWithProduct())
            {
                shell.AddModule("Synapse", "chroma", "1.0", "chroma installer", "<IsOptionalModule>true</IsOptionalModule>");
                shell.SetInstalled("synapse", "1.0");
                shell.SetInstalled("natasha", "1.0");
                shell.SetInstalled("chroma", "1.0");
                shell.Start();
                shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection).CommandModify.Execute(null);

                var removal = shell.WaitFor<IProductUninstallPageViewModel>(InstallerPage.ProductUninstallPage);
                // Nothing is chosen yet, so uninstalling is not allowed.
                Assert.False(removal.CommandUninstall.CanExecute());
                removal.SoftwareModulesFlattened.Single(m => m.ModuleId == "chroma").IsSelected = true;
                removal.CommandUninstall.Execute();

                var uninstall = (UninstallAllViewModel)shell.WaitFor<IUninstallAllViewModel>(InstallerPage.UninstallAll);
                Wait(uninstall.Running);
                Assert.True(uninstall.IsFinishedUninstalling);
                Assert.True(uninstall.StackPanelFinishingUninstalling);
                Assert.Null(shell.InstalledVersion("chroma"));
                Assert.Equal("1.0", shell.InstalledVersion("synapse"));
                Assert.Equal("1.0", shell.InstalledVersion("natasha"));
                // The service is called exactly once, for the one removed module.
                var removed = shell.Service.Calls.Single();
                Assert.Equal("RemoveModule", removed.Name);
                Assert.Equal("Synapse", removed.Values["product"]);
                Assert.Equal("chroma", removed.Values["module"]);
                Assert.True(shell.Analytics.WaitForRecords(1, 10000));
                Assert.Contains("\"EventCategory\":\"Uninstall\"", shell.Analytics.Records.Single().Data);
            }
        }

        [Fact]
        public void UninstallAllRemovesEveryModuleAndTheInstallerCleansUpAsItEnds()
        {
            // The list is deleted first, so finding it after exit shows that this run wrote it.
            string list = Path.Combine(Path.GetTempPath(), "DalveLioFiles.xml");
            File.Delete(list);
            using (var shell = ShellWithProduct())
            {
                Directory.CreateDirectory(Path.Combine(shell.Root, "app"));
                Directory.CreateDirectory(Path.Combine(shell.Root, "downloads"));
                shell.SetInstalled("synapse", "1.0");
                shell.SetInstalled("natasha", "1.0");
                shell.Start();
                shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection).CommandUninstallAll.Execute();

                var uninstall = (UninstallAllViewModel)shell.WaitFor<IUninstallAllViewModel>(InstallerPage.UninstallAll);
                uninstall.CommandUninstallAll.Execute(null);
                Wait(uninstall.Running);
                Assert.Null(shell.InstalledVersion("synapse"));
                Assert.Null(shell.InstalledVersion("natasha"));

                uninstall.CommandExit.Execute(null);
                Assert.True(shell.Exited.WaitOne(0));
                Assert.True(File.Exists(list));
            }
        }

        [Fact]
        public void RemovingAModuleRemovesTheModulesThatDependOnIt()
        {
            using (var shell = ShellWithProduct())
            {
                shell.SetInstalled("synapse", "1.0");
                shell.SetInstalled("natasha", "1.0");
                shell.Start();
                shell.WaitFor<IUninstallSelectionViewModel>(InstallerPage.UninstallSelection).CommandModify.Execute(null);

                var rows = shell.WaitFor<IProductUninstallPageViewModel>(InstallerPage.ProductUninstallPage).SoftwareModulesFlattened.ToDictionary(m => m.ModuleId);
                // Synapse depends on natasha, so removing natasha selects synapse too. Keeping
                // synapse then keeps natasha.
                rows["natasha"].IsSelected = true;
                Assert.True(rows["synapse"].IsSelected);
                rows["synapse"].IsSelected = false;
                Assert.False(rows["natasha"].IsSelected);
            }
        }

        [Fact]
        public void NetworkDownLeadsToTheNetworkErrorPageAndRetryToTheSplash()
        {
            using (var shell = ShellWithProduct())
            {
                // With the server gone before start, every request fails.
                shell.Server.Dispose();
                shell.Start();
                var error = shell.WaitFor<INetworkErrorViewModel>(InstallerPage.NetworkError);
                // No module list was read from the server.
                Assert.Empty(shell.Container.Resolve<SoftwareModulesList>());

                error.CommandRetry.Execute(null);
                // Retry goes back through the splash page, which fails again and returns to the
                // network error page.
                shell.WaitFor<INetworkErrorViewModel>(InstallerPage.NetworkError);
                error.CommandCancelInstallation.Execute(null);
                Assert.True(shell.Exited.WaitOne(0));
            }
        }

        [Fact]
        public void AFailedDownloadStopsTheRunAtTheNetworkErrorPromptWhoseRetryDownloadsAgain()
        {
            using (var shell = ShellWithProduct())
            {
                shell.Start();
                shell.WaitFor<IProductInfoViewModel>(InstallerPage.ProductInfo).CommandGoToNext.Execute(null);
                var product = shell.WaitFor<IProductPageViewModel>(InstallerPage.ProductPage);
                // The file changes on the server after the manifest: its checksum no longer matches.
                string file = Path.Combine(shell.Data, "Synapse", "synapse", "1.0", "synapse.exe");
                // The file is overwritten after the manifest was read, so the download no longer
                // matches.
                File.WriteAllText(file, "corrupted installer");
                product.CommandInstall.Execute();

                var installation = (InstallationPageViewModel)shell.ViewModel;
                Wait(installation.Running);
                var synapse = installation.Modules.Single(m => m.SoftwareModule.ModuleId == "synapse");
                Assert.True(synapse.IsErrorVisible);
                Assert.True(installation.IsErrorVisible);
                Assert.Equal(synapse.StatusMessage, installation.ErrorPromptMessage);
                // The download that failed its check isn't kept.
                Assert.False(File.Exists(Path.Combine(shell.Root, "downloads", "synapse", "synapse.exe")));
                // No installer ran, so every install item's error code stays None.
                Assert.All(installation.Modules, m => Assert.Equal(InstallerErrorCodes.None, m.InstallItem.ErrorCode));
                Assert.Equal(InstallerPage.Installation, shell.Page);

                // Restoring the file lets the retry download succeed. The run still ends on the
                // failed page, since the signature check fails off Windows.
                File.WriteAllText(file, "synapse installer");
                installation.CommandRetry.Execute(null);
                Wait(installation.Running);
                Assert.False(installation.IsErrorVisible);
                Assert.Equal("synapse installer", File.ReadAllText(Path.Combine(shell.Root, "downloads", "synapse", "synapse.exe")));
                shell.WaitFor<IFailedInstallationViewModel>(InstallerPage.FailedInstallation);
            }
        }

        [Fact]
        public void CancelDuringTheInstallationStopsItAndEndsTheProgram()
        {
            using (var shell = new InstallerShell())
            {
                // Large enough that the cancel comes while it downloads.
                shell.AddModule("Synapse", "natasha", "1.0", new string('n', 20000000), Natasha);
                // Natasha is added first with 20,000,000 characters, so its download is still
                // running when the cancel comes.
                shell.AddModule("Synapse", "synapse", "1.0", "synapse installer", Synapse);
                shell.Start();
                shell.WaitFor<IProductInfoViewModel>(InstallerPage.ProductInfo).CommandGoToNext.Execute(null);
                shell.WaitFor<IProductPageViewModel>(InstallerPage.ProductPage).CommandInstall.Execute();

                var installation = (InstallationPageViewModel)shell.ViewModel;
                // The prompt is shown before cancelling, as a user would see it.
                installation.CommandShowCancelPrompt.Execute();
                Assert.True(installation.IsCancellationPromptVisible);
                installation.CommandCancel.Execute();
                Wait(installation.Running);

                Assert.True(shell.Exited.WaitOne(0));
                Assert.Equal(InstallerPage.Installation, shell.Page);
                Assert.All(installation.Modules, m => Assert.True(m.IsErrorVisible));
                // The partial download is not left behind, and nothing is recorded as installed.
                Assert.False(File.Exists(Path.Combine(shell.Root, "downloads", "natasha", "natasha.exe")));
                Assert.Null(shell.InstalledVersion("natasha"));
            }
        }
    }
}
