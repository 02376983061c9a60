using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Local sample module with placeholder values.
    /// </summary>
    [DataContract(Name = "SoftwareModuleLocal", Namespace = "")]
    public class SoftwareModuleLocal : SoftwareModuleBase
    {
        public override bool IsLocal
        {
            get { return true; }
        }
        /// <summary>
        /// The clone keeps the local type because CopyDataToCloneForPreview fills a new
        /// SoftwareModuleLocal.
        /// </summary>
        public override ISoftwareModule CloneForPreview(string assetsFolder)
        {
            var dest = new SoftwareModuleLocal();
            CopyDataToCloneForPreview(dest, assetsFolder);

            return dest;
        }

        /// <summary>
        /// Every field gets a fixed placeholder, so an instance made here never describes a real
        /// installed module until these values are replaced.
        /// </summary>
        public SoftwareModuleLocal()
        {
            AdditionalMarketingMaterial = new System.Collections.Generic.List<MarketingMaterial>();
            CurrentVersionRegistryKey = "REGISTRY KEY"; //LONG STRING - Registry key for the  install which represents version
            CurrentVersionRegistryValue = "REGISTRY VALUE"; //LONG STRING - Registry value for the current version
            Description = "Description";
            DisplayName = "DisplayName";
            IconUrl = "Icon Key";
            InstallParameters = "/silent";
            LaunchFilePath = @"C:\Program Files (x86)\Ixtelin\PROGRAM\FILE.EXE"; //LONG STRING - Installed program's launch exe, and full path to same
            MarketingImage = @"pack://siteoforigin:,,,/Images/IMAGE_FILE.png";
            MarketingUrl = @"http://www.vendor.example";
            Md5Hash= "MD5HASH"; 
            ModuleDependencies = new ModuleDependenciesList();
            ModuleId = "unique_module_id";
            // Size in bytes.
            SizeBytes = 1024;
            SourceUrl = "Drivers.exe"; //LONG STRING - File name of file to be downloaded as an update
            UninstallFilePath = @"C:\Program Files (x86)\Ixtelin\PROGRAM\UNINSTALL.EXE"; //LONG STRING - Uninstall program's launch exe, and full path to same
            UninstallParameters = "/u";
            Version = "1.0.0.0"; //LONG STRING - Version to be compared against to determine installed or not
        }
    }
}
