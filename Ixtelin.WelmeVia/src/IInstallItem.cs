/*
 * Contract for an installable unit that reports progress through property-change notifications and
 * through started and finished events for both installing and uninstalling. Callers drive it with
 * Install, Uninstall, Pause, Unpause and Cancel, and read the outcome from ErrorCode and the error
 * flags. It can report several module IDs and modules, and IInstallItemFactory can build one item
 * from a list of others.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixtelin.WelmeVia
{
    public interface IInstallItem : INotifyPropertyChanged
    {
        event EventHandler<InstallationStatusEventArgs> InstallationFinishedEvent;
        event EventHandler InstallationStartedEvent;
        event EventHandler<UninstallationStatusEventArgs> UninstallationFinishedEvent;
        event EventHandler UninstallationStartedEvent;

        InstallerErrorCodes ErrorCode { get; }
        bool HasInstallError { get; }
        bool HasUninstallError { get; }
        double InstallProgress { get; }
        bool IsPaused { get; }
        string ModuleId { get; }
        int ScaleFactor { get; set; }
        bool ShowIndeterminateProgress { get; }
        int TotalItemsToInstall { get; }
        int TotalItemsToUninstall { get; }
        double UninstallProgress { get; }

        void Cancel();
        bool CanLaunch();
        /// <summary>
        /// Lists rather than a single value, because one item can cover more than one module.
        /// </summary>
        List<string> GetAllModuleIds();
        List<ISoftwareModule> GetAllModules();
        void Install(bool forceInstall, bool needsLastModuleFlag, bool isLastModule);
        void Launch();
        /// <summary>
        /// Takes an InstallerErrorCodes value, the same type this item exposes through ErrorCode.
        /// </summary>
        void NotifyParentInstallError(InstallerErrorCodes errorCodeParam);
        void Pause();
        /// <summary>
        /// waitForUninstallFile is optional and is false when a caller leaves it out.
        /// </summary>
        void Uninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false);
        void Unpause();
    }
}
