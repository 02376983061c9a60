using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Win32;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The data and the machine checks shared by every kind of module. The installed version lives
    /// in the registry value the manifest names (CurrentVersionRegistryKey/Value).
    /// </summary>
    [DataContract(Namespace = "", Name = "SoftwareModuleBase")]
    public abstract class SoftwareModuleBase : ISoftwareModule
    {
        private const int ErrorSuccessRebootInitiated = 1641;
        private const int ErrorSuccessRebootRequired = 3010;

        [DataMember] public string AdditionalDescription { get; set; }
        [DataMember] public ObservableCollection<LocalizedString> AdditionalDescriptionLocalized { get; set; }
        [DataMember] public List<MarketingMaterial> AdditionalMarketingMaterial { get; set; }
        [DataMember] public string CurrentVersionRegistryKey { get; set; }
        [DataMember] public string CurrentVersionRegistryValue { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public ObservableCollection<LocalizedString> DescriptionLocalized { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public ObservableCollection<LocalizedString> DisplayNameLocalized { get; set; }
        [DataMember] public string DisplayVersion { get; set; }
        [DataMember] public bool DoNotRegisterForNatasha { get; set; }
        [DataMember] public bool DownloadDeviceDrivers { get; set; }
        [DataMember] public ErrorMappings ErrorMappings { get; set; }
        [DataMember] public bool ForceToUseFixedLocation { get; set; }
        [DataMember] public List<IconSource> IconSources { get; set; }
        [DataMember] public string IconUrl { get; set; }
        [DataMember] public long InstallationPriority { get; set; }
        [DataMember] public long InstalledSizeBytes { get; set; }
        [DataMember] public string InstallLocationParameter { get; set; }
        [DataMember] public string InstallParameters { get; set; }
        [DataMember] public bool IsHiddenModule { get; set; }
        public abstract bool IsLocal { get; }
        [DataMember] public bool IsPrimaryModule { get; set; }
        [DataMember] public bool IsRequired { get; set; }
        [DataMember] public string LaunchFileParameters { get; set; }
        [DataMember] public string LaunchFilePath { get; set; }
        [DataMember] public string MarketingImage { get; set; }
        [DataMember] public string MarketingUrl { get; set; }
        [DataMember] public string Md5Hash { get; set; }
        [DataMember] public ModuleDependenciesList ModuleDependencies { get; set; }
        [DataMember] public string ModuleId { get; set; }
        [DataMember] public string ModuleResponseString { get; set; }
        [DataMember] public string Product { get; set; }
        [DataMember] public string Sha256Hash { get; set; }
        [DataMember] public long SizeBytes { get; set; }
        [DataMember] public string SourceUrl { get; set; }
        [DataMember] public string UninstallFilePath { get; set; }
        [DataMember] public string UninstallFilePathRegistryKey { get; set; }
        [DataMember] public string UninstallFilePathRegistryValue { get; set; }
        [DataMember] public string UninstallParameters { get; set; }
        [DataMember] public string UninstallParametersRegistryKey { get; set; }
        [DataMember] public string UninstallParametersRegistryValue { get; set; }
        [DataMember] public string Version { get; set; }

        /// <summary>
        /// The products that share this module besides its own Product.
        /// </summary>
        [DataMember(Name = "ProductsCombined")]
        public List<string> CombinedProducts { get; set; } = new List<string>();

        public IEnumerable<string> ProductsCombined => CombinedProducts ?? Enumerable.Empty<string>();

        public abstract ISoftwareModule CloneForPreview(string assetsFolder);

        public void ClearInstalledVersion()
        {
            if (string.IsNullOrEmpty(CurrentVersionRegistryKey) || string.IsNullOrEmpty(CurrentVersionRegistryValue))
            {
                return;
            }

            using (RegistryKey key = OpenRegistryKey(CurrentVersionRegistryKey, true))
            {
                key?.DeleteValue(CurrentVersionRegistryValue, false);
            }
        }

        /// <summary>
        /// The module's own mappings come first; 0 is success and the two Windows "reboot" codes
        /// mean success with a restart; anything else is an unknown error.
        /// </summary>
        public InstallerErrorCodes ConvertInstallErrorCode(int exitCode)
        {
            if (ErrorMappings != null && ErrorMappings.TryGetValue(exitCode, out InstallerErrorCodes mapped))
            {
                return mapped;
            }

            switch (exitCode)
            {
                case 0:
                    return InstallerErrorCodes.None;
                case ErrorSuccessRebootRequired:
                case ErrorSuccessRebootInitiated:
                    return InstallerErrorCodes.RestartRequired;
                default:
                    return InstallerErrorCodes.InstallErrorUnknownError;
            }
        }

        public virtual UpdateModule ConvertToUpdateModule()
        {
            return new UpdateModule
            {
                Name = ModuleId,
                FileName = GetFileName(),
                Version = ParseVersion(Version)
            };
        }

        public string GetAbsoluteLaunchPath(string installLocation)
        {
            if (string.IsNullOrEmpty(LaunchFilePath))
            {
                return LaunchFilePath;
            }

            string path = LaunchFilePath;
            if (!string.IsNullOrEmpty(installLocation))
            {
                path = path.Replace("%INSTALL_LOCATION%", installLocation);
            }

            path = Environment.ExpandEnvironmentVariables(path.Replace("%PROGRAM_FILES_64%", "%ProgramW6432%"));
            if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(installLocation))
            {
                path = Path.Combine(installLocation, path);
            }

            return path;
        }

        public virtual string GetFileName()
        {
            if (string.IsNullOrEmpty(SourceUrl))
            {
                return null;
            }

            return Uri.TryCreate(SourceUrl, UriKind.Absolute, out Uri uri) && !uri.IsFile
                ? Uri.UnescapeDataString(uri.Segments.Last())
                : Path.GetFileName(SourceUrl);
        }

        public string GetInstalledVersion()
        {
            if (string.IsNullOrEmpty(CurrentVersionRegistryKey) || string.IsNullOrEmpty(CurrentVersionRegistryValue))
            {
                return null;
            }

            try
            {
                return Registry.GetValue(CurrentVersionRegistryKey, CurrentVersionRegistryValue, null) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual bool IsModuleInstalled()
        {
            return !string.IsNullOrEmpty(GetInstalledVersion());
        }

        /// <summary>
        /// True when nothing is installed, or when the manifest's version is above the installed one.
        /// </summary>
        public bool IsServerVersionNewer()
        {
            string installed = GetInstalledVersion();
            if (string.IsNullOrEmpty(installed))
            {
                return true;
            }

            return ParseVersion(Version) > ParseVersion(installed);
        }

        public void SetInstalledVersion()
        {
            if (string.IsNullOrEmpty(CurrentVersionRegistryKey) || string.IsNullOrEmpty(CurrentVersionRegistryValue))
            {
                return;
            }

            Registry.SetValue(CurrentVersionRegistryKey, CurrentVersionRegistryValue, Version ?? string.Empty);
        }

        /// <summary>
        /// Copies every value into the clone; local images are looked up by file name in the assets
        /// folder, so a preview shows without the network.
        /// </summary>
        protected void CopyDataToCloneForPreview(ISoftwareModule clone, string assetsFolder)
        {
            clone.AdditionalDescription = AdditionalDescription;
            clone.AdditionalDescriptionLocalized = AdditionalDescriptionLocalized;
            clone.AdditionalMarketingMaterial = AdditionalMarketingMaterial?.Select(m => new MarketingMaterial { Description = m.Description, Header = m.Header, Image = ToAsset(m.Image, assetsFolder) }).ToList();
            clone.CurrentVersionRegistryKey = CurrentVersionRegistryKey;
            clone.CurrentVersionRegistryValue = CurrentVersionRegistryValue;
            clone.Description = Description;
            clone.DescriptionLocalized = DescriptionLocalized;
            clone.DisplayName = DisplayName;
            clone.DisplayNameLocalized = DisplayNameLocalized;
            clone.DisplayVersion = DisplayVersion;
            clone.DoNotRegisterForNatasha = DoNotRegisterForNatasha;
            clone.DownloadDeviceDrivers = DownloadDeviceDrivers;
            clone.ErrorMappings = ErrorMappings;
            clone.ForceToUseFixedLocation = ForceToUseFixedLocation;
            clone.IconSources = IconSources?.Select(i => new IconSource { Url = i.Url, Cache = ToAsset(i.Cache ?? i.Url, assetsFolder) }).ToList();
            clone.IconUrl = IconUrl;
            clone.InstallationPriority = InstallationPriority;
            clone.InstalledSizeBytes = InstalledSizeBytes;
            clone.InstallLocationParameter = InstallLocationParameter;
            clone.InstallParameters = InstallParameters;
            clone.IsHiddenModule = IsHiddenModule;
            clone.IsPrimaryModule = IsPrimaryModule;
            clone.IsRequired = IsRequired;
            clone.LaunchFileParameters = LaunchFileParameters;
            clone.LaunchFilePath = LaunchFilePath;
            clone.MarketingImage = ToAsset(MarketingImage, assetsFolder);
            clone.MarketingUrl = MarketingUrl;
            clone.Md5Hash = Md5Hash;
            clone.ModuleDependencies = ModuleDependencies == null ? null : new ModuleDependenciesList(ModuleDependencies);
            clone.ModuleId = ModuleId;
            clone.ModuleResponseString = ModuleResponseString;
            clone.Product = Product;
            clone.Sha256Hash = Sha256Hash;
            clone.SizeBytes = SizeBytes;
            clone.SourceUrl = SourceUrl;
            clone.UninstallFilePath = UninstallFilePath;
            clone.UninstallFilePathRegistryKey = UninstallFilePathRegistryKey;
            clone.UninstallFilePathRegistryValue = UninstallFilePathRegistryValue;
            clone.UninstallParameters = UninstallParameters;
            clone.UninstallParametersRegistryKey = UninstallParametersRegistryKey;
            clone.UninstallParametersRegistryValue = UninstallParametersRegistryValue;
            clone.Version = Version;
            if (clone is SoftwareModuleBase cloneBase)
            {
                cloneBase.CombinedProducts = CombinedProducts == null ? null : new List<string>(CombinedProducts);
            }
        }

        private static string ToAsset(string image, string assetsFolder)
        {
            if (string.IsNullOrEmpty(image) || string.IsNullOrEmpty(assetsFolder))
            {
                return image;
            }

            string fileName = image.Split('?')[0];
            fileName = fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            string asset = Path.Combine(assetsFolder, fileName);
            return File.Exists(asset) ? asset : image;
        }

        private static RegistryKey OpenRegistryKey(string fullKey, bool writable)
        {
            int slash = fullKey.IndexOf('\\');
            string hive = slash < 0 ? fullKey : fullKey.Substring(0, slash);
            string subKey = slash < 0 ? string.Empty : fullKey.Substring(slash + 1);
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    root = Registry.CurrentUser;
                    break;
                case "HKEY_CLASSES_ROOT":
                    root = Registry.ClassesRoot;
                    break;
                case "HKEY_USERS":
                    root = Registry.Users;
                    break;
                default:
                    root = Registry.LocalMachine;
                    break;
            }

            return root.OpenSubKey(subKey, writable);
        }

        private static System.Version ParseVersion(string version)
        {
            return System.Version.TryParse(version, out System.Version parsed) ? parsed : new System.Version(0, 0);
        }
    }
}
