using System;
using System.IO;
using Ixtelin.WelmeVia;
using log4net;
using log4net.Config;
using Microsoft.Practices.Prism.Events;
using Unity;
using Unity.Lifetime;
using UpdateUtility;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// The one place that registers WelmeVia's services in the container; pages and view models get
    /// theirs through their constructors.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// Written beside the exe by ValroZo.ExtractDalveLio: the servers the installer talks to.
        /// </summary>
        public const string InstallerConfigurationFileName = "InstallerConfiguration.xml";

        public static IUnityContainer CreateContainer()
        {
            // Logging is set up from DalveLio.exe.config, which ValroZo extracts beside the exe.
            XmlConfigurator.Configure();
            var logger = LogManager.GetLogger("DalveLio");

            var container = new UnityContainer();
            container.RegisterInstance<ILog>(logger);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance(ReadConfiguration(logger));
            // The server's replies need the post-load hooks, which only DefaultXmlSerializer runs.
            container.RegisterType<IXmlSerializer, DefaultXmlSerializer>("ServerXmlSerializer");
            // One modules list for the whole run: the splash page fills it from the manifest, the
            // other pages and the navigator read it.
            container.RegisterInstance(new SoftwareModulesList());

            container.RegisterType<IServerManifestDownloader, ServerManifestDownloader>();
            container.RegisterType<IServerDeviceInfoDownloader, ServerDeviceInfoDownloader>();
            container.RegisterType<IManifestConverter, ManifestConverter>();
            container.RegisterType<ISimpleDownloader, SimpleDownloader>();
            container.RegisterType<IImageCacher, ImageCacher>();
            container.RegisterType<IHashers, Hashers>();
            container.RegisterType<IIxtelinStopWatch, IxtelinStopWatch>();
            container.RegisterType<IDownloadItemFactory, DownloadItemFactory>();
            container.RegisterType<IProcessStarter, ProcessStarter>();
            container.RegisterType<IInstallItemFactory, InstallItemFactory>();
            container.RegisterType<IModuleInstallViewModelFactory, ModuleInstallViewModelFactory>();
            container.RegisterType<IInstallFilePathFactory, InstallFilePathFactory>();
            // The parameterless constructor takes the update service's configured address.
            container.RegisterInstance<IUpdateUtil>(new UpdateUtil());
            container.RegisterType<ICleaner, Cleaner>();
            container.RegisterType<IServicesHelper, ServicesHelper>();
            container.RegisterType<IModuleRegistrationHelper, ModuleRegistrationHelper>();
            // Created when first asked for: its constructor starts fetching analytics credentials.
            container.RegisterFactory<KinesisBigDataClient>(c => new KinesisBigDataClient(), new ContainerControlledLifetimeManager());

            // The pages' view models: each page's constructor asks for its interface
            // (IProductInitializationViewModel, INetworkErrorViewModel, IProductInfoViewModel,
            // IProductPageViewModel, IProductUpdatePageViewModel, IInstallationPageViewModel,
            // IFinishedInstallationViewModel, IFailedInstallationViewModel, IUninstallSelectionViewModel,
            // IProductUninstallPageViewModel, IUninstallAllViewModel, IDummyViewModel).
            container.RegisterType<IDummyViewModel, DummyViewModel>();
            // What the pages hand on to each other during the run.
            container.RegisterInstance(new InstallerSession());
            container.RegisterType<IProductInitializationViewModel, ProductInitializationViewModel>();
            container.RegisterType<INetworkErrorViewModel, NetworkErrorViewModel>();
            container.RegisterType<IProductInfoViewModel, ProductInfoViewModel>();
            container.RegisterType<IProductPageViewModel, ProductPageViewModel>();
            container.RegisterType<IProductUpdatePageViewModel, ProductUpdatePageViewModel>();
            container.RegisterType<IInstallationPageViewModel, InstallationPageViewModel>();
            container.RegisterType<IFinishedInstallationViewModel, FinishedInstallationViewModel>();
            container.RegisterType<IFailedInstallationViewModel, FailedInstallationViewModel>();
            container.RegisterType<IUninstallSelectionViewModel, UninstallSelectionViewModel>();
            container.RegisterType<IProductUninstallPageViewModel, ProductUninstallPageViewModel>();
            container.RegisterType<IUninstallAllViewModel, UninstallAllViewModel>();
            return container;
        }

        private static InstallerConfiguration ReadConfiguration(ILog logger)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, InstallerConfigurationFileName);
            if (!File.Exists(path))
            {
                logger.Warn(string.Format("{0} not found; the server settings keep their defaults.", path));
                return new InstallerConfiguration();
            }

            return new DataContractXmlSerializer(logger).DeserializePath<InstallerConfiguration>(path) ?? new InstallerConfiguration();
        }
    }
}
