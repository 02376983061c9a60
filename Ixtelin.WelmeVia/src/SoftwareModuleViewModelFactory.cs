/*
 * Factory contracts: install items made from a file path, location and module or combined from a
 * list of existing items; module install view models built from a download item, install item and
 * module; and the folders and file paths used for downloads and the installer application.
 */
using System.Collections.Generic;

using Unity;

namespace Ixtelin.WelmeVia
{
    public interface IInstallItemFactory
    {
        IInstallItem Create(string filePath, string installLocation, ISoftwareModule softwareModule);
        /// <summary>
        /// Returns one IInstallItem for a whole list, which is how an item can report several
        /// modules.
        /// </summary>
        IInstallItem Create(List<IInstallItem> installItems);
    }

    public interface IModuleInstallViewModelFactory
    {
        IModuleInstallViewModel Create(IDownloadItem downloadItem, IInstallItem installItem, ISoftwareModule softwareModule);
    }

    public interface IInstallFilePathFactory
    {
        string GetDownloadFolder();
        string GetFilePath(ISoftwareModule softwareModule);
        string GetInstallerApplicationFolder();
    }
}
