/*
 * Defines Prism composite events for closing the splash screen, manifest download, page navigation
 * and taskbar progress, plus the EventArgs payloads that carry download, file-info, installation,
 * uninstallation, navigation and progress data. Each payload is a plain data holder: constructors
 * copy their arguments into public settable properties with no validation. The shorter
 * constructors fill in "no error" defaults, so subscribers can read ErrorMessage as an empty
 * string instead of checking for null.
 */
using System;
using System.Windows.Shell;
using Microsoft.Practices.Prism.Events;

namespace Ixtelin.WelmeVia
{
    // ReSharper disable UnusedMember.Global
    /// <summary>
    /// Event for when installer is ready to close splash screen.
    /// </summary>
    public class CloseSplashScreenEvent : CompositePresentationEvent<EventArgs>
    {
    }

    /// <summary>
    /// Reports download status.
    /// </summary>
    public class DownloadStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Stores each argument exactly as passed, so a null errorMessage given here stays null;
        /// only the three-argument overload guarantees an empty string.
        /// </summary>
        public DownloadStatusEventArgs(string filePath, string url, bool downloadCompleted, string errorMessage)
        {
            FilePath = filePath;
            Url = url;
            DownloadCompleted = downloadCompleted;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Chains to the full constructor with string.Empty, so a status without an error always
        /// has a non-null ErrorMessage.
        /// </summary>
        public DownloadStatusEventArgs(string filePath, string url, bool downloadCompleted)
            : this(filePath, url, downloadCompleted, string.Empty)
        {
        }

        public bool DownloadCompleted { get; set; }
        public string ErrorMessage { get; set; }
        public string FilePath { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// Tells that the file size is ready.
    /// </summary>
    public class GetInfoEventArgs : EventArgs
    {
        /// <summary>
        /// FileSize is stored whatever isSuccessful says; nothing here ties them, so a caller
        /// should check IsSuccessful before trusting the size.
        /// </summary>
        public GetInfoEventArgs(bool isSuccessful, long fileSize)
        {
            IsSuccessful = isSuccessful;
            FileSize = fileSize;
        }

        public long FileSize { get; set; }
        public bool IsSuccessful { get; set; }
    }

    /// <summary>
    /// Reports installation status.
    /// </summary>
    public class InstallationStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Fills in an empty message and InstallerErrorCodes.None, so a plain completion report
        /// carries no error details.
        /// </summary>
        public InstallationStatusEventArgs(bool installationCompleted)
            : this(installationCompleted, string.Empty, InstallerErrorCodes.None)
        {
        }

        /// <summary>
        /// Takes the completion flag, message and code independently; no check keeps a completed
        /// installation from also carrying an error code.
        /// </summary>
        public InstallationStatusEventArgs(bool installationCompleted, string errorMessage, InstallerErrorCodes errorCode)
        {
            InstallationCompleted = installationCompleted;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }

        public InstallerErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public bool InstallationCompleted { get; set; }
    }

	/// <summary>
	/// Manifest download event.
	/// </summary>
	public class ManifestDownloadEvent : CompositePresentationEvent<ManifestDownloadEventArgs>
	{
	}

	/// <summary>
	/// Event arguments for ManifestDownloadEvent.
	/// </summary>
	public class ManifestDownloadEventArgs : EventArgs
	{
		/// <summary>
		/// Carries only this flag and no file or status details.
		/// </summary>
		public ManifestDownloadEventArgs(bool isBeginning)
		{
			IsBeginning = isBeginning;
		}

		public bool IsBeginning { get; set; }
	}

	/// <summary>
	/// Page navigation event.
	/// </summary>
	public class NavigatePageEvent : CompositePresentationEvent<NavigatePageEventArgs>
    {
    }

    /// <summary>
    /// Event argument class for page navigation event.
    /// </summary>
    public class NavigatePageEventArgs : EventArgs
    {
        public NavigatePageEventArgs(NavigationDirection direction)
        {
            Direction = direction;
        }

        public NavigationDirection Direction { get; set; }
    }

    /// <summary>
    /// Taskbar progress event.
    /// </summary>
    public class TaskbarProgressEvent : CompositePresentationEvent<TaskbarProgressEventArgs>
    {
    }

    /// <summary>
    /// Event arguments for TaskbarProgressEvent.
    /// </summary>
    public class TaskbarProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Progress is stored unclamped and independently of State; any range the consumer expects
        /// is not enforced here.
        /// </summary>
        public TaskbarProgressEventArgs(TaskbarItemProgressState state, double progress)
        {
            State = state;
            Progress = progress;
        }

        public double Progress { get; set; }
        public TaskbarItemProgressState State { get; set; }
    }

    /// <summary>
    /// Reports uninstallation status.
    /// </summary>
    public class UninstallationStatusEventArgs : EventArgs
    {
        public UninstallationStatusEventArgs(bool uninstallationCompleted)
            : this(uninstallationCompleted, string.Empty, InstallerErrorCodes.None)
        {
        }

        /// <summary>
        /// Mirrors InstallationStatusEventArgs field for field; the one-argument overload again
        /// defaults to an empty message and InstallerErrorCodes.None.
        /// </summary>
        public UninstallationStatusEventArgs(bool uninstallationCompleted, string errorMessage, InstallerErrorCodes errorCode)
        {
            UninstallationCompleted = uninstallationCompleted;
            ErrorMessage = errorMessage;
            ErrorCode = errorCode;
        }

        public InstallerErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public bool UninstallationCompleted { get; set; }
    }

    // ReSharper restore UnusedMember.Global
}
