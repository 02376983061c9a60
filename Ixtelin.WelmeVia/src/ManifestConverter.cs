using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Turns the server's manifest into the installer's modules. A module listed under several
    /// products is kept once, the other products going into its ProductsCombined.
    /// </summary>
    public class ManifestConverter : IManifestConverter
    {
        /// <summary>
        /// Used when a module's InstallationPriority is missing or isn't a whole number.
        /// </summary>
        private const long DefaultInstallationPriority = 32767;

        /// <summary>
        /// A single update module is always hidden and has no registry, launch, install or
        /// uninstall settings.
        /// </summary>
        public ISoftwareModule Convert(string product, UpdateModule updateModule)
        {
            return new SoftwareModuleWebDrivers(updateModule)
            {
                DisplayName = updateModule.Name,
                ModuleId = updateModule.Name,
                Product = product,
                SourceUrl = updateModule.DownloadUrl,
                Md5Hash = updateModule.Checksum,
                SizeBytes = updateModule.FileSize,
                Version = updateModule.Version?.ToString(),
                IsHiddenModule = true,
                CurrentVersionRegistryKey = null,
                CurrentVersionRegistryValue = null,
                LaunchFilePath = null,
                UninstallFilePath = null,
                UninstallParameters = null,
                InstallParameters = null
            };
        }

        public SoftwareModulesList Convert(ServerManifestRoot manifest)
        {
            return Convert(manifest, 0);
        }

        /// <summary>
        /// Converts the products from the index "from" on.
        /// </summary>
        public SoftwareModulesList Convert(ServerManifestRoot manifest, int from)
        {
            var result = new SoftwareModulesList();
            // Modules are matched by Name, ignoring case. The first product to list a module owns
            // it.
            var byId = new Dictionary<string, SoftwareModuleBase>(StringComparer.CurrentCultureIgnoreCase);
            if (manifest?.ProductList == null)
            {
                return result;
            }

            // A negative "from" counts as 0, and one past the end gives an empty list.
            foreach (Product product in manifest.ProductList.Skip(Math.Max(0, from)))
            {
                foreach (Module module in product.ModuleList ?? new List<Module>())
                {
                    // Null modules and modules without a name are skipped.
                    if (string.IsNullOrEmpty(module?.Name))
                    {
                        continue;
                    }

                    // A repeat adds its product to CombinedProducts once, and never the owning
                    // product. For example, module "A" under P1, then P2, then P2 again gives
                    // Product P1 and CombinedProducts [P2].
                    if (byId.TryGetValue(module.Name, out SoftwareModuleBase existing))
                    {
                        if (!string.Equals(existing.Product, product.Name, StringComparison.CurrentCultureIgnoreCase)
                            && !existing.CombinedProducts.Contains(product.Name, StringComparer.CurrentCultureIgnoreCase))
                        {
                            existing.CombinedProducts.Add(product.Name);
                        }

                        continue;
                    }

                    SoftwareModuleBase softwareModule = Convert(product, module);
                    byId.Add(module.Name, softwareModule);
                    result.Add(softwareModule);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each product name to its module names. A product listed twice gets its lists
        /// merged, and repeated module names are kept. Keys here compare with case, unlike in
        /// Convert.
        /// </summary>
        public Dictionary<string, List<string>> GetProductList(ServerManifestRoot manifest)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (Product product in manifest?.ProductList ?? new List<Product>())
            {
                if (string.IsNullOrEmpty(product.Name))
                {
                    continue;
                }

                if (!result.TryGetValue(product.Name, out List<string> modules))
                {
                    modules = new List<string>();
                    result.Add(product.Name, modules);
                }

                modules.AddRange((product.ModuleList ?? new List<Module>()).Where(m => !string.IsNullOrEmpty(m.Name)).Select(m => m.Name));
            }

            return result;
        }

        private static SoftwareModuleBase Convert(Product product, Module module)
        {
            var softwareModule = new SoftwareModuleWeb
            {
                AdditionalDescription = module.AdditionalDescription,
                AdditionalDescriptionLocalized = new ObservableCollection<LocalizedString>(module.LocalizedAdditionalDescriptionData ?? new List<LocalizedString>()),
                AdditionalMarketingMaterial = module.AdditionalMarketingMaterialData ?? new List<MarketingMaterial>(),
                CurrentVersionRegistryKey = module.CurrentVersionRegistryKey,
                CurrentVersionRegistryValue = module.CurrentVersionRegistryValue,
                Description = module.Description,
                DescriptionLocalized = new ObservableCollection<LocalizedString>(module.LocalizedDescriptionData ?? new List<LocalizedString>()),
                DisplayName = module.DisplayName ?? module.Name,
                DisplayNameLocalized = new ObservableCollection<LocalizedString>(module.LocalizedDisplayNameData ?? new List<LocalizedString>()),
                DisplayVersion = module.DisplayVersion ?? product.DisplayVersion,
                DoNotRegisterForNatasha = module.DoNotRegisterForNatasha,
                DownloadDeviceDrivers = module.DownloadDeviceDrivers,
                ForceToUseFixedLocation = module.ForceToUseFixedLocation,
                IconSources = module.IconSourcesData ?? new List<IconSource>(),
                IconUrl = module.IconUrl ?? string.Empty,
                InstallationPriority = long.TryParse(module.InstallationPriority, out long priority) ? priority : DefaultInstallationPriority,
                InstalledSizeBytes = long.TryParse(module.InstalledFileSize, out long installedSize) ? installedSize : 0,
                InstallLocationParameter = module.InstallLocationParameter,
                InstallParameters = module.InstallerArguments,
                IsHiddenModule = module.IsHiddenModule || (!module.IsProductPrimaryModule && !module.IsOptionalModule),
                IsPrimaryModule = module.IsProductPrimaryModule,
                IsRequired = module.IsRequired,
                LaunchFileParameters = module.LaunchFileParameters,
                LaunchFilePath = module.LaunchFilePath,
                MarketingImage = module.MarketingImage,
                MarketingUrl = module.MarketingUrl,
                Md5Hash = module.Checksum,
                ModuleDependencies = new ModuleDependenciesList(module.ModuleDependencies ?? new List<string>()),
                ModuleId = module.Name,
                Product = product.Name,
                Sha256Hash = module.ChecksumSHA256,
                SizeBytes = module.FileSize,
                SourceUrl = module.DownloadURL,
                UninstallFilePath = module.UninstallFilePath,
                UninstallFilePathRegistryKey = module.UninstallFilePathRegistryKey,
                UninstallFilePathRegistryValue = module.UninstallFilePathRegistryValue,
                UninstallParameters = module.UninstallParameters,
                UninstallParametersRegistryKey = module.UninstallParametersRegistryKey,
                UninstallParametersRegistryValue = module.UninstallParametersRegistryValue,
                Version = module.Version,
                ErrorMappings = new ErrorMappings()
            };

            // The first mapping for an error code wins, and later ones for the same code are
            // ignored.
            foreach (ErrorMappingPair pair in module.ErrorMappingData ?? new List<ErrorMappingPair>())
            {
                if (!softwareModule.ErrorMappings.ContainsKey(pair.ErrorCode))
                {
                    softwareModule.ErrorMappings.Add(pair.ErrorCode, pair.ErrorTypeEnum);
                }
            }

            return softwareModule;
        }
    }
}
