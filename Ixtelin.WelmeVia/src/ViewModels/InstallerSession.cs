using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// What the user chose on the page for an installed product.
    /// </summary>
    public enum MaintenanceChoice
    {
        None,
        Modify,
        Repair,
        UninstallAll,
    }

    /// <summary>
    /// What the installer's pages hand on to each other during one run of the program: the server's
    /// product list, the chosen install folder, the modules the product pages picked for the
    /// installation page and what that page installed. One instance is shared by all view models.
    /// </summary>
    public class InstallerSession
    {
        public InstallerSession()
        {
            PreselectModules = new HashSet<string>();
            ModulesToInstall = new List<ISoftwareModule>();
            ModulesToUninstall = new List<ISoftwareModule>();
            InstalledItems = new List<IInstallItem>();
            ProductList = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Raised when a page ends the program (exit, cancel); the shell closes its window.
        /// </summary>
        public event EventHandler ExitRequested;

        /// <summary>
        /// Module ids of the server's products, as IManifestConverter.GetProductList gives them.
        /// </summary>
        public Dictionary<string, List<string>> ProductList { get; set; }

        public ProductInfo ProductInfo { get; set; }

        /// <summary>
        /// The folder the product or update page chose; null until then, and the installation and
        /// uninstall pages then use ProductPageViewModel.DefaultInstallLocation (so do update, repair
        /// and uninstall: nothing keeps an installed product's folder).
        /// </summary>
        public string InstallLocation { get; set; }

        /// <summary>
        /// Module ids that start selected on the product pages.
        /// </summary>
        public HashSet<string> PreselectModules { get; set; }

        /// <summary>
        /// What the installation page downloads and installs, in the order chosen by the product page.
        /// </summary>
        public List<ISoftwareModule> ModulesToInstall { get; private set; }

        /// <summary>
        /// What the removal list chose for the uninstall page; empty means every installed module.
        /// </summary>
        public List<ISoftwareModule> ModulesToUninstall { get; private set; }

        /// <summary>
        /// Set by the page for an installed product; the shell picks the next page from it.
        /// </summary>
        public MaintenanceChoice Choice { get; set; }

        /// <summary>
        /// The install items that finished successfully in this run (for registration and launching).
        /// </summary>
        public List<IInstallItem> InstalledItems { get; private set; }

        /// <summary>
        /// An installer asked for a restart; the finished page offers it.
        /// </summary>
        public bool IsRestartRequired { get; set; }

        /// <summary>
        /// Display name of the product being installed: the first primary module's, or the first
        /// module's.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (ProductInfo != null && !string.IsNullOrEmpty(ProductInfo.DisplayName))
                {
                    return ProductInfo.DisplayName;
                }

                var module = ModulesToInstall.FirstOrDefault(m => m.IsPrimaryModule) ?? ModulesToInstall.FirstOrDefault();
                return module != null ? module.DisplayName : null;
            }
        }

        public void RequestExit()
        {
            ExitRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
