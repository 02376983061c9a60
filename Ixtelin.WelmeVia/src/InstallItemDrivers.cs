using Ionic.Zip;
using log4net;
using Ixtelin.WelmeVia.Resources;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Installs a driver package and records the outcome on the drivers module, so the module's
    /// driver state always follows the last finished install.
    /// </summary>
    public class InstallItemDrivers : InstallItem
    {
        /// <summary>
        /// This module needs special handling for driver status
        /// </summary>
        private readonly SoftwareModuleWebDrivers softwareModule;

        /// <summary>
        /// Regex Pattern that matches to the variable
        /// </summary>
        private static readonly Regex VariablePattern = new Regex(@"%(.+?)%");

        /// <summary>
        /// Constructor of SoftwareModuleWebDrivers installer
        /// </summary>
        /// <param name="filePath">Installer file path</param>
        /// <param name="installLocation">Install path</param>
        /// <param name="softwareModule">Drivers module</param>
        /// <param name="logger">logger</param>
        /// <param name="processStarter">Process starter</param>
        public InstallItemDrivers(string filePath, string installLocation, SoftwareModuleWebDrivers softwareModule, ILog logger, IProcessStarter processStarter) : base(filePath, installLocation, softwareModule, logger, processStarter)
        {
            this.softwareModule = softwareModule;
        }

        /// <summary>
        /// Notify installation is finished
        /// </summary>
        /// <param name="successful">Successful or not</param>
        /// <param name="errorMessage">Error message</param>
        /// <param name="errorCodeParam">Error Code</param>
        protected override void NotifyInstallationFinished(bool successful, string errorMessage, InstallerErrorCodes errorCodeParam)
        {
            base.NotifyInstallationFinished(successful, errorMessage, errorCodeParam);

            // Set after the base notification, so the flag is written on every finish path,
            // success or failure, but only once the base handling has run.
            softwareModule.IsDriverInstalled = successful;
        }

        /// <summary>
        /// Handle the install logic here
        /// </summary>
        /// <param name="forceInstall">Indicated whether or not to use a force install flag</param>
        /// <param name="needsLastModuleFlag">Indicated whether the module execute with the last module flag</param>
        /// <param name="isLastModule">Indicated whether or not this module is the last module</param>
        protected override void OnInstall(bool forceInstall, bool needsLastModuleFlag, bool isLastModule)
        {
            // IsInstalling is shared with other threads through MyLock, so it is set under the
            // same lock that guards the pause state.
            lock (MyLock)
            {
                IsInstalling = true;
            }

            // Check if this is a compressed install
            if (softwareModule.UpdateModule.IsCompressed)
            {
                InstallAsCompressed(needsLastModuleFlag, isLastModule);
            }
            else
            {
                InstallAsUncompressed(needsLastModuleFlag, isLastModule);
            }
        }

        /// <summary>
        /// Expands variables to their real names
        /// </summary>
        /// <param name="path">Path to be expanded</param>
        /// <returns>Expanded path</returns>
        private string ExpandVariables(string path)
        {
            // Any failure during expansion falls back to the unexpanded path rather than aborting
            // the install.
            try
            {
                string strExpanded;

                // Expand the environment variables used in the path
                strExpanded = Environment.ExpandEnvironmentVariables(path);

                // Look for special folders
                foreach (Match match in VariablePattern.Matches(strExpanded))
                {
                    Environment.SpecialFolder specialFolder;

                    // Only names that parse as an Environment.SpecialFolder, ignoring case, are
                    // replaced; any other %name% left after environment expansion stays in the
                    // path as written.
                    if (Enum.TryParse(match.Groups[1].Value, true, out specialFolder))
                    {
                        string strSpecialFolderPath;

                        // Get the path of the special folder
                        strSpecialFolderPath = Environment.GetFolderPath(specialFolder);

                        // Replace the variable name with the real path
                        strExpanded = strExpanded.Replace(match.Value, strSpecialFolderPath);
                    }
                }

                // Return the expanded path
                return strExpanded;
            }
            catch (Exception e)
            {
                // Trace the exception and fall through
                Logger?.Error("Exception in ExpandVariables", e);
            }

            // Return the path as-is
            return path;
        }

        /// <summary>
        /// Install compressed file
        /// </summary>
        /// <param name="needsLastModuleFlag">Indicated whether the module execute with the last module flag</param>
        /// <param name="isLastModule">Indicated whether or not this module is the last module</param>
        private void InstallAsCompressed(bool needsLastModuleFlag, bool isLastModule)
        {
            // Share of the progress bar given to extraction when a launch app follows; the
            // launched installer fills the remainder.
            const int dwExtractPercentage = 50;

            // Ensure that either the extract path or the launch app are specified
            if (string.IsNullOrWhiteSpace(softwareModule.UpdateModule.CompressedExtractPath) &&
                string.IsNullOrWhiteSpace(softwareModule.UpdateModule.CompressedLaunchApp))
            {
                // Failed to launch the program
                string strErrorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath,
                                                       "No extraction path or launch app specified; no operation");
                // With neither an extract path nor a launch app there is nothing to do, so this is
                // reported as invalid parameters before any progress is shown.
                NotifyInstallationFinished(false, strErrorMessage,
                                           InstallerErrorCodes.InstallErrorInvalidInstallParameters);

                Logger?.Error(strErrorMessage);
                return;
            }

            try
            {
                InstallProgress = 0;

                NotifyInstallationStarted();

                // If there is no launch app, then have the entire progress bar denote the extraction
                int extractMultiplier = string.IsNullOrEmpty(softwareModule.UpdateModule.CompressedLaunchApp) ? 100 : dwExtractPercentage;

                string strExtractPath = Ixtelin.Emily.Common.SpecialFolder.ExpandVariables(softwareModule.UpdateModule.CompressedExtractPath);
                // An empty extract path, including one that expands to empty, falls back to a
                // fixed folder under the user's temp directory.
                if (string.IsNullOrEmpty(strExtractPath))
                {
                    strExtractPath = Path.Combine(Path.GetTempPath(), "Ixtelin",
                                                  "CompressionExtraction");
                }

                if (Directory.Exists(strExtractPath))
                {
                    // Clean it out
                    try
                    {
                        // The folder is emptied first so files from an earlier package cannot mix
                        // with this one; if deletion fails, extraction still goes ahead and
                        // overwrites what it can.
                        Directory.Delete(strExtractPath, true);
                    }
                    catch (Exception e)
                    {
                        // Trace the exception and fall through
                        Logger?.Warn("Failed to clean desitionation directory: " + strExtractPath, e);
                    }
                }

                // Ensure that the path exists
                Directory.CreateDirectory(strExtractPath);

                Logger?.DebugFormat("Extracting {0} to {1}", FilePath, strExtractPath);

                bool isPaused;
                // Blocks here while paused, checking every PauseWaitTime, so nothing is read or
                // started during a pause.
                do
                {
                    lock (MyLock)
                    {
                        isPaused = IsPaused;
                    }

                    if (isPaused)
                    {
                        Thread.Sleep(PauseWaitTime);
                    }
                } while (isPaused);

                // Open and extract the zip file
                ZipFile zip = ZipFile.Read(FilePath);

                // Handle the update
                zip.ExtractProgress += (sender, args) =>
                {
                    // Ensure that we have the size
                    if (softwareModule.SizeBytes > 0)
                    {
                        // Progress scales bytes written against the module's declared size; for
                        // example, 30 MB of a 60 MB module with a launch app gives 0.5 × 50 = 25.
                        // If the declared size is too small, the value can pass the multiplier.
                        InstallProgress = (args.BytesTransferred / (double) softwareModule.SizeBytes) * extractMultiplier;
                    }
                    else
                    {
                        // With no known size there is nothing to scale against, so progress jumps
                        // straight to the end of the extraction share.
                        InstallProgress = extractMultiplier;
                    }
                };

                // Extract all of the files, overwriting any that previously exist
                using (zip)
                    zip.ExtractAll(strExtractPath, ExtractExistingFileAction.OverwriteSilently);

                // Check to see if we need to launch the app
                if (!string.IsNullOrWhiteSpace(softwareModule.UpdateModule.CompressedLaunchApp))
                {
                    // CompressedLaunchApp is relative to the extraction folder, which becomes the
                    // working directory.
                    string strAppPath = Path.Combine(strExtractPath, softwareModule.UpdateModule.CompressedLaunchApp);

                    do
                    {
                        lock (MyLock)
                        {
                            isPaused = IsPaused;
                        }

                        if (isPaused)
                        {
                            Thread.Sleep(PauseWaitTime);
                        }
                    } while (isPaused);

                    // Configure the starting Process
                    string strWorkingDir = Path.GetDirectoryName(strAppPath);
                    string strFilename = Path.GetFileName(strAppPath);

                    ProcessStartInfo startInfo = new ProcessStartInfo(strAppPath, softwareModule.UpdateModule.CompressedLaunchAppArguments);
                    startInfo.CreateNoWindow = true;
                    // Executables are started directly; any other file type, such as an .msi or
                    // .bat, goes through the shell so its associated program opens it.
                    startInfo.UseShellExecute = !Path.GetExtension(strFilename).Equals(".exe", StringComparison.OrdinalIgnoreCase);
                    startInfo.WorkingDirectory = strWorkingDir;

                    if (needsLastModuleFlag)
                    {
                        if (string.IsNullOrEmpty(startInfo.Arguments))
                        {
                            // The flag is appended after any configured arguments and written as
                            // True or False from bool formatting.
                            startInfo.Arguments = string.Format("/ISLASTMODULE={0}", isLastModule);
                        }
                        else
                        {
                            startInfo.Arguments += string.Format(" /ISLASTMODULE={0}", isLastModule);
                        }
                    }

                    // Reset the wait time
                    AdditionalWaitTime = 0;

                    // Start the process
                    using Process p = Process.Start(startInfo);
                    Logger?.Info($"Starting install: WorkingDirectory = {p.StartInfo.WorkingDirectory}, FileName = {p.StartInfo.FileName}, Arguments = {p.StartInfo.Arguments}");

                    // Wakes every Timeout to honour pauses and advance the estimated progress
                    // while the installer keeps running.
                    while (!p.WaitForExit(Timeout))
                    {
                        // The program is still running, see if we need to update the installprogress
                        do
                        {
                            lock (MyLock)
                            {
                                isPaused = IsPaused;
                            }

                            if (isPaused)
                            {
                                Thread.Sleep(PauseWaitTime);
                            }
                        } while (isPaused);

                        // AdditionalWaitTime counts timeouts after the progress estimate has run
                        // out; the message is logged once, on the second such timeout.
                        if (IncrementInstallationProgress())
                        {
                            // Update the UI
                            if (AdditionalWaitTime == 1)
                            {
                                Logger?.Debug(@"Taking a long time to install, showing indeterminate progress bar");
                            }
                            AdditionalWaitTime++;
                        }
                    }

                    // Indicate that the AdditionalWaitTime is ended
                    AdditionalWaitTime = 0;

                    // Manage the pause state
                    do
                    {
                        lock (MyLock)
                        {
                            isPaused = IsPaused;
                        }

                        if (isPaused)
                        {
                            Thread.Sleep(PauseWaitTime);
                        }
                    } while (isPaused);

                    // A pause requested during the install holds back the result until it is
                    // lifted.
                    int exitCode = p.ExitCode;
                    // The exit code is mapped by the module; reboot-required codes count as
                    // success but are reported as RestartRequired.
                    InstallerErrorCodes errorCode = softwareModule.ConvertInstallErrorCode(exitCode);
                    if (errorCode == InstallerErrorCodes.None)
                    {
                        // Succeeded
                        AnimateInstallationProgressToEnd();
                        NotifyInstallationFinished(true, string.Empty, errorCode);
                    }
                    else if (softwareModule.UpdateModule.IsRebootRequired(exitCode) ||
                             errorCode == InstallerErrorCodes.RestartRequired)
                    {
                        // Installation has succeeded, but the system needs to restart
                        AnimateInstallationProgressToEnd();
                        NotifyInstallationFinished(true, string.Empty, InstallerErrorCodes.RestartRequired);
                    }
                    else
                    {
                        // Failed, get an appropriate error message to display to the user
                        string strErrorMessage = GetErrorMessage(errorCode, strFilename, exitCode);

                        Logger?.DebugFormat("Installer threw an error code ({0}): {1}", strAppPath, exitCode);
                        NotifyInstallationFinished(false, strErrorMessage, errorCode);

                        // Log the error to disk
                        Logger?.Error(strErrorMessage);
                    }
                }
                else
                {
                    // Nothing left to do
                    NotifyInstallationFinished(true, string.Empty, InstallerErrorCodes.None);
                }
            }
            catch (Exception e)
            {
                // Any exception from extraction or launch, including a corrupt archive, ends the
                // install as an unknown error with the exception message.
                string strErrorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, e.Message);

                NotifyInstallationFinished(false, strErrorMessage, InstallerErrorCodes.InstallErrorUnknownError);

                // Log the error to disk
                Logger?.Error(strErrorMessage, e);
            }
        }

        /// <summary>
        /// Install the uncompressed install
        /// </summary>
        /// <param name="needsLastModuleFlag">Indicated whether the module execute with the last module flag</param>
        /// <param name="isLastModule">Indicated whether or not this module is the last module</param>
        private void InstallAsUncompressed(bool needsLastModuleFlag, bool isLastModule)
        {
            try
            {
                // Trigger the install
                InstallProgress = 0;

                string strWorkingDir = Path.GetDirectoryName(FilePath);
                string strFilename = Path.GetFileName(FilePath);
                // A bare file name has no directory, so it is rejected here rather than resolved
                // against the current directory.
                if (string.IsNullOrEmpty(strWorkingDir) || string.IsNullOrEmpty(strFilename))
                {
                    // Failed to launch the program
                    string strErrorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, Strings.InvalidPathMessage);
                    NotifyInstallationFinished(false, strErrorMessage, InstallerErrorCodes.InstallErrorFileNotFound);

                    Logger?.Error(strErrorMessage);
                    return;
                }

                bool isPaused;
                do
                {
                    lock (MyLock)
                    {
                        isPaused = IsPaused;
                    }

                    if (isPaused)
                    {
                        Thread.Sleep(PauseWaitTime);
                    }
                } while (isPaused);

                // Configure the process to run
                string args = !string.IsNullOrEmpty(InstallLocationParameter) ? InstallLocationParameter : InstallArguments;

                if (needsLastModuleFlag)
                {
                    if (string.IsNullOrEmpty(args))
                    {
                        args = string.Format("/ISLASTMODULE={0}", isLastModule);
                    }
                    else
                    {
                        args += string.Format(" /ISLASTMODULE={0}", isLastModule);
                    }
                }

                using Process p = new Process();
                p.StartInfo.WorkingDirectory = strWorkingDir;
                p.StartInfo.FileName = strFilename;
                p.StartInfo.Arguments = args;

                // Notify that the installation has started
                NotifyInstallationStarted();

                if (Logger != null)
                {
                    Logger.Info($"Starting install: WorkingDirectory = {p.StartInfo.WorkingDirectory}, FileName = {p.StartInfo.FileName}, Arguments = {p.StartInfo.Arguments}");
                }

                // Reset the install timeout tracker
                AdditionalWaitTime = 0;

                // UseShellExecute is left at the .NET Framework default of true, so non-executable
                // installers open through their file association.
                p.Start();

                // Same wait loop as the compressed path: pauses and the progress estimate are
                // handled while the installer runs.
                while (!p.WaitForExit(Timeout))
                {
                    // The program is still running, see if we need to update the installprogress
                    do
                    {
                        lock (MyLock)
                        {
                            isPaused = IsPaused;
                        }

                        if (isPaused)
                        {
                            Thread.Sleep(PauseWaitTime);
                        }
                    } while (isPaused);

                    if (IncrementInstallationProgress())
                    {
                        // Update the UI
                        if (AdditionalWaitTime == 1)
                        {
                            Logger?.Debug(@"Taking a long time to install, showing indeterminate progress bar");
                        }
                        AdditionalWaitTime++;
                    }
                }

                // Indicate that the AdditionalWaitTime is ended
                AdditionalWaitTime = 0;

                // Manage the pause state
                do
                {
                    lock (MyLock)
                    {
                        isPaused = IsPaused;
                    }

                    if (isPaused)
                    {
                        Thread.Sleep(PauseWaitTime);
                    }
                } while (isPaused);

                int exitCode = p.ExitCode;
                InstallerErrorCodes errorCode = softwareModule.ConvertInstallErrorCode(exitCode);
                if (errorCode == InstallerErrorCodes.None)
                {
                    // Succeeded
                    AnimateInstallationProgressToEnd();
                    NotifyInstallationFinished(true, string.Empty, errorCode);
                }
                else if (softwareModule.UpdateModule.IsRebootRequired(exitCode) ||
                         errorCode == InstallerErrorCodes.RestartRequired)
                {
                    // Installation has succeeded, but the system needs to restart
                    AnimateInstallationProgressToEnd();
                    NotifyInstallationFinished(true, string.Empty, InstallerErrorCodes.RestartRequired);
                }
                else
                {
                    // Failed, get an appropriate error message to display to the user
                    string strErrorMessage = GetErrorMessage(errorCode, strFilename, exitCode);

                    Logger?.DebugFormat("Installer threw an error code ({0}): {1}", FilePath, exitCode);
                    NotifyInstallationFinished(false, strErrorMessage, errorCode);

                    // Log the error to disk
                    Logger?.Error(strErrorMessage);
                }
            }
            catch (Exception e)
            {
                string strErrorMessage = string.Format(Strings.FailedToLaunchMessageFormat, FilePath, e.Message);

                NotifyInstallationFinished(false, strErrorMessage, InstallerErrorCodes.InstallErrorUnknownError);

                // Log the error to disk
                Logger?.Error(strErrorMessage, e);
            }
        }
    }
}
