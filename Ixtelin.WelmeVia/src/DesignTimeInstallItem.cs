/*
 * A passive IInstallItem. Its settable properties hold whatever a caller assigns, and its install,
 * uninstall, pause and launch operations return without acting. The queries give fixed or
 * trivially derived answers: one item to install and uninstall, launchable, and a single module.
 * Setting a property does not raise PropertyChanged. The protected On… helpers raise the lifecycle
 * events only when something calls them.
 */
namespace Ixtelin.WelmeVia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    public class DesignTimeInstallItem : IInstallItem, INotifyPropertyChanged
    {
        public event EventHandler<InstallationStatusEventArgs> InstallationFinishedEvent;

        public event EventHandler InstallationStartedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<UninstallationStatusEventArgs> UninstallationFinishedEvent;

        public event EventHandler UninstallationStartedEvent;

        public InstallerErrorCodes ErrorCode { get; set; }

        public bool HasInstallError { get; set; }

        public bool HasUninstallError { get; set; }

        public double InstallProgress { get; set; }

        public bool IsPaused { get; set; }

        public string ModuleId { get; set; }

        public int ScaleFactor { get; set; }

        /// <summary>
        /// Get-only with no initializer and no constructor to assign it, so it always reads false.
        /// </summary>
        public bool ShowIndeterminateProgress { get; }

        /// <summary>
        /// Both item totals are hard-wired to one, matching the single module returned below.
        /// </summary>
        public int TotalItemsToInstall
        {
            get
            {
                return 1;
            }
        }

        public int TotalItemsToUninstall
        {
            get
            {
                return 1;
            }
        }

        public double UninstallProgress { get; set; }

        public void Cancel()
        {
        }

        /// <summary>
        /// Launching is always reported as possible, and Launch itself does nothing.
        /// </summary>
        public bool CanLaunch()
        {
            return true;
        }

        /// <summary>
        /// Always a one-element list; if ModuleId was never assigned, that element is null rather
        /// than the list being empty.
        /// </summary>
        public List<string> GetAllModuleIds()
        {
            return new List<string> { this.ModuleId };
        }

        /// <summary>
        /// Each call builds a new list around a freshly constructed SoftwareModuleWeb, so two calls
        /// never share the same module instance.
        /// </summary>
        public List<ISoftwareModule> GetAllModules()
        {
            return new List<ISoftwareModule> { new SoftwareModuleWeb() };
        }

        /// <summary>
        /// The flags are accepted and ignored; no installation events are raised from here.
        /// </summary>
        public void Install(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
        }

        public void Launch()
        {

        }

        public void NotifyParentInstallError(InstallerErrorCodes errorCodeParam)
        {
        }

        public void Pause()
        {

        }

        /// <summary>
        /// waitForUninstallFile defaults to false, so callers may omit it; all three arguments are
        /// ignored.
        /// </summary>
        public void Uninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false)
        {
        }

        public void Unpause()
        {

        }

        /// <summary>
        /// Each raiser copies its event to a local before the null check, so a concurrent
        /// unsubscribe cannot null the delegate between test and call.
        /// </summary>
        protected virtual void OnInstallationFinishedEvent(InstallationStatusEventArgs e)
        {
            var eventHandler = this.InstallationFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected virtual void OnInstallationStartedEvent()
        {
            var eventHandler = this.InstallationStartedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected virtual void OnUninstallationFinishedEvent(UninstallationStatusEventArgs e)
        {
            var eventHandler = this.UninstallationFinishedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected virtual void OnUninstallationStartedEvent()
        {
            var eventHandler = this.UninstallationStartedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called by nothing in the shown class; raises PropertyChanged for the given name when a
        /// subscriber exists.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
