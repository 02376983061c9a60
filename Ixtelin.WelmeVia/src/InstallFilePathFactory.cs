using System;
using System.IO;
using Unity;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The installer app's folder, and a download folder under the temp folder where each module's
    /// file goes into a folder named after the module.
    /// </summary>
    public class InstallFilePathFactory : IInstallFilePathFactory
    {
        private readonly string downloadFolder;
        private readonly string installerApplicationFolder;

        /// <summary>
        /// Unity builds this through the parameterless constructor; the second constructor takes
        /// both folders directly.
        /// </summary>
        [InjectionConstructor]
        public InstallFilePathFactory()
            : this(PathHelper.GetExecutingAssemblyDirectory(), Path.Combine(Path.GetTempPath(), "Ixtelin", "DalveLio"))
        {
        }

        public InstallFilePathFactory(string installerApplicationFolder, string downloadFolder)
        {
            this.installerApplicationFolder = installerApplicationFolder;
            this.downloadFolder = downloadFolder;
        }

        public string GetDownloadFolder()
        {
            return downloadFolder;
        }

        public string GetFilePath(ISoftwareModule softwareModule)
        {
            string fileName = softwareModule.GetFileName();
            // A module with no file name has no download path, so callers get null instead of a
            // path.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Path.GetFileName drops any folders in the module's file name, so only its last part
            // lands under the module's folder.
            return Path.Combine(downloadFolder, PathHelper.FixPathTraversal(softwareModule.ModuleId ?? string.Empty), Path.GetFileName(fileName));
        }

        public string GetInstallerApplicationFolder()
        {
            return installerApplicationFolder;
        }
    }

    public class ModuleInstallViewModelFactory : IModuleInstallViewModelFactory
    {
        public IModuleInstallViewModel Create(IDownloadItem downloadItem, IInstallItem installItem, ISoftwareModule softwareModule)
        {
            return new ModuleInstallViewModel(downloadItem, installItem, softwareModule);
        }
    }
}
