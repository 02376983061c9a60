using System.Collections.Generic;
using System.Collections.ObjectModel;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// One installable module as the installer sees it: the data from the manifest plus the checks
    /// against what is installed on this machine.
    /// </summary>
    public interface ISoftwareModule
    {
        string AdditionalDescription { get; set; }
        ObservableCollection<LocalizedString> AdditionalDescriptionLocalized { get; set; }
        List<MarketingMaterial> AdditionalMarketingMaterial { get; set; }
        string CurrentVersionRegistryKey { get; set; }
        string CurrentVersionRegistryValue { get; set; }
        string Description { get; set; }
        ObservableCollection<LocalizedString> DescriptionLocalized { get; set; }
        string DisplayName { get; set; }
        ObservableCollection<LocalizedString> DisplayNameLocalized { get; set; }
        string DisplayVersion { get; set; }
        /// <summary>
        /// Paired Key/Value properties name a registry location and value to read.
        /// </summary>
        bool DoNotRegisterForNatasha { get; set; }
        bool DownloadDeviceDrivers { get; set; }
        ErrorMappings ErrorMappings { get; set; }
        bool ForceToUseFixedLocation { get; set; }
        List<IconSource> IconSources { get; set; }
        string IconUrl { get; set; }
        long InstallationPriority { get; set; }
        long InstalledSizeBytes { get; set; }
        string InstallLocationParameter { get; set; }
        string InstallParameters { get; set; }
        /// <summary>
        /// CombinedDownloadItem reports this as its IsHidden.
        /// </summary>
        bool IsHiddenModule { get; set; }
        /// <summary>
        /// Read-only, unlike most members here.
        /// </summary>
        bool IsLocal { get; }
        /// <summary>
        /// CombinedInstallItem takes its ModuleId from the part holding the module that has this
        /// set.
        /// </summary>
        bool IsPrimaryModule { get; set; }
        bool IsRequired { get; set; }
        string LaunchFileParameters { get; set; }
        string LaunchFilePath { get; set; }
        string MarketingImage { get; set; }
        string MarketingUrl { get; set; }
        string Md5Hash { get; set; }
        ModuleDependenciesList ModuleDependencies { get; set; }
        string ModuleId { get; set; }
        string ModuleResponseString { get; set; }
        string Product { get; set; }
        IEnumerable<string> ProductsCombined { get; }
        string Sha256Hash { get; set; }
        long SizeBytes { get; set; }
        /// <summary>
        /// A combined download with no parts reports this as the Url of its successful finish.
        /// </summary>
        string SourceUrl { get; set; }
        string UninstallFilePath { get; set; }
        string UninstallFilePathRegistryKey { get; set; }
        string UninstallFilePathRegistryValue { get; set; }
        string UninstallParameters { get; set; }
        string UninstallParametersRegistryKey { get; set; }
        string UninstallParametersRegistryValue { get; set; }
        string Version { get; set; }

        void ClearInstalledVersion();
        ISoftwareModule CloneForPreview(string assetsFolder);
        /// <summary>
        /// Turns an installer exit code into an InstallerErrorCodes value.
        /// </summary>
        InstallerErrorCodes ConvertInstallErrorCode(int exitCode);
        UpdateModule ConvertToUpdateModule();
        string GetAbsoluteLaunchPath(string installLocation);
        string GetFileName();
        string GetInstalledVersion();
        bool IsModuleInstalled();
        bool IsServerVersionNewer();
        void SetInstalledVersion();
    }
}
