using System;
using System.IO;
using Ixtelin.WelmeVia;
using log4net;
using log4net.Config;
using Microsoft.Practices.Prism.Events;
using Unity;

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
            container.RegisterType<ISimpleDownloader, SimpleDownloader>();
            container.RegisterType<IImageCacher, ImageCacher>();
            container.RegisterType<IServicesHelper, ServicesHelper>();
            container.RegisterType<IModuleRegistrationHelper, ModuleRegistrationHelper>();

            container.RegisterType<IDummyViewModel, DummyViewModel>();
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
