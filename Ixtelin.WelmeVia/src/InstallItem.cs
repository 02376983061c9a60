/*
 * Drives the install and uninstall of one software module, either by running its installer or
 * uninstaller as a child process or by animating progress when there is nothing to run. Install
 * and Uninstall hand the work to a background delegate. OnInstall and OnUninstall then choose a
 * real path or a no-file path. The real paths poll the process every Timeout milliseconds,
 * stepping progress, honouring the pause flag and mapping the exit code through the module. The
 * installing, uninstalling and paused flags are shared across threads and are touched under
 * MyLock. GetUninstallPathAndArgs resolves the uninstall path and arguments, from the module or
 * the registry, before each uninstall.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Wraps exactly one ISoftwareModule and its installer file, so GetAllModules and
    /// GetAllModuleIds always return single-element lists.
    /// </summary>
    public class InstallItem : InstallItemBase
    {
        /// <summary>
        /// Registry subkey paths relative to HKEY_LOCAL_MACHINE, read through its 32-bit view by
        /// RegistryHasSubkeys. When the paired uninstaller below is the resolved uninstall path and
        /// this key holds any value, that uninstaller is not run.
        /// </summary>
        const string GmsDependencyRegistry = @"SOFTWARE\Ixtelin\Services\GMS\Dependencies";
        /// <summary>
        /// Compared case-insensitively against the whole resolved uninstall path in
        /// CanModuleBeUninstalled, and only an exact match selects the paired dependency key.
        /// </summary>
        const string GmsUninstallFile = @"C:\Windows\Installer\Ixtelin Game Manager Service\RzGMSuninstall.exe";
        const string NatashaDependencyRegistry = @"SOFTWARE\Ixtelin\Services\IxtelinCentral\Dependencies";
        const string NatashaUninstallFile = @"C:\Windows\Installer\Ixtelin Central\RCUninstall.exe";
        const string RigDependencyRegistry = @"SOFTWARE\Ixtelin\Services\RIG\Dependencies";
        const string RigUninstallFile = @"C:\Windows\Installer\Ixtelin InGame Engine\uninstall.exe";

        protected const int MaxAdditionalWaitTime = 30;
        /// <summary>
        /// Milliseconds slept on each check while paused, in the wait-before-start, spin and
        /// wait-before-report loops.
        /// </summary>
        protected const int PauseWaitTime = 500;
        /// <summary>
        /// Milliseconds per WaitForExit slice while a child process runs, and the sleep between
        /// retries when waiting for an uninstall file. Each slice is one progress tick.
        /// </summary>
        protected const int Timeout = 1000;
        /// <summary>
        /// Smallest progress change that raises a notification, so setting a nearly equal double is
        /// not reported.
        /// </summary>
        protected const double Tolerance = 0.00001;

        private readonly string filePath;
        private readonly string installArguments;
        private readonly string installLocation;
        private readonly log4net.ILog logger;
        private readonly IProcessStarter processStarter;
        private readonly ISoftwareModule softwareModule;
        /// <summary>
        /// Guards isInstalling, isUninstalling and isPaused, which the worker thread and callers of
        /// Cancel, Pause and Unpause reach from different threads.
        /// </summary>
        private readonly object myLock = new object();

        /// <summary>
        /// Counts the spin ticks on which IncrementInstallationProgress returned true.
        /// ShowIndeterminateProgress is computed from it.
        /// </summary>
        private int additionalWaitTime;
        private InstallerErrorCodes errorCode;
        private bool hasInstallError;
        private bool hasUninstallError;
        /// <summary>
        /// Install argument string after placeholder expansion in the constructor. When it is set,
        /// it replaces installArguments rather than being added to them.
        /// </summary>
        private string installLocationParameter;
        private double installProgress;
        private bool isInstalling;
        private bool isPaused;
        private bool isUninstalling;
        private string launchFilePath;
        private string moduleId;
        /// <summary>
        /// uninstallArguments and uninstallFilePath are recomputed by GetUninstallPathAndArgs at
        /// construction and again at the start of every uninstall.
        /// </summary>
        private string uninstallArguments;
        private string uninstallFilePath;
        private double uninstallProgress;

        /// <summary>
        /// Assigns the fields first, because the placeholder expansion and the final
        /// GetUninstallPathAndArgs call both read InstallLocation and the module's settings.
        /// </summary>
        public InstallItem(string filePath, string installLocation, ISoftwareModule softwareModule, log4net.ILog logger, IProcessStarter processStarter)
        {
            this.filePath = filePath;
            this.installLocation = installLocation;
            this.softwareModule = softwareModule;
            this.logger = logger;
            this.processStarter = processStarter;

            installArguments = softwareModule.InstallParameters;

            installLocationParameter = softwareModule.InstallLocationParameter;
            launchFilePath = softwareModule.GetAbsoluteLaunchPath(installLocation);
            moduleId = softwareModule.ModuleId;
            errorCode = InstallerErrorCodes.None;

            // Only one kind of placeholder is expanded. If %INSTALL_LOCATION% is present it wins,
            // and %PROGRAM_FILES_64% is then left untouched. For example, /D=%INSTALL_LOCATION%
            // with install location C:\Games becomes /D=C:\Games.
            if (!string.IsNullOrEmpty(installLocationParameter) && !string.IsNullOrEmpty(InstallLocationParameter))
            {
                if (installLocationParameter.Contains("%INSTALL_LOCATION%"))
                {
                    installLocationParameter = installLocationParameter.Replace("%INSTALL_LOCATION%", InstallLocation);
                }
                else if (installLocationParameter.Contains("%PROGRAM_FILES_64%"))
                {
                    // Windows expands %ProgramW6432% to the 64-bit Program Files folder. If the
                    // variable is unset, the literal text stays in the argument.
                    string programFiles64Location = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
                    installLocationParameter = installLocationParameter.Replace("%PROGRAM_FILES_64%", programFiles64Location);
                }
            }

            // Get Uninstall information
            GetUninstallPathAndArgs();
        }

        /// <summary>
        /// Setting it always raises ShowIndeterminateProgress, since that property has no setter
        /// and is derived from this value.
        /// </summary>
        protected int AdditionalWaitTime
        {
            get => additionalWaitTime;
            set
            {
                additionalWaitTime = value;
                OnPropertyChanged("ShowIndeterminateProgress");
            }
        }

        public override InstallerErrorCodes ErrorCode
        {
            get => errorCode;
            protected set
            {
                if (value != errorCode)
                {
                    errorCode = value;
                    OnPropertyChanged("ErrorCode");
                }
            }
        }

        protected string FilePath => filePath;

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

        protected string InstallArguments => installArguments;

        protected string InstallLocation => installLocation;

        protected string InstallLocationParameter => installLocationParameter;

        public override double InstallProgress
        {
            get => installProgress;
            protected set
            {
                // Changes within Tolerance are ignored; for example, setting 42.000001 over 42
                // raises nothing.
                if (Math.Abs(value - installProgress) > Tolerance)
                {
                    installProgress = value;
                    OnPropertyChanged("InstallProgress");
                }
            }
        }

        protected bool IsInstalling
        {
            get => isInstalling;
            set => isInstalling = value;
        }

        public override bool IsPaused
        {
            get => isPaused;
            protected set
            {
                if (value != isPaused)
                {
                    isPaused = value;
                    OnPropertyChanged("IsPaused");
                }
            }
        }

        protected log4net.ILog Logger => logger;

        public override string ModuleId
        {
            get => moduleId;
            protected set
            {
                if (value != moduleId)
                {
                    moduleId = value;
                    OnPropertyChanged("ModuleId");
                }
            }
        }

        protected object MyLock => myLock;

        public override bool ShowIndeterminateProgress
        {
            get
            {
                // The offset is clamped into 0..15. With ScaleFactor 10 it is 15 - 100 / 10 = 5,
                // so the result turns true once AdditionalWaitTime reaches 16. With ScaleFactor 5
                // the raw value is -5, clamped to 0, so 11 ticks suffice.
                int logXOffset = Math.Max(Math.Min(15 - 100 / ScaleFactor, 15), 0);
                return AdditionalWaitTime - logXOffset > 10;
            }
        }

        /// <summary>
        /// Progress of 99.99 or more counts as done, so the item reports one outstanding item
        /// before that point and none after it.
        /// </summary>
        public override int TotalItemsToInstall => !(InstallProgress >= 99.99) ? 1 : 0;

        public override int TotalItemsToUninstall => !(UninstallProgress >= 99.99) ? 1 : 0;

        protected string UninstallArguments => uninstallArguments;

        protected string UninstallFilePath => uninstallFilePath;

        public override double UninstallProgress
        {
            get => uninstallProgress;
            protected set
            {
                if (Math.Abs(value - uninstallProgress) > Tolerance)
                {
                    uninstallProgress = value;
                    OnPropertyChanged("UninstallProgress");
                }
            }
        }

        public override void Cancel()
        {
            // The flags are copied under the lock and the lock is released before notifying, so
            // listeners run without holding MyLock.
            bool installing;
            bool uninstalling;
            lock (MyLock)
            {
                installing = IsInstalling;
                uninstalling = isUninstalling;
            }

            // A running install or uninstall is not cancelled here. The call just returns and any
            // child process runs on. Only an idle item reports a user cancel.
            if (uninstalling || installing)
            {
                return;
            }

            NotifyInstallationFinished(false, Strings.UserCanceledMessage, InstallerErrorCodes.UserCanceled);
        }

        public override bool CanLaunch()
        {
            // Returns false both for a missing path and for a file not on disk, and in either case
            // Launch does nothing.
            return !string.IsNullOrEmpty(launchFilePath) && File.Exists(launchFilePath);
        }

        /// <summary>
        /// This is a single-module item, so the list holds exactly one id.
        /// </summary>
        public override List<string> GetAllModuleIds()
        {
            return new List<string>() { ModuleId };
        }

        public override List<ISoftwareModule> GetAllModules()
        {
            return new List<ISoftwareModule>() { softwareModule };
        }

        public override void Install(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
            Action<bool, bool, bool> action = OnInstall;
            // Runs OnInstall on a background thread and returns at once. The callback calls
            // EndInvoke, so any exception OnInstall lets escape is logged and reported as an
            // unknown install error rather than lost.
            action.BeginInvoke(forceInstall, needsLastModuleFlag, isLastModule, ar =>
            {
                try { ((Action<bool, bool, bool>)ar.AsyncState).EndInvoke(ar); }
                catch (Exception ex)
                {
                    if (Logger != null)
                    {
                        Logger.Error(string.Format("Error installing {0}", FilePath), ex);
                    }

                    NotifyInstallationFinished(false, ex.Message, InstallerErrorCodes.InstallErrorUnknownError);
                }
            }, action);
        }

        public override void Launch()
        {
            if (CanLaunch())
            {
                try
                {
                    // The launch path is quoted so that spaces in it survive. A null
                    // LaunchFileParameters leaves the quoted path followed by a single space.
                    string commandLine = "\"" + launchFilePath + "\" " + (softwareModule.LaunchFileParameters ?? string.Empty);
                    Logger?.Debug("Launching: " + commandLine);
                    // Started with C:\ as the working directory. Any failure is logged and not
                    // rethrown, so the caller gets no signal that the launch failed.
                    processStarter.StartProcessAsUserWithExplorer("C:\\", commandLine, true, true);
                }
                catch (Exception ex)
                {
                    if (Logger != null)
                    {
                        Logger.Error(string.Format("Error launching {0}", FilePath), ex);
                    }
                }
            }
        }

        public override void Pause()
        {
            lock (MyLock)
            {
                // Only sets the flag. Running child processes are not suspended; the polling loops
                // stop advancing progress and hold off the start and finish reports.
                IsPaused = true;
            }
        }

        public override void Uninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false)
        {
            Action<bool, bool, bool> action = OnUninstall;
            // Same pattern as Install: OnUninstall runs in the background, and any escaped
            // exception becomes an unknown uninstall error.
            action.BeginInvoke(needsLastModuleFlag, isLastModule, waitForUninstallFile, ar =>
            {
                try { ((Action<bool, bool, bool>)ar.AsyncState).EndInvoke(ar); }
                catch (Exception ex)
                {
                    if (Logger != null)
                    {
                        Logger.Error(string.Format("Error uninstalling {0}", UninstallFilePath), ex);
                    }

                    NotifyUninstallationFinished(false, ex.Message, InstallerErrorCodes.UninstallErrorUnknownError);
                }
            }, action);
        }

        public override void Unpause()
        {
            lock (MyLock)
            {
                // Clearing the flag releases any waiting loop in DoRealInstall or DoRealUninstall
                // within one PauseWaitTime.
                IsPaused = false;
            }
        }

        protected virtual void OnInstall(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
            // An empty installer path means there is nothing to run, so the module is only marked
            // installed behind an animated progress bar.
            if (string.IsNullOrEmpty(filePath))
            {
                DoNoFileInstall();
            }
            else
            {
                DoRealInstall(forceInstall, needsLastModuleFlag, isLastModule);
            }
        }

        protected virtual void OnUninstall(bool needsLastModuleFlag, bool isLastModule, bool waitForUninstallFile = false)
        {
            // Re-read here as well as in the constructor, so registry values written since
            // construction are picked up.
            GetUninstallPathAndArgs();

            int maxRetries = 10;
            int curRetry = 0;

            // Waits only when asked, when no path was resolved, when the module names a path or
            // registry key to resolve it from, and when it is the primary module. Each retry
            // re-reads and then sleeps Timeout, so at most 10 reads and about 10 seconds pass
            // before giving up.
            if (waitForUninstallFile &&
                string.IsNullOrEmpty(uninstallFilePath) &&
                (!string.IsNullOrEmpty(softwareModule.UninstallFilePath) || !string.IsNullOrEmpty(softwareModule.UninstallFilePathRegistryKey)) &&
                softwareModule.IsPrimaryModule &&
                curRetry < maxRetries)
            {
                // Wait for the uninstall file to be added to the system
                do
                {
                    GetUninstallPathAndArgs();
                    Thread.Sleep(Timeout);
                    curRetry++;
                } while (string.IsNullOrEmpty(uninstallFilePath) &&
                        (!string.IsNullOrEmpty(softwareModule.UninstallFilePath) || !string.IsNullOrEmpty(softwareModule.UninstallFilePathRegistryKey)) &&
                        softwareModule.IsPrimaryModule &&
                        curRetry < maxRetries);
            }

            // With no path nothing can run, so the installed version is cleared and progress is
            // animated as if the uninstall had happened.
            if (string.IsNullOrEmpty(uninstallFilePath))
            {
                DoNoFileUninstall();
            }
            else
            {
                // A blocked shared component also takes the no-file path. This module's version
                // record is cleared while the program itself stays on disk.
                if(!CanModuleBeUninstalled())
                {
                    DoNoFileUninstall();
                }
                else
                {
                    DoRealUninstall(needsLastModuleFlag, isLastModule);
                }
            }
        }
        
        /// <summary>
        /// <para>
        /// Check if the module can be uninstalled.
        /// For example, GMS has a dependency of "Synapse", so if
        /// Synapse is installed, GMS will not be uninstalled
        /// since it would be used by Synapse
        /// </para>
        /// A lot of the modules might be uninstalled, but
        /// Synapse checks his dependencies, so it's fine.
        /// </summary>
        private bool CanModuleBeUninstalled()
	    {
            // Defaults to true, so any uninstaller other than the three listed paths may run. For
            // a listed one, the answer is the inverse of RegistryHasSubkeys on its paired key; one
            // value under that key gives false.
            bool retVal = true;

            // if we don't have a valid uninstall file path, unfortunetly we need to return false.
            // we SHOULD, but our packaging is broken for some modules
            if(string.IsNullOrEmpty(uninstallFilePath))
            {
                retVal = false;
            }
            else if (uninstallFilePath.Equals(GmsUninstallFile, StringComparison.CurrentCultureIgnoreCase))
            {
                logger?.Debug("Checking if GMS has dependencies");
                retVal = !RegistryHasSubkeys(GmsDependencyRegistry);
                // Logs whether dependencies were found, which is the inverse of retVal.
                logger?.Debug($"Check returned {!retVal}");               
                
                logger?.Debug(retVal
                                  ? $"GMS will be uninstalled"
                                  : $"GMS will NOT be uninstalled");
            }
            else if (uninstallFilePath.Equals(RigUninstallFile, StringComparison.CurrentCultureIgnoreCase))
            {              
                logger?.Debug("Checking if RIG has dependencies");             
                retVal = !RegistryHasSubkeys(RigDependencyRegistry);
                logger?.Debug($"Check returned {!retVal}");
               
                logger?.Debug(retVal
                                  ? $"RIG will be uninstalled"
                                  : $"RIG will NOT be uninstalled");
            }
            else if (uninstallFilePath.Equals(NatashaUninstallFile, StringComparison.CurrentCultureIgnoreCase))
            {
                logger?.Debug("Checking if Natasha has dependencies");
                retVal = !RegistryHasSubkeys(NatashaDependencyRegistry);
                logger?.Debug($"Check returned {!retVal}");
                
                logger?.Debug(retVal
                                  ? $"Natasha will be uninstalled"
                                  : $"Natasha will NOT be uninstalled");
            }

            return retVal;
        }

        /// <summary>
        /// Used when the latest version is already present. Progress goes from 0 to 100 and success
        /// is reported, but unlike DoNoFileInstall the installed version is not rewritten.
        /// </summary>
        private void DoFakeInstallForRequiredModule()
        {
            // IsInstalling is held for the whole run, so a Cancel that arrives meanwhile is
            // ignored.
            lock (MyLock)
            {
                IsInstalling = true;
            }

            InstallProgress = 0;
            NotifyInstallationStarted();

            // animate progress bar to 100 so it looks good when the update finishes
            AnimateInstallationProgressToEnd();

            NotifyInstallationFinished(true, string.Empty, InstallerErrorCodes.None);

            lock (MyLock)
            {
                IsInstalling = false;
            }
        }

        private void DoNoFileInstall()
        {
            lock (MyLock)
            {
                IsInstalling = true;
            }

            InstallProgress = 0;
            NotifyInstallationStarted();

            // animate progress bar to 100 so it looks good when the update finishes
            AnimateInstallationProgressToEnd();
            // Records the module as installed only after the animation, just before success is
            // reported.
            softwareModule.SetInstalledVersion();
            NotifyInstallationFinished(true, string.Empty, InstallerErrorCodes.None);

            lock (MyLock)
            {
                IsInstalling = false;
            }
        }

        /// <summary>
        /// Mirrors DoNoFileInstall for uninstalls. isUninstalling blocks Cancel while progress
        /// animates, then the installed version is cleared and success is reported.
        /// </summary>
        private void DoNoFileUninstall()
        {
            lock (MyLock)
            {
                isUninstalling = true;
            }

            UninstallProgress = 0;
            NotifyUninstallationStarted();

            // animate progress bar to 100 so it looks good when the update finishes
            AnimateUninstallationProgressToEnd();
            softwareModule.ClearInstalledVersion();
            NotifyUninstallationFinished(true, string.Empty, InstallerErrorCodes.None);

            lock (MyLock)
            {
                isUninstalling = false;
            }
        }

        private void DoRealInstall(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
            // Unless forced, a required module that is already installed and whose server version
            // is not newer gets only a fake install, and no process starts.
            if (!forceInstall &&
                softwareModule.IsRequired &&
                softwareModule.IsModuleInstalled() &&
                !softwareModule.IsServerVersionNewer())
            {
                logger?.Debug("Latest version of Natasha already installed: Version Installed = " + softwareModule.GetInstalledVersion() + ", Server Version = " + softwareModule.Version);
                DoFakeInstallForRequiredModule();
                return;
            }

            // Set before the try, so the finally always clears it, including on the early returns
            // for a bad path or signature.
            lock (MyLock)
            {
                IsInstalling = true;
            }

            try
            {
                InstallProgress = 0;
                string fileDirectory = Path.GetDirectoryName(FilePath);
                string fileName = Path.GetFileName(FilePath);

                // A bare file name, or a path ending in a separator, leaves one part empty and is
                // reported as file not found.
                if (string.IsNullOrEmpty(fileDirectory) || string.IsNullOrEmpty(fileName))
                {
                    var errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, Strings.InvalidPathMessage);
                    NotifyInstallationFinished(false, errorMessage, InstallerErrorCodes.InstallErrorFileNotFound);
                    Logger?.Error(errorMessage);
                    return;
                }

                // The installer must carry a valid signature before it is ever started.
                if (!SecurityVerify.HasValidSignature(FilePath))
                {
                    var errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, Strings.InvalidPathMessage);
                    NotifyInstallationFinished(false, errorMessage, InstallerErrorCodes.InstallErrorInvalildSignature);
                    Logger?.Error(errorMessage);
                    return;
                }

                // Don't start the install if we're paused
                bool paused;
                // Blocks until unpaused before any process is created; the started notification
                // waits as well.
                do
                {
                    lock (MyLock)
                    {
                        paused = IsPaused;
                    }

                    if (paused) Thread.Sleep(PauseWaitTime);
                } while (paused);

                // We put these down here for testing purposes. Tests don't care about being paused since they can just set IsPaused to false
                using var process = new Process();
                process.StartInfo.WorkingDirectory = fileDirectory;
                process.StartInfo.FileName = fileName;


                // InstallLocationParameter takes precedence. InstallArguments is used only when it
                // is empty, and the two are never combined.
                if (!string.IsNullOrEmpty(InstallLocationParameter))
                {
                    process.StartInfo.Arguments = InstallLocationParameter;
                }
                else if (!string.IsNullOrEmpty(InstallArguments))
                {
                    process.StartInfo.Arguments = InstallArguments;
                }

                // Appends the flag after any arguments. For example, /S with isLastModule true
                // becomes /S /ISLASTMODULE=True, since a bool formats as True or False.
                if (needsLastModuleFlag)
                {
                    if (string.IsNullOrEmpty(process.StartInfo.Arguments))
                    {
                        process.StartInfo.Arguments = string.Format("/ISLASTMODULE={0}", isLastModule);
                    }
                    else
                    {
                        process.StartInfo.Arguments += string.Format(" /ISLASTMODULE={0}", isLastModule);
                    }
                }

                NotifyInstallationStarted();

                if (Logger != null)
                {
                    string asString = string.Format(
                        "Starting install: WorkingDirectory = {0}, FileName = {1}, Arguments = {2}",
                        process.StartInfo.WorkingDirectory,
                        process.StartInfo.FileName,
                        process.StartInfo.Arguments);
                    Logger.Info(asString);
                }

                // Reset before the start, so indeterminate display left over from an earlier run
                // does not carry over.
                AdditionalWaitTime = 0;
                process.Start();

                Logger?.Debug("Waiting for install to finish for: " + fileName);

                // Spin until process exits
                while (!process.WaitForExit(Timeout))
                {
                    lock (MyLock)
                    {
                        paused = IsPaused;
                    }

                    // While paused, each tick sleeps an extra PauseWaitTime and skips the progress
                    // step, so the bar holds still while the process keeps running.
                    if (paused) Thread.Sleep(PauseWaitTime);
                    if (paused) continue;

                    // Each tick on which IncrementInstallationProgress returns true adds one to
                    // AdditionalWaitTime. The log line fires once, on the tick that moves the
                    // count from 1 to 2.
                    if (IncrementInstallationProgress())
                    {
                        if (AdditionalWaitTime == 1)
                        {
                            Logger?.Debug($"Taking a long time to install, showing indeterminate progress bar");
                        }
                        AdditionalWaitTime++;
                    }
                }
                // Cleared once the process exits, so ShowIndeterminateProgress turns off before
                // the final report.
                AdditionalWaitTime = 0;

                // We won't just loop once here, we need to wait for it to actually be unpaused and wait
                // until the install actually finishes, then we notify the items that it was completed
                do
                {
                    lock (MyLock)
                    {
                        paused = IsPaused;
                    }

                    if (paused) Thread.Sleep(PauseWaitTime);
                } while (paused);

                int exitCode = process.ExitCode;
                // The module maps the raw exit code. None and RestartRequired both count as
                // success, and RestartRequired is passed on in the finish notification.
                InstallerErrorCodes errorCode = softwareModule.ConvertInstallErrorCode(exitCode);

                if (errorCode != InstallerErrorCodes.None && errorCode != InstallerErrorCodes.RestartRequired)
                {
                    var errorMessage = GetErrorMessage(errorCode, fileName, exitCode);

                    Logger?.DebugFormat("Installer threw an error code ({0}): {1}", FilePath,
                        exitCode);

                    NotifyInstallationFinished(false, errorMessage, errorCode);
                    Logger?.Error(errorMessage);
                }
                else
                {
                    // Fills the rest of the bar before reporting success, so listeners see 100
                    // first.
                    AnimateInstallationProgressToEnd();
                    NotifyInstallationFinished(true, string.Empty, errorCode);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failure of process.Start, ends as an unknown install
                // error with the exception text in the message.
                var errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, ex.Message);
                NotifyInstallationFinished(false, errorMessage, InstallerErrorCodes.InstallErrorUnknownError);
                Logger?.Error(errorMessage, ex);
            }
            finally
            {
                lock (MyLock)
                {
                    IsInstalling = false;
                }
            }
        }

        private void DoRealUninstall(bool needsLastModuleFlag, bool isLastModule)
        {
            lock (MyLock)
            {
                isUninstalling = true;
            }

            // Set only in the missing-file branches below. It is acted on after the finally, so
            // DoNoFileUninstall can set and clear isUninstalling itself.
            bool treatAsNoFileUninstall = false;

            try
            {
                string fileDirectory;
                List<string> programsToRunUninstallFrom = new List<string>();
                UninstallProgress = 0;

                // A rooted path is split into directory and name and may expand to several
                // numbered uninstallers. A relative one such as MsiExec.exe is run by name from
                // C:\.
                if (Path.IsPathRooted(UninstallFilePath))
                {
                    fileDirectory = Path.GetDirectoryName(UninstallFilePath);
                    string uninstallFileName = Path.GetFileName(UninstallFilePath);
                    if (!string.IsNullOrEmpty(uninstallFileName))
                    {
                        try
                        {
                            // some of our installers say uninstall.exe for example, but then it actually becomes uninstall1.exe
                            // and sometimes those get deleted (racer sidekick afterburner) so that leaves me with no 
                            // good option except to handle partial matches
                            string numberedExePattern = "[0-9]+.exe";
                            // Example: uninstall1.exe matches on 1.exe, leaving the base name
                            // uninstall. The directory is then searched for uninstall*.exe, and
                            // only names whose full path also matches the pattern are kept, such
                            // as uninstall1.exe and uninstall2.exe. If none remain, the list stays
                            // empty.
                            Regex numberedExeRegex = new Regex(numberedExePattern);
                            Match match = numberedExeRegex.Match(uninstallFileName);
                            if (match.Success)
                            {
                                var numberedEnding = match.Groups[0].Value;
                                var baseFileName = uninstallFileName.Replace(numberedEnding, string.Empty);
                                programsToRunUninstallFrom = Directory
                                                             .EnumerateFiles(fileDirectory, baseFileName + "*.exe", SearchOption.TopDirectoryOnly)
                                                             .Where(f => numberedExeRegex.IsMatch(f)).Select(Path.GetFileName)
                                                             .ToList();
                            }
                            else
                            {
                                programsToRunUninstallFrom.Add(uninstallFileName);
                            }

                        }
                        catch (Exception)
                        {
                            // A failed search, such as one on a missing directory, falls back to
                            // the single configured name.
                            programsToRunUninstallFrom.Add(uninstallFileName);
                        }
                    }

                    // The configured path and each numbered variant found by the search above are
                    // verified before any of them runs.
                    if (!SecurityVerify.HasValidSignature(UninstallFilePath) ||
                        programsToRunUninstallFrom.Any(f => !SecurityVerify.HasValidSignature(Path.Combine(fileDirectory, f))))
                    {
                        var errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, UninstallFilePath, Strings.InvalidPathMessage);

                        NotifyUninstallationFinished(false, errorMessage, InstallerErrorCodes.UninstallErrorInvalildSignature);

                        if (Logger != null)
                        {
                            Logger.Error(errorMessage);
                        }
                        // Returns with nothing run; the finally still clears isUninstalling, and
                        // treatAsNoFileUninstall is still false.
                        return;
                    }
                }
                else
                {
                    // Bare names get C:\ as the working directory and are run as given, which is
                    // how MsiExec.exe is started.
                    fileDirectory = "C:\\";
                    programsToRunUninstallFrom.Add(UninstallFilePath);
                }

                // Keeps only candidates that exist on disk. Errors while building a path are
                // ignored, so one bad name does not stop the rest.
                var fullPathsForProgramsToRunUninstallFrom = new List<string>();
                foreach (string program in programsToRunUninstallFrom)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(fileDirectory))
                        {
                            string filePath = Path.Combine(fileDirectory, program);
                            if (File.Exists(filePath))
                            {
                                fullPathsForProgramsToRunUninstallFrom.Add(filePath);
                            }
                        }
                    }
                    catch (Exception) { }
                }

                // With no directory or no candidate, required or hidden modules are only marked
                // uninstalled. Other modules fail with uninstall file not found.
                if (string.IsNullOrEmpty(fileDirectory) ||
                    !programsToRunUninstallFrom.Any())
                {
                    // Some modules will have a direct path to the MSI, so if we don't have a path we know, 
                    // but they are an MSI and not an EXE we know we want to uninstall, we can skip this
                    // module and continue to the next ones with no problem. We're using a hack for GLC for now
                    if ((softwareModule.IsRequired || softwareModule.IsHiddenModule))
                    {
                        treatAsNoFileUninstall = true;
                        Logger?.Debug($"CT Module. This might be used by other apps, so not really uninstalling.");
                    }
                    else
                    {
                        var errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, UninstallFilePath, Strings.InvalidPathMessage);

                        NotifyUninstallationFinished(false, errorMessage, InstallerErrorCodes.UninstallErrorUninstallExeFileNotFound);

                        Logger?.Error(errorMessage);
                    }
                }
                // on some modules we have shared uninstallers, on these cases, we will skip running it here
                // for example, GLC will have an MSI as their uninstaller, and because we're dependant on the
                // MSI and it's meant to be uninstalled LAST, we will skip running it here, but we still want
                // the user to feel that it's uninstalled in the progress bar.
                else if (!fullPathsForProgramsToRunUninstallFrom.Any() &&
                         (softwareModule.IsRequired || softwareModule.IsHiddenModule) && 
                         !programsToRunUninstallFrom.Any(f => f.Equals("MsiExec.exe", StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Reached when no candidate exists on disk, the module is required or hidden,
                    // and MsiExec.exe is not among the candidates. The module is marked
                    // uninstalled without running anything.
                    treatAsNoFileUninstall = true;
                }
                else
                {
                    // Don't start the install if we're paused
                    bool paused;
                    do
                    {
                        lock (MyLock)
                        {
                            paused = IsPaused;
                        }

                        if (paused) Thread.Sleep(PauseWaitTime);
                    } while (paused);

                    // Stays -1 if every candidate is skipped, and ConvertInstallErrorCode then
                    // decides how that is reported.
                    int exitCode = -1;

                    NotifyUninstallationStarted();

                    foreach (string uninstallExeToRun in programsToRunUninstallFrom)
                    {
                        try
                        {
                            // Missing files are skipped, except an entry named exactly MsiExec.exe
                            // (case-sensitive here), which is started by name.
                            if (!File.Exists(Path.Combine(fileDirectory, uninstallExeToRun)) &&
                                !uninstallExeToRun.Equals("MsiExec.exe"))
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue;
                        }

                        // We put these down here for testing purposes. Tests don't care about being paused since they can just set IsPaused to false
                        using var process = new Process();
                        process.StartInfo.WorkingDirectory = fileDirectory;
                        process.StartInfo.FileName = uninstallExeToRun;

                        // The same UninstallArguments are passed to every candidate tried.
                        if (!string.IsNullOrEmpty(UninstallArguments))
                        {
                            process.StartInfo.Arguments = UninstallArguments;
                        }

                        if (needsLastModuleFlag)
                        {
                            if (string.IsNullOrEmpty(process.StartInfo.Arguments))
                            {
                                process.StartInfo.Arguments = string.Format("/ISLASTMODULE={0}", isLastModule);
                            }
                            else
                            {
                                process.StartInfo.Arguments += string.Format(" /ISLASTMODULE={0}", isLastModule);
                            }
                        }

                        if (Logger != null)
                        {
                            string asString = string.Format(
                                "Starting uninstall: WorkingDirectory = {0}, FileName = {1}, Arguments = {2}",
                                process.StartInfo.WorkingDirectory,
                                process.StartInfo.FileName,
                                process.StartInfo.Arguments);
                            Logger.Info(asString);
                        }

                        process.Start();

                        // Spin until process exits
                        while (!process.WaitForExit(Timeout))
                        {
                            // we can't read the progress, so just do this
                            lock (MyLock)
                            {
                                paused = IsPaused;
                            }

                            if (paused) Thread.Sleep(PauseWaitTime);
                            if (paused) continue;

                            // Since real progress cannot be read, each running second adds one
                            // point, capped at 99, and progress carries over between candidates. A
                            // 30-second uninstall shows 30, and only the final animation reaches
                            // 100.
                            if (uninstallProgress < 99)
                            {
                                UninstallProgress++;
                            }
                        }

                        // Stops at the first candidate that exits with 0. Otherwise the next one
                        // is tried, and the last exit code is the one reported.
                        exitCode = process.ExitCode;
                        if(exitCode == 0)
                        {
                            break;
                        }
                    }   // foreach (string uninstallExeToRun in programsToRunUninstallFrom)

                    // We won't just loop once here, we need to wait for it to actually be unpaused and wait
                    // until the install actually finishes, then we notify the items that it was completed
                    do
                    {
                        lock (MyLock)
                        {
                            paused = IsPaused;
                        }

                        if (paused) Thread.Sleep(PauseWaitTime);
                    } while (paused);

                    InstallerErrorCodes errorCode = softwareModule.ConvertInstallErrorCode(exitCode);
                    if (errorCode != InstallerErrorCodes.None && errorCode != InstallerErrorCodes.RestartRequired)
                    {
                        // The message starts with the module id and a line break, followed by the
                        // formatted text carrying the exit code.
                        string errorMessage = softwareModule.ModuleId + "\r\n" + string.Format(Strings.FailedToUninstallMessageFormat, exitCode);

                        if (Logger != null)
                        {
                            Logger.DebugFormat("Uninstaller threw an error code ({0}): {1}", FilePath,
                                exitCode);
                        }

                        NotifyUninstallationFinished(false, errorMessage, errorCode);
                        Logger?.Error(errorMessage);
                    }
                    else
                    {
                        AnimateUninstallationProgressToEnd();
                        NotifyUninstallationFinished(true, string.Empty, errorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, ex.Message);
                NotifyUninstallationFinished(false, errorMessage, InstallerErrorCodes.UninstallErrorUnknownError);
                Logger?.Error(errorMessage, ex);
            }
            finally
            {
                lock (MyLock)
                {
                    isUninstalling = false;
                }
            }

            // Runs after the finally has cleared isUninstalling; DoNoFileUninstall sets and clears
            // the flag again around its own run.
            if (treatAsNoFileUninstall)
            {
                DoNoFileUninstall();
            }
        }

        private void GetUninstallPathAndArgs()
        {
            // The module's own path wins, and the registry is read only when it is empty; the
            // arguments are resolved the same way. Both are trimmed, and a null stays null.
            uninstallFilePath = string.IsNullOrEmpty(softwareModule.UninstallFilePath)
                                    ? ReadRegistry(softwareModule.UninstallFilePathRegistryKey,
                                                   softwareModule.UninstallFilePathRegistryValue)
                                    : softwareModule.UninstallFilePath;
            uninstallFilePath = uninstallFilePath?.Trim();
            uninstallArguments = string.IsNullOrEmpty(softwareModule.UninstallParameters)
                                     ? ReadRegistry(softwareModule.UninstallParametersRegistryKey,
                                                    softwareModule.UninstallParametersRegistryValue)
                                     : softwareModule.UninstallParameters;
            uninstallArguments = uninstallArguments?.Trim();

            try
            {
                // Placeholders are expanded only when an install location is known, and only the
                // first kind found is replaced, as in the constructor.
                if (!string.IsNullOrEmpty(uninstallFilePath) && !string.IsNullOrEmpty(InstallLocation))
                {
                    if (uninstallFilePath.Contains("%INSTALL_LOCATION%"))
                    {
                        uninstallFilePath = uninstallFilePath.Replace("%INSTALL_LOCATION%", InstallLocation);
                    }
                    else if (uninstallFilePath.Contains("%PROGRAM_FILES_64%"))
                    {
                        string programFiles64Location = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
                        uninstallFilePath = uninstallFilePath.Replace("%PROGRAM_FILES_64%", programFiles64Location);
                    }
                }

                if (!string.IsNullOrEmpty(uninstallFilePath) && uninstallFilePath.StartsWith("\""))  // maybe there's an switch or extra parameter, we need to split that out
                {
                    if (string.IsNullOrEmpty(uninstallArguments))
                    {
                        var secondQuote = uninstallFilePath.IndexOf("\"", 1);
                        if (secondQuote < uninstallFilePath.Length - 1)
                        {
                            var partOne = uninstallFilePath.Substring(0, secondQuote + 1);
                            var partTwo = uninstallFilePath.Substring(secondQuote + 1, uninstallFilePath.Length - secondQuote - 1);

                            uninstallFilePath = partOne?.Trim('"');
                            uninstallArguments = partTwo?.Trim();
                        }
                    }
                    else
                    {   // if we had uninstall parameters in our software module, let's remove the quotes on the uninstall path and 
                        // go from there.
                        uninstallFilePath = uninstallFilePath.Trim('"');
                    }
                }
                else if (!string.IsNullOrEmpty(uninstallFilePath) && uninstallFilePath.Contains(" ") && string.IsNullOrEmpty(uninstallArguments) &&
                         !uninstallFilePath.StartsWith("MsiExec.exe", StringComparison.CurrentCultureIgnoreCase)) // we're going to make a guess here; MsiExec strings are split below
                {
                    var firstSpace = uninstallFilePath.IndexOf(" ");
                    if (firstSpace < uninstallFilePath.Length - 1)
                    {
                        var partOne = uninstallFilePath.Substring(0, firstSpace + 1);
                        var partTwo = uninstallFilePath.Substring(firstSpace + 1, uninstallFilePath.Length - firstSpace - 1);

                        uninstallFilePath = partOne?.Trim();
                        uninstallArguments = partTwo?.Trim();
                    }
                }

                // MsiExec command lines are rewritten into an uninstall: MsiExec.exe /I{ID}
                // becomes the path MsiExec.exe with the arguments /X{ID} /qn. If the path is
                // exactly MsiExec.exe, the split yields nothing and it is left as is.
                if (!string.IsNullOrEmpty(uninstallFilePath) && 
                    uninstallFilePath.StartsWith("MsiExec.exe", StringComparison.CurrentCultureIgnoreCase))
                {
                    var splitString = uninstallFilePath.Split(new string[]{"MsiExec.exe"}, StringSplitOptions.RemoveEmptyEntries);
                    if (splitString.Length == 1)
                    {
                        uninstallFilePath = "MsiExec.exe";
                        uninstallArguments = splitString[0]?.Trim() ?? string.Empty;
                        if (uninstallArguments.StartsWith("/I", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // /I is replaced by /X and the rest is kept, so an install command
                            // read from the registry runs as an uninstall.
                            uninstallArguments = "/X" + uninstallArguments.Substring(2, uninstallArguments.Length - 2);
                        }

                        // /qn is added only when no quiet switch of either case is already
                        // present.
                        if (!string.IsNullOrEmpty(uninstallArguments) && !uninstallArguments.Contains("/q") && !uninstallArguments.Contains("/Q"))
                        {
                            uninstallArguments += " /qn";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the fields keep whatever values they had reached.
                logger?.Error($"Failed to get Uninstall path: {ex.Message}", ex);
            }
        }

        protected string ReadRegistry(string registryKey, string registryValue)
        {
            string value;
            
            try
            {
                // Registry.GetValue takes the full key name including the hive. It returns the
                // given empty default for a missing value and null for a missing key, and the as
                // cast yields null for non-string data.
                value = Registry.GetValue(registryKey, registryValue, string.Empty) as string;

                // On an empty result, the same key is tried in the 64-bit HKLM view, which can
                // differ from this process's default registry view.
                if (string.IsNullOrEmpty(value))
                {
                    using var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                    // i expect something like "HKEY_LOCAL_MACHINE\Software\Ixtelin\Ixtelin Sidekick" coming in, but we need to strip out the HKLM for this uninstall
                    var pathWithoutHKLM = registryKey.Replace(@"HKEY_LOCAL_MACHINE\", "");
                    using var registryKeyHandle = localMachine64.OpenSubKey(pathWithoutHKLM);
                    if (registryKeyHandle?.GetValue(registryValue, string.Empty) != null)
                    {
                        value = registryKeyHandle.GetValue(registryValue, string.Empty) as string;
                    }
                }
            }
            catch (Exception) 
            {
                // Any exception, such as one from a null or malformed key name, yields null
                // instead of failing the caller.
                value = null;
            }

            return value;
        }
        
        /// <summary>
        /// Opens the key under the 32-bit HKLM view and returns true only when the key exists and
        /// has at least one value name. Subkeys are not counted. A missing key or any error gives
        /// false, which lets the module be uninstalled.
        /// </summary>
        private bool RegistryHasSubkeys(string registryKey)
	    {
            var retVal = false;
            try
            {
                using var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                using var dependencies = localMachine32.OpenSubKey(registryKey);
                if (dependencies != null)
                {
                    retVal = dependencies.GetValueNames().Any();
                }                
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
