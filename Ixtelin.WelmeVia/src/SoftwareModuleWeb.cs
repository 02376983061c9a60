/*
 * Describes a module that is not local, extending SoftwareModuleBase: the constructor gives its
 * properties fixed starting values, and preview cloning builds a new instance and passes it to the
 * base copy routine with the assets folder.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using UpdateUtility;

namespace Ixtelin.WelmeVia
{
    [DataContract(Namespace = "", Name = "SoftwareModuleWeb")]
    public class SoftwareModuleWeb : SoftwareModuleBase
    {
        public SoftwareModuleWeb()
        {
            AdditionalMarketingMaterial = new List<MarketingMaterial>();
            CurrentVersionRegistryKey = "REGISTRY KEY";
            CurrentVersionRegistryValue = "REGISTRY VALUE";
            Description = "Description";
            DisplayName = "DisplayName";
            IconUrl = "Icon Key";
            InstallParameters = "/silent";
            LaunchFilePath = "C:\\Program Files (x86)\\Ixtelin\\PROGRAM\\FILE.EXE";
            // Marketing image, marketing URL and source URL start as null, so code reading a new
            // instance must allow for that.
            MarketingImage = null;
            MarketingUrl = null;
            Md5Hash = "MD5HASH";
            ModuleDependencies = new ModuleDependenciesList();
            ModuleId = "unique_module_id";
            SizeBytes = 1024;
            SourceUrl = null;
            UninstallFilePath = "C:\\Program Files (x86)\\Ixtelin\\PROGRAM\\UNINSTALL.EXE";
            UninstallParameters = "/u";
            Version = "1.0.0.0";
        }

        public override bool IsLocal => false;

        public override ISoftwareModule CloneForPreview(string assetsFolder)
        {
            // The clone starts from this constructor, so any property the copy step leaves unset
            // keeps these defaults.
            var clone = new SoftwareModuleWeb();
            CopyDataToCloneForPreview(clone, assetsFolder);

            return clone;
        }
    }
}
