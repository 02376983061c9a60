using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// What every install item shares: its events, the progress animation, and passing an error up
    /// to the composite that holds it.
    /// </summary>
    public abstract class InstallItemBase : IInstallItem
    {
        /// <summary>
        /// Milliseconds between animation steps. With a step of 5, going from 0 to 100 takes 20
        /// steps, about 400 ms.
        /// </summary>
        private const int AnimationStepTime = 20;
        private const double AnimationStep = 5;
        /// <summary>
        /// Estimated progress stops here, so the last part of the bar is left for the real finish.
        /// </summary>
        private const double EstimatedProgressCeiling = 95;

        /// <summary>
        /// Starts at 1 to match the setter's floor.
        /// </summary>
        private int scaleFactor = 1;

        public event EventHandler<InstallationStatusEventArgs> InstallationFinishedEvent;

        public event EventHandler InstallationStartedEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<UninstallationStatusEventArgs> UninstallationFinishedEvent;

        public event EventHandler UninstallationStartedEvent;

        public abstract InstallerErrorCodes ErrorCode { get; protected set; }

        public abstract bool HasInstallError { get; protected set; }

        public abstract bool HasUninstallError { get; protected set; }

        public abstract double InstallProgress { get; protected set; }

        public abstract bool IsPaused { get; protected set; }

        public abstract string ModuleId { get; protected set; }

        /// <summary>
        /// Weight of this item in a composite's progress; at least 1.
        /// </summary>
        public int ScaleFactor
        {
            get => scaleFactor;
            set
            {
                // A zero or negative weight becomes 1, so an item always counts for something in a
                // composite.
                scaleFactor = Math.Max(1, value);
                OnPropertyChanged("ScaleFactor");
            }
        }

        public abstract bool ShowIndeterminateProgress { get; }

        public abstract int TotalItemsToInstall { get; }

        public abstract int TotalItemsToUninstall { get; }

        public abstract double UninstallProgress { get; protected set; }

        /// <summary>
        /// The composite this item belongs to, told of the item's install errors.
        /// </summary>
        internal IInstallItem Parent { get; set; }

        public abstract void Cancel();

        public abstract bool CanLaunch();

        public abstract List<string> GetAllModuleIds();

        public abstract List<ISoftwareModule> GetAllModules();

        public abstract void Install(bool forceInstall, bool needsLastModuleFlag, bool isLastModule);

        public abstract void Launch();

        /// <summary>
        /// Records the error on this item and then on every ancestor, so the whole chain carries
        /// the same code.
        /// </summary>
        public virtual void NotifyParentInstallError(InstallerErrorCodes errorCodeParam)
        {
            ErrorCode = errorCodeParam;
            HasInstallError = true;
            Parent?.NotifyParentInstallError(errorCodeParam);
        }

        public abstract void Pause();

        public abstract void Uninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false);

        public abstract void Unpause();

        /// <summary>
        /// Blocks the calling thread until the bar reaches 100. Math.Min keeps it from going past
        /// 100.
        /// </summary>
        protected void AnimateInstallationProgressToEnd()
        {
            while (InstallProgress < 100)
            {
                InstallProgress = Math.Min(100, InstallProgress + AnimationStep);
                Thread.Sleep(AnimationStepTime);
            }
        }

        protected void AnimateUninstallationProgressToEnd()
        {
            while (UninstallProgress < 100)
            {
                UninstallProgress = Math.Min(100, UninstallProgress + AnimationStep);
                Thread.Sleep(AnimationStepTime);
            }
        }

        /// <summary>
        /// One estimated step while an installer runs: big steps at first, smaller ones as the bar
        /// fills. Returns true once the estimate has run out, i.e. the install takes longer than
        /// expected.
        /// </summary>
        protected bool IncrementInstallationProgress()
        {
            // Once at 95 or above, the estimate is spent and the value is left unchanged.
            if (InstallProgress >= EstimatedProgressCeiling)
            {
                return true;
            }

            // Each step is a twentieth of what remains up to 95, but at least 0.5. From 0 the step
            // is 4.75. From 85 it is 0.5. From 94.8 it is capped to land exactly on 95.
            InstallProgress = Math.Min(EstimatedProgressCeiling, InstallProgress + Math.Max(0.5, (EstimatedProgressCeiling - InstallProgress) / 20));
            return false;
        }

        protected string GetErrorMessage(InstallerErrorCodes errorCode, string file, int exitCode)
        {
            switch (errorCode)
            {
                case InstallerErrorCodes.UserCanceled:
                    return Strings.UserCanceledMessage;
                case InstallerErrorCodes.InstallErrorFileNotFound:
                // A missing file and a bad signature show the same invalid-path text.
                case InstallerErrorCodes.InstallErrorInvalildSignature:
                    return string.Format(Strings.FailedToLaunchMessageFormat, file, Strings.InvalidPathMessage);
                default:
                    // Any other code shows its enum name and the process exit code, e.g. "X
                    // (1603)".
                    return string.Format(Strings.FailedToLaunchMessageFormat, file, string.Format("{0} ({1})", errorCode, exitCode));
            }
        }

        /// <summary>
        /// The error state is set before the event, so handlers read current values. A success
        /// clears HasInstallError, and only a failure is passed up to the parent.
        /// </summary>
        protected virtual void NotifyInstallationFinished(bool successful, string errorMessage, InstallerErrorCodes errorCodeParam)
        {
            ErrorCode = errorCodeParam;
            HasInstallError = !successful;
            if (!successful)
            {
                Parent?.NotifyParentInstallError(errorCodeParam);
            }

            InstallationFinishedEvent?.Invoke(this, new InstallationStatusEventArgs(successful, errorMessage, errorCodeParam));
        }

        protected void NotifyInstallationStarted()
        {
            InstallationStartedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike install, an uninstall failure is not passed to the parent.
        /// </summary>
        protected void NotifyUninstallationFinished(bool successful, string errorMessage, InstallerErrorCodes errorCodeParam)
        {
            ErrorCode = errorCodeParam;
            HasUninstallError = !successful;
            UninstallationFinishedEvent?.Invoke(this, new UninstallationStatusEventArgs(successful, errorMessage, errorCodeParam));
        }

        protected void NotifyUninstallationStarted()
        {
            UninstallationStartedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
