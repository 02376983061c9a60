using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixtelin.WelmeVia.Resources;
using log4net;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Several install items run as one, in the given order: progress is weighted by each item's
    /// ScaleFactor, and the first failure ends the run.
    /// </summary>
    public class CombinedInstallItem : InstallItemBase
    {
        private readonly List<IInstallItem> installItems;
        private readonly ILog logger;
        private readonly object myLock = new object();
        private bool cancelRequested;
        private int currentIndex = -1;
        private InstallerErrorCodes errorCode;
        private bool forceInstall;
        private bool hasInstallError;
        private bool hasUninstallError;
        private bool isLastModule;
        private bool isPaused;
        private bool isRunning;
        private bool needsLastModuleFlag;
        private bool restartRequired;
        private bool uninstalling;
        private bool waitForUninstallFile;

        public CombinedInstallItem(List<IInstallItem> installItems, ILog logger)
        {
            this.installItems = installItems ?? new List<IInstallItem>();
            this.logger = logger;

            foreach (IInstallItem item in this.installItems)
            {
                if (item is InstallItemBase itemBase)
                {
                    itemBase.Parent = this;
                }

                item.InstallationFinishedEvent += OnItemInstallationFinished;
                item.UninstallationFinishedEvent += OnItemUninstallationFinished;
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        public override InstallerErrorCodes ErrorCode
        {
            get => errorCode;
            protected set
            {
                errorCode = value;
                OnPropertyChanged("ErrorCode");
            }
        }

        public override bool HasInstallError
        {
            get => hasInstallError;
            protected set => hasInstallError = value;
        }

        public override bool HasUninstallError
        {
            get => hasUninstallError;
            protected set => hasUninstallError = value;
        }

        public override double InstallProgress
        {
            get => WeightedProgress(i => i.InstallProgress);
            // Progress is always derived from the parts, so writes from the base class are
            // dropped.
            protected set { }
        }

        public override bool IsPaused
        {
            get { lock (myLock) return isPaused; }
            protected set { lock (myLock) isPaused = value; }
        }

        /// <summary>
        /// The id of the primary module among the parts, else of the first part.
        /// </summary>
        public override string ModuleId
        {
            get
            {
                // The part holding a module marked IsPrimaryModule wins. With parts A and B, where
                // only B holds a primary module, the id is B's.
                IInstallItem primary = installItems.FirstOrDefault(i => i.GetAllModules().Any(m => m.IsPrimaryModule)) ?? installItems.FirstOrDefault();
                return primary?.ModuleId;
            }
            protected set { }
        }

        public override bool ShowIndeterminateProgress => CurrentItem?.ShowIndeterminateProgress ?? false;

        public override int TotalItemsToInstall => installItems.Sum(i => i.TotalItemsToInstall);

        public override int TotalItemsToUninstall => installItems.Sum(i => i.TotalItemsToUninstall);

        public override double UninstallProgress
        {
            get => WeightedProgress(i => i.UninstallProgress);
            protected set { }
        }

        private IInstallItem CurrentItem
        {
            get
            {
                lock (myLock)
                {
                    return currentIndex >= 0 && currentIndex < installItems.Count ? installItems[currentIndex] : null;
                }
            }
        }

        public override void Cancel()
        {
            bool running;
            lock (myLock)
            {
                running = isRunning;
                // RunNext reads this flag before it starts each part.
                cancelRequested = true;
            }

            // A running part finishes; the parts after it are not started.
            if (!running)
            {
                // Nothing is running, so the cancel is reported at once as an install finish.
                NotifyInstallationFinished(false, Strings.UserCanceledMessage, InstallerErrorCodes.UserCanceled);
            }
        }

        public override bool CanLaunch()
        {
            return installItems.Any(i => i.CanLaunch());
        }

        public override List<string> GetAllModuleIds()
        {
            return installItems.SelectMany(i => i.GetAllModuleIds()).ToList();
        }

        public override List<ISoftwareModule> GetAllModules()
        {
            return installItems.SelectMany(i => i.GetAllModules()).ToList();
        }

        public override void Install(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
            // Refused while a run is going on; the caller then gets no started or finished event.
            if (!Begin(false, forceInstall, needsLastModuleFlag, isLastModule, false))
            {
                return;
            }

            NotifyInstallationStarted();
            RunNext();
        }

        public override void Launch()
        {
            installItems.FirstOrDefault(i => i.CanLaunch())?.Launch();
        }

        public override void Pause()
        {
            IsPaused = true;
            // Unlike pausing a download, every part is paused, not only the current one.
            foreach (IInstallItem item in installItems)
            {
                item.Pause();
            }

            OnPropertyChanged("IsPaused");
        }

        public override void Uninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false)
        {
            if (!Begin(true, false, needsLastModuleFlag, isLastModule, waitForUninstallFile))
            {
                return;
            }

            NotifyUninstallationStarted();
            RunNext();
        }

        public override void Unpause()
        {
            IsPaused = false;
            foreach (IInstallItem item in installItems)
            {
                item.Unpause();
            }

            OnPropertyChanged("IsPaused");
        }

        private bool Begin(bool uninstall, bool force, bool needsLast, bool isLast, bool waitForFile)
        {
            lock (myLock)
            {
                if (isRunning)
                {
                    return false;
                }

                isRunning = true;
                cancelRequested = false;
                restartRequired = false;
                // -1 so that RunNext starts at index 0.
                currentIndex = -1;
                uninstalling = uninstall;
                forceInstall = force;
                needsLastModuleFlag = needsLast;
                isLastModule = isLast;
                waitForUninstallFile = waitForFile;
            }

            return true;
        }

        private void End(bool successful, string errorMessage, InstallerErrorCodes code)
        {
            bool uninstall;
            lock (myLock)
            {
                isRunning = false;
                uninstall = uninstalling;
            }

            if (uninstall)
            {
                NotifyUninstallationFinished(successful, errorMessage, code);
            }
            else
            {
                NotifyInstallationFinished(successful, errorMessage, code);
            }
        }

        private void OnItemInstallationFinished(object sender, InstallationStatusEventArgs args)
        {
            OnItemFinished(sender, args.InstallationCompleted, args.ErrorMessage, args.ErrorCode, false);
        }

        private void OnItemFinished(object sender, bool completed, string errorMessage, InstallerErrorCodes code, bool uninstall)
        {
            lock (myLock)
            {
                // The check and the read of the current part share the lock, so the index can't
                // move between them. Finishes that come after the run, from the other direction or
                // from a part that isn't current are ignored.
                if (!isRunning || uninstalling != uninstall || sender != CurrentItemUnlocked())
                {
                    return;
                }

                // A restart request from any part is kept and reported at the end, even when later
                // parts return None.
                restartRequired |= code == InstallerErrorCodes.RestartRequired;
            }

            // The first failure ends the run, and the remaining parts are not touched.
            if (!completed)
            {
                logger?.Debug($"Combined item {ModuleId} stopped at {((IInstallItem)sender).ModuleId}: {errorMessage}");
                End(false, errorMessage, code);
                return;
            }

            RunNext();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        private void OnItemUninstallationFinished(object sender, UninstallationStatusEventArgs args)
        {
            OnItemFinished(sender, args.UninstallationCompleted, args.ErrorMessage, args.ErrorCode, true);
        }

        /// <summary>
        /// Callers must hold myLock.
        /// </summary>
        private IInstallItem CurrentItemUnlocked()
        {
            return currentIndex >= 0 && currentIndex < installItems.Count ? installItems[currentIndex] : null;
        }

        private void RunNext()
        {
            IInstallItem next;
            bool last;
            bool canceled;
            bool uninstall;
            lock (myLock)
            {
                currentIndex++;
                next = CurrentItemUnlocked();
                // Only the final part may get isLastModule: with 3 parts and isLastModule true,
                // only index 2 is told it is last.
                last = currentIndex == installItems.Count - 1;
                // A cancel stops only installs; an uninstall goes on through every part.
                canceled = cancelRequested && !uninstalling;
                uninstall = uninstalling;
            }

            if (canceled)
            {
                End(false, Strings.UserCanceledMessage, InstallerErrorCodes.UserCanceled);
                return;
            }

            if (next == null)
            {
                End(true, string.Empty, restartRequired ? InstallerErrorCodes.RestartRequired : InstallerErrorCodes.None);
                return;
            }

            if (uninstall)
            {
                next.Uninstall(needsLastModuleFlag, isLastModule && last, waitForUninstallFile);
            }
            else
            {
                next.Install(forceInstall, needsLastModuleFlag, isLastModule && last);
            }
        }

        private double WeightedProgress(Func<IInstallItem, double> progress)
        {
            double weights = installItems.Sum(i => (double)i.ScaleFactor);
            // Weighted mean: ScaleFactor 1 and 3 with progress 100 and 0 give (100 + 0) / 4 = 25.
            // A total weight of 0 or less gives 0.
            return weights <= 0 ? 0 : installItems.Sum(i => progress(i) * i.ScaleFactor) / weights;
        }
    }
}
