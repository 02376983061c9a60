using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Ixtelin.DalveLioApp;
using Ixtelin.Stubs;
using Ixtelin.WelmeVia;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace Ixtelin.Tests.Installer.ViewModels
{
    /// <summary>
    /// DisableParallelization keeps this collection from running beside other collections as well
    /// as within itself.
    /// </summary>
    [CollectionDefinition("InstallerShell", DisableParallelization = true)]
    public class InstallerShellCollection
    {
    }

    /// <summary>
    /// The installer as DalveLio joins it, without its WPF window: the app's container (Bootstrapper)
    /// and page navigation (PageNavigation, PageFlow), with each page's view model, resolved the way the
    /// page's constructor gets it, in place of the page. The update server stand-in runs on a free
    /// loopback port with a temp data folder, the update service's stand-in beside it; modules keep
    /// their installed version under a registry key of their own. The analytics servers' stand-in is named by the process-wide settings, so
    /// these tests run alone (InstallerShell collection).
    /// </summary>
    public sealed class InstallerShell : IDisposable
    {
        /// <summary>
        /// Each page maps to the view-model interface resolved for it; a page missing here makes
        /// navigation's lookup throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<InstallerPage, Type> PageViewModels = new Dictionary<InstallerPage, Type>
        {
            { InstallerPage.Initialization, typeof(IProductInitializationViewModel) },
            { InstallerPage.NetworkError, typeof(INetworkErrorViewModel) },
            { InstallerPage.ProductInfo, typeof(IProductInfoViewModel) },
            { InstallerPage.ProductPage, typeof(IProductPageViewModel) },
            { InstallerPage.ProductUpdatePage, typeof(IProductUpdatePageViewModel) },
            { InstallerPage.Installation, typeof(IInstallationPageViewModel) },
            { InstallerPage.FinishedInstallation, typeof(IFinishedInstallationViewModel) },
            { InstallerPage.FailedInstallation, typeof(IFailedInstallationViewModel) },
            { InstallerPage.UninstallSelection, typeof(IUninstallSelectionViewModel) },
            { InstallerPage.ProductUninstallPage, typeof(IProductUninstallPageViewModel) },
            { InstallerPage.UninstallAll, typeof(IUninstallAllViewModel) },
        };

        private readonly PageNavigation navigation;
        /// <summary>
        /// Guards Navigate, Show and WaitFor's check, so Page and ViewModel are always read as a
        /// pair from the same step.
        /// </summary>
        private readonly object pageLock = new object();

        public InstallerShell()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixtelin-vm-" + Guid.NewGuid().ToString("N"));
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Data);
            // The key ends in the root's unique folder name ("ixtelin-vm-" plus 32 hex digits), so
            // each shell keeps its own module versions and Dispose can remove them.
            RegistryKey = @"HKEY_CURRENT_USER\Software\IxtelinTests\" + Path.GetFileName(Root);
            Server = new UpdateServer(0, Data);
            Server.Start();
            Service = new UpdateService(0);
            Service.Start();
            Analytics = new AnalyticsServer(0);
            Analytics.Start();
            // These variables are process-wide and are reset to null in Dispose.
            Environment.SetEnvironmentVariable("IXTELIN_BigDataCredentialUrl", Analytics.CredentialUrl);
            Environment.SetEnvironmentVariable("IXTELIN_KinesisServiceUrl", Analytics.StreamUrl);

            Container = Bootstrapper.CreateContainer();
            Container.RegisterInstance(new InstallerConfiguration { ServerRoot = Server.BaseUrl + "update" });
            Container.RegisterInstance<UpdateUtility.IUpdateUtil>(new UpdateUtility.UpdateUtil(Service.BaseUrl));
            Container.RegisterInstance<IServicesHelper>(new UpdateServiceInstalled());
            Container.RegisterInstance<IInstallFilePathFactory>(new InstallFilePathFactory(Path.Combine(Root, "app"), Path.Combine(Root, "downloads")));
            // The session is resolved only after the overrides, so it picks them up.
            Session = Container.Resolve<InstallerSession>();
            Session.InstallLocation = Path.Combine(Root, "install");
            // Tests wait on Exited to see that the installer asked to close.
            Session.ExitRequested += (s, e) => Exited.Set();
            // Pages resolve their view model from the map, the view model serves as its own view,
            // and the last callback does nothing.
            navigation = new PageNavigation(Container, page => Container.Resolve(PageViewModels[page]), viewModel => viewModel, viewModel => { });
            Container.Resolve<IEventAggregator>().GetEvent<NavigatePageEvent>().Subscribe(args =>
            {
                lock (pageLock)
                {
                    navigation.Navigate(args.Direction);
                }
            });
        }

        public IUnityContainer Container { get; private set; }
        public string Data { get; private set; }
        public ManualResetEvent Exited { get; } = new ManualResetEvent(false);
        public string RegistryKey { get; private set; }
        public string Root { get; private set; }
        public UpdateServer Server { get; private set; }
        public UpdateService Service { get; private set; }
        public AnalyticsServer Analytics { get; private set; }
        public InstallerSession Session { get; private set; }
        public InstallerPage Page => navigation.Current;
        public object ViewModel => navigation.CurrentViewModel;

        /// <summary>
        /// Puts a module of the product on the server; its installed version is kept under RegistryKey\module.
        /// </summary>
        public void AddModule(string product, string module, string version, string content, string fields)
        {
            // Files go under Data/product/module/version, e.g. Data/P/M/1.0/M.exe.
            string folder = Path.Combine(Data, product, module, version);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, module + ".exe"), content);
            // The manifest points at RegistryKey\module, value Version, for the installed version;
            // fields is appended inside Module verbatim, with no escaping.
            File.WriteAllText(Path.Combine(folder, "module.xml"),
                "<Module><CurrentVersionRegistryKey>" + RegistryKey + "\\" + module + "</CurrentVersionRegistryKey>" +
                "<CurrentVersionRegistryValue>Version</CurrentVersionRegistryValue>" + fields + "</Module>");
        }

        /// <summary>
        /// Marks a module installed at version, as its installer would.
        /// </summary>
        public void SetInstalled(string module, string version)
        {
            // Registry.SetValue creates the key when it is missing.
            Registry.SetValue(RegistryKey + "\\" + module, "Version", version);
        }

        public string InstalledVersion(string module)
        {
            // Gives null when the key or value is absent or is not a string.
            return Registry.GetValue(RegistryKey + "\\" + module, "Version", null) as string;
        }

        public void Start()
        {
            lock (pageLock)
            {
                navigation.Show(PageFlow.FirstPage);
            }
        }

        /// <summary>
        /// Waits until the shell shows page, and returns its view model.
        /// </summary>
        public T WaitFor<T>(InstallerPage page)
        {
            // 600 tries 50 ms apart, about 30 seconds, before timing out.
            for (int i = 0; i < 600; i++)
            {
                lock (pageLock)
                {
                    // The page and the view-model type must both match; a null view model fails
                    // the type test.
                    if (Page == page && ViewModel is T)
                    {
                        return (T)ViewModel;
                    }
                }

                Thread.Sleep(50);
            }

            throw new System.TimeoutException(string.Format("still on {0}, waiting for {1}", Page, page));
        }

        public void Dispose()
        {
            // The servers stop before their URLs are cleared from the environment.
            Server.Dispose();
            Service.Dispose();
            Analytics.Dispose();
            Environment.SetEnvironmentVariable("IXTELIN_BigDataCredentialUrl", null);
            Environment.SetEnvironmentVariable("IXTELIN_KinesisServiceUrl", null);
            try
            {
                // Passing false means no error when no module was ever marked installed; any other
                // failure is swallowed.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\IxtelinTests\" + Path.GetFileName(Root), false);
            }
            catch (Exception)
            {
            }

            // Only IOException is ignored; other exceptions from the delete propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
