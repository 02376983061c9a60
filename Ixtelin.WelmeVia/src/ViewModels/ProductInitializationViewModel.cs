using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The splash page: downloads the server's manifest, turns it into the shared modules list, caches
    /// the images, then moves on. An empty list after this (no reply, or a reply without modules) is
    /// what sends the shell to the network error page.
    /// </summary>
    public class ProductInitializationViewModel : ViewModelBase, IProductInitializationViewModel
    {
        public const string ManifestFileName = "ServerManifest.xml";

        private readonly IEventAggregator eventAggregator;
        private readonly IImageCacher imageCacher;
        private readonly InstallerConfiguration installerConfiguration;
        private readonly IInstallFilePathFactory installFilePathFactory;
        private readonly ILog logger;
        private readonly IManifestConverter manifestConverter;
        private readonly IServerManifestDownloader manifestDownloader;
        private readonly IXmlSerializer serverXmlSerializer;
        private readonly InstallerSession session;
        private readonly SoftwareModulesList softwareModules;

        public ProductInitializationViewModel(IServerManifestDownloader manifestDownloader, [Dependency("ServerXmlSerializer")] IXmlSerializer serverXmlSerializer,
            IManifestConverter manifestConverter, IImageCacher imageCacher, IInstallFilePathFactory installFilePathFactory, InstallerConfiguration installerConfiguration,
            SoftwareModulesList softwareModules, InstallerSession session, IEventAggregator eventAggregator, ILog logger)
        {
            this.manifestDownloader = manifestDownloader;
            this.serverXmlSerializer = serverXmlSerializer;
            this.manifestConverter = manifestConverter;
            this.imageCacher = imageCacher;
            this.installFilePathFactory = installFilePathFactory;
            this.installerConfiguration = installerConfiguration;
            this.softwareModules = softwareModules;
            this.session = session;
            this.eventAggregator = eventAggregator;
            this.logger = logger;
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
        }

        public event EventHandler NavigateAwayStartingEvent;
        public event EventHandler NavigateToStartingEvent;

        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigateToStartingEvent?.Invoke(this, EventArgs.Empty);
            Task.Factory.StartNew(Load);
        }

        private void Load()
        {
            eventAggregator.GetEvent<ManifestDownloadEvent>().Publish(new ManifestDownloadEventArgs(true));
            try
            {
                LoadManifest();
            }
            catch (Exception ex)
            {
                logger?.Error("Loading the server manifest failed: " + ex.Message, ex);
            }

            eventAggregator.GetEvent<ManifestDownloadEvent>().Publish(new ManifestDownloadEventArgs(false));

            // The view holds this thread until its closing animation is done.
            NavigateAwayStartingEvent?.Invoke(this, EventArgs.Empty);
            eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(NavigationDirection.Forward));
        }

        /// <summary>
        /// ServerRoot is a host name (as ValroZo writes it) or a whole address.
        /// </summary>
        private string GetManifestUrl()
        {
            string root = installerConfiguration.ServerRoot;
            return root.Contains("://") ? root : "https://" + root + "/";
        }

        private void LoadManifest()
        {
            softwareModules.Clear();
            string folder = installFilePathFactory.GetInstallerApplicationFolder();
            Directory.CreateDirectory(folder);

            string errorMessage;
            Exception exception;
            if (!manifestDownloader.DownloadFile(GetManifestUrl(), folder, ManifestFileName, out errorMessage, out exception, true, 2))
            {
                logger?.Error("Manifest download failed: " + errorMessage, exception);
                return;
            }

            var manifest = serverXmlSerializer.DeserializePath<ServerManifestRoot>(Path.Combine(folder, ManifestFileName));
            if (manifest == null)
            {
                return;
            }

            session.ProductList = manifestConverter.GetProductList(manifest);
            foreach (ISoftwareModule module in manifestConverter.Convert(manifest))
            {
                softwareModules.Add(module);
            }

            var primary = softwareModules.FirstOrDefault(m => m.IsPrimaryModule && !m.IsHiddenModule)
                          ?? softwareModules.FirstOrDefault();
            if (primary != null && session.ProductInfo == null)
            {
                session.ProductInfo = new ProductInfo { DisplayName = primary.DisplayName, Description = primary.Description, ImageSource = primary.MarketingImage, BulletPoints = new BulletPointList() };
            }

            // Images are a nicety: a page shows the remote address when the cache has none.
            Task.WaitAll(new[] { imageCacher.CacheInternetImages(softwareModules), session.ProductInfo != null ? imageCacher.CacheInternetImages(session.ProductInfo) : Task.FromResult(0) }, 30000);
        }
    }
}
