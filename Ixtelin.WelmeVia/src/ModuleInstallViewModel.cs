/*
 * Tracks one module's progress through download, install and uninstall, and turns it into a set of
 * bindable visibility flags and a status message for a view. The constructor subscribes private
 * handlers to the download and install items' start and finish events. Each handler and each
 * public command picks an InstallationState and passes it to SetVisibilityState, which records it
 * as the current state and turns on exactly one of the seven Is...Visible flags. A cancel flag set
 * by InstallationCanceled persists and changes how later events are mapped. Each property setter
 * raises PropertyChanged only when its value actually changes.
 */
using System;
using System.ComponentModel;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// View Model for an Installable Module/Component
    /// </summary>
    public class ModuleInstallViewModel: INotifyPropertyChanged,IModuleInstallViewModel, IViewModel
    {
        /// <summary>
        /// Every member has a matching case in SetVisibilityState, so a member added here needs a
        /// case there too or SetVisibilityState will throw for it.
        /// </summary>
        private enum InstallationState
        {
            WaitingToStart,
            CanceledAfterWaiting,
            Downloading,
            DownloadCanceled,
            DownloadHasError,
            WaitingToInstall,
            CanceledBeforeInstall,
            Installing,
            InstallError,
            InstallSuccessful,
            CancelAfterInstallFinished,
            Uninstalling,
            UninstallSuccessful,
            UninstallError,
            UninstalledAfterCanceledInstall
        };

        /// <summary>
        /// Guards cancelRequested and currentState so that a cancel request and a download or
        /// install event handler cannot interleave their state checks and transitions.
        /// </summary>
        private readonly object myLock = new object();
        /// <summary>
        /// Nothing in this class sets this back to false, so once a cancel is requested, every
        /// later download or install event is mapped through the canceled branches.
        /// </summary>
        private bool cancelRequested;
        /// <summary>
        /// Holds the last state passed to SetVisibilityState; InstallationCanceled reads it to
        /// decide whether cancelling changes the display immediately.
        /// </summary>
        private InstallationState currentState;
        private IDownloadItem downloadItem;
        private IInstallItem installItem;
        private bool isDownloadStatusVisible;
        private bool isErrorVisible;
        private bool isInstallationStatusVisible;
        private bool isSuccessfulVisible;
        private bool isUninstallationStatusVisible;
        private bool isWaitingVisible;
        private bool isWarningVisible;
        private ISoftwareModule softwareModule;
        private string statusMessage;

        /// <summary>
        /// ViewModel for a Module that can be Downloaded and Installed or should just be Installed
        /// </summary>
        /// <param name="downloadItem">Downloadable Item (Null if this Item just needs installation)</param>
        /// <param name="installItem">Installable Item</param>
        /// <param name="softwareModule">Software Module to be installed</param>
        public ModuleInstallViewModel(IDownloadItem downloadItem, IInstallItem installItem, ISoftwareModule softwareModule)
        {
            this.downloadItem = downloadItem;
            this.installItem = installItem;
            this.softwareModule = softwareModule;

            // No handler can be attached to PropertyChanged yet, so the flag changes made here
            // raise no notifications; they only set the starting values the view reads when it
            // first binds.
            SetVisibilityState(InstallationState.WaitingToStart);
            // If this Module needs to be downloaded before installing - Register to the Downloader Events
            if (this.downloadItem != null)
            {
                // Subscriptions are made only on the items passed in here; assigning a new item
                // through DownloadItem or InstallItem later does not move these handlers to it.
                this.downloadItem.DownloadFinishedEvent += DownloadItemOnDownloadFinishedEvent;
                this.downloadItem.DownloadStartedEvent += DownloadItemOnDownloadStartedEvent;
            }

            // Register Install Events
            if (installItem != null)
            {
                // The null check uses the constructor parameter, which at this point refers to the
                // same object as the field.
                this.installItem.InstallationFinishedEvent += InstallItemOnInstallationFinishedEvent;
                this.installItem.InstallationStartedEvent += InstallItemOnInstallationStartedEvent;
                
                // The same install item reports uninstall progress, which the view model shows
                // after an install has been cancelled or rolled back.
                this.installItem.UninstallationFinishedEvent += InstallItemOnUninstallationFinishedEvent;
                this.installItem.UninstallationStartedEvent += InstallItemOnUninstallationStartedEvent;
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region public properties

        /// <summary>
        /// The comparison is by reference, because interfaces cannot overload !=, so assigning the
        /// same instance again raises no notification.
        /// </summary>
        public IDownloadItem DownloadItem
        {
            get { return downloadItem; }
            set
            {
                if (value != downloadItem)
                {
                    downloadItem = value;
                    NotifyPropertyChanged("DownloadItem");
                }
            }
        }

        public IInstallItem InstallItem
        {
            get { return installItem; }
            set
            {
                if (value != installItem)
                {
                    installItem = value;
                    NotifyPropertyChanged("InstallItem");
                }
            }
        }

        public bool IsDownloadStatusVisible
        {
            get { return isDownloadStatusVisible; }
            private set
            {
                if (value != isDownloadStatusVisible)
                {
                    isDownloadStatusVisible = value;
                    NotifyPropertyChanged("IsDownloadStatusVisible");
                }
            }
        }

        public bool IsErrorVisible
        {
            get { return isErrorVisible; }
            private set
            {
                if (value != isErrorVisible)
                {
                    isErrorVisible = value;
                    NotifyPropertyChanged("IsErrorVisible");
                }
            }
        }

        /// <summary>
        /// Reads straight through to the current SoftwareModule on every get and raises no change
        /// notification of its own.
        /// </summary>
        public bool IsHidden
        {
            get { return SoftwareModule.IsHiddenModule; }
        }

        public bool IsInstallationStatusVisible
        {
            get { return isInstallationStatusVisible; }
            private set
            {
                if (value != isInstallationStatusVisible)
                {
                    isInstallationStatusVisible = value;
                    NotifyPropertyChanged("IsInstallationStatusVisible");
                }
            }
        }

        public bool IsSuccessfulVisible
        {
            get { return isSuccessfulVisible; }
            private set
            {
                if (value != isSuccessfulVisible)
                {
                    isSuccessfulVisible = value;
                    NotifyPropertyChanged("IsSuccessfulVisible");
                }
            }
        }

        public bool IsUninstallationStatusVisible
        {
            get { return isUninstallationStatusVisible; }
            private set
            {
                if (value != isUninstallationStatusVisible)
                {
                    isUninstallationStatusVisible = value;
                    NotifyPropertyChanged("IsUninstallationStatusVisible");
                }
            }
        }

        public bool IsWaitingVisible
        {
            get { return isWaitingVisible; }
            private set
            {
                if (value != isWaitingVisible)
                {
                    isWaitingVisible = value;
                    NotifyPropertyChanged("IsWaitingVisible");
                }
            }
        }

        public bool IsWarningVisible
        {
            get { return isWarningVisible; }
            private set
            {
                if (value != isWarningVisible)
                {
                    isWarningVisible = value;
                    NotifyPropertyChanged("IsWarningVisible");
                }
            }
        }

        public ISoftwareModule SoftwareModule
        {
            get { return softwareModule; }
            set
            {
                if (value != softwareModule)
                {
                    softwareModule = value;
                    NotifyPropertyChanged("SoftwareModule");
                }
            }
        }

        /// <summary>
        /// Strings are compared by value, so assigning an equal message raises no PropertyChanged.
        /// </summary>
        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                if (value != statusMessage)
                {
                    statusMessage = value;
                    NotifyPropertyChanged("StatusMessage");
                }
            }
        }
        #endregion

        /// <summary>
        /// Called when the User Cancels the Installation. This is called only after the installation has begun.
        /// (If a cancellation is requested while the Modules are waiting to be downloaded or installed. This
        /// method is not called.
        /// </summary>
        public void InstallationCanceled()
        {
            // Taking the lock before setting the flag keeps a download or install handler from
            // changing currentState between the flag being set and the state being checked below.
            lock (myLock)
            {
                cancelRequested = true;

                // Only the three waiting or downloading states change the display right away. In
                // any other state, such as Installing, only the flag is set, and the later
                // finished event picks the display from it.
                if (currentState == InstallationState.WaitingToStart)
                {
                    SetVisibilityState(InstallationState.CanceledAfterWaiting);
                } 
                else if (currentState == InstallationState.Downloading)
                {
                    SetVisibilityState(InstallationState.DownloadCanceled);
                } 
                else if (currentState == InstallationState.WaitingToInstall)
                {
                    SetVisibilityState(InstallationState.CanceledBeforeInstall);
                }
            }
        }

        /// <summary>
        /// Shows the same waiting display that a completed install shows after a cancel. This call
        /// does not take the lock.
        /// </summary>
        public void Uninstallation()
        {
            SetVisibilityState(InstallationState.CancelAfterInstallFinished);
        }

        /// <summary>
        /// Called when the Module is staged to be downloaded and installed in the near future
        /// </summary>
        public void WaitForNextStep()
        {
            // Resets the display to the waiting state. The cancel flag is not cleared, so a module
            // that was cancelled keeps ignoring the start events.
            SetVisibilityState(InstallationState.WaitingToStart);
        }

        private void DownloadItemOnDownloadFinishedEvent(object sender, DownloadStatusEventArgs args)
        {
            lock (myLock)
            {
                // After a cancel, download start and finish events leave the display as
                // InstallationCanceled set it.
                if (!cancelRequested)
                {
                    SetVisibilityState(args.DownloadCompleted
                        ? InstallationState.WaitingToInstall
                        : InstallationState.DownloadHasError);
                }
            }
            // The message is set outside the lock and even after a cancel. For example, a download
            // that finishes after cancelling still sets the ready-to-install text, while the flags
            // keep showing the cancel error.
            StatusMessage = args.DownloadCompleted
                ? Strings.ReadyToInstallMessage
                : args.ErrorMessage;
        }

        private void DownloadItemOnDownloadStartedEvent(object sender, EventArgs args)
        {
            lock (myLock)
            {
                if (!cancelRequested)
                {
                    SetVisibilityState(InstallationState.Downloading);
                }
            }
        }

        private void InstallItemOnInstallationFinishedEvent(object sender, InstallationStatusEventArgs args)
        {
            lock (myLock)
            {
                // With no cancel, the completion flag picks between the success and error
                // displays.
                if (!cancelRequested)
                {
                    SetVisibilityState(args.InstallationCompleted
                        ? InstallationState.InstallSuccessful
                        : InstallationState.InstallError);
                }
                else
                {
                    // After a cancel, only a completed install changes the display, to
                    // CancelAfterInstallFinished, which shows the waiting flag. A failed install
                    // leaves the current state and flags as they were.
                    if (args.InstallationCompleted)
                    {
                        SetVisibilityState(InstallationState.CancelAfterInstallFinished);
                    }
                }
            }
            // The message follows args.InstallationCompleted whether or not a cancel was
            // requested.
            StatusMessage = args.InstallationCompleted
                ? Strings.InstallCompletedSuccessfullyMessage
                : args.ErrorMessage;
        }

        private void InstallItemOnInstallationStartedEvent(object sender, EventArgs args)
        {
            lock (myLock)
            {
                // After a cancel, the Installing display is not shown, but the installing message
                // below is still set.
                if (!cancelRequested)
                {
                    SetVisibilityState(InstallationState.Installing);
                }
            }
            // This sits outside the cancel check, so it replaces whatever message is current even
            // after a cancel.
            StatusMessage = Strings.InstallingMessage;
        }
        
        private void InstallItemOnUninstallationFinishedEvent(object sender, UninstallationStatusEventArgs args)
        {
            lock (myLock)
            {
                // After a cancel, the warning display is chosen whether or not
                // args.UninstallationCompleted is true. Only the message below still reflects the
                // outcome.
                if (cancelRequested)
                {
                    SetVisibilityState(InstallationState.UninstalledAfterCanceledInstall);
                }
                else
                {
                    // With no cancel, uninstall success reuses the same success flag as a
                    // completed install.
                    SetVisibilityState(args.UninstallationCompleted
                        ? InstallationState.UninstallSuccessful
                        : InstallationState.UninstallError);
                }
            }
            // Example: after a cancel, if the uninstall fails, the warning flag is shown together
            // with args.ErrorMessage.
            StatusMessage = args.UninstallationCompleted
                ? Strings.UninstallCompletedSuccessfullyMessage
                : args.ErrorMessage;
        }

        private void InstallItemOnUninstallationStartedEvent(object sender, EventArgs args)
        {
            // Unlike the other handlers, this one neither takes the lock nor checks the cancel
            // flag, so it always switches to the Uninstalling display.
            SetVisibilityState(InstallationState.Uninstalling);
            StatusMessage = Strings.UninstallingMessage;
        }

        private void NotifyPropertyChanged(String info)
        {
            // When nothing has subscribed, the event is null, and the check skips raising it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void SetVisibilityState(InstallationState state)
        {
            // The state is recorded before the flags change, so a PropertyChanged handler raised
            // below already sees the new state.
            currentState = state;
            // Each case writes all seven flags and sets exactly one of them to true. Because the
            // setters skip unchanged values, a transition raises at most two notifications, one
            // for the flag turned off and one for the flag turned on. For example, going from
            // Downloading to WaitingToInstall notifies IsDownloadStatusVisible and
            // IsWaitingVisible.
            switch (state)
            {
                case InstallationState.WaitingToStart:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = true;
                    IsWarningVisible = false;
                    break;
                case InstallationState.CanceledAfterWaiting:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.Downloading:
                    IsDownloadStatusVisible = true;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.DownloadCanceled:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.DownloadHasError:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.WaitingToInstall:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = true;
                    IsWarningVisible = false;
                    break;
                case InstallationState.CanceledBeforeInstall:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.Installing:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = true;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.InstallError:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.InstallSuccessful:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = true;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                // This shares the waiting flag with WaitingToStart and WaitingToInstall, so the
                // view cannot tell these three states apart from the flags alone.
                case InstallationState.CancelAfterInstallFinished:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = true;
                    IsWarningVisible = false;
                    break;
                case InstallationState.Uninstalling:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = true;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.UninstallSuccessful:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = true;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                case InstallationState.UninstallError:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = true;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = false;
                    break;
                // This is the only state that shows the warning flag, and it is reached only
                // through an uninstall that finishes after a cancel.
                case InstallationState.UninstalledAfterCanceledInstall:
                    IsDownloadStatusVisible = false;
                    IsErrorVisible = false;
                    IsInstallationStatusVisible = false;
                    IsSuccessfulVisible = false;
                    IsUninstallationStatusVisible = false;
                    IsWaitingVisible = false;
                    IsWarningVisible = true;
                    break;
                default:
                    // Reached only for a value outside the declared members, such as an integer
                    // cast to InstallationState.
                    throw new ArgumentOutOfRangeException("state", state, "State not accepted");
            }
        }
    }
}
