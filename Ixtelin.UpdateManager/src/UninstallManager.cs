/*
 * Finds an uninstaller root folder and runs one uninstaller from each of its immediate subfolders,
 * reporting whether any of them asked for a reboot. Uninstall picks the root from its argument,
 * then a folder beside the running executable, then a fixed ProgramData path.
 * LaunchUninstallersInFolder visits each subfolder and asks ParseUninstallerConfigFile for an
 * executable and arguments from RzUninstaller.xml, falling back to the first .exe file found
 * there. Every step catches its own exceptions and only writes them to the debug log, so a failure
 * never reaches the caller.
 */
using Ixtelin.Emily.Common;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Ixtelin.UpdateManager
{
    public class UninstallManager
    {
        /// <summary>
        /// An empty path means the root is looked up automatically; a null path skips that lookup,
        /// fails the Directory.Exists check and returns after logging.
        /// </summary>
        public void Uninstall(string uninstallPath = "")
        {
            try
            {
                _logger.Debug(@"{0} : is starting",
                    MethodBase.GetCurrentMethod().Name);

                string appFilename = Process.GetCurrentProcess().MainModule.FileName;
                // The folder beside the executable is tried first, and the fixed path is used only
                // when that folder does not exist.
                if ("" == uninstallPath)
                {
                    uninstallPath = Path.Combine(Path.GetDirectoryName(appFilename),
                        UpdateManagerTools.folderUninstaller);
                    if (!Directory.Exists(uninstallPath))
                    {
                        uninstallPath = Path.Combine(new string[] {"C:\\ProgramData", "Ixtelin", "Synapse", "ProductUpdates", "Uninstallers" });
                    }
                }

                // This check covers both a caller-supplied path and the fallback path.
                if (!Directory.Exists(uninstallPath))
                {
                    _logger.Debug("{0}: uninstallPath = [{1}] does not exist. Exiting.",
                        MethodBase.GetCurrentMethod().Name,
                        uninstallPath);
                    return;
                }

                _logger.Debug("{0}: uninstallPath = [{1}]",
                    MethodBase.GetCurrentMethod().Name,
                    uninstallPath);

                // A true result is only logged here; the completion message is logged in both
                // cases and nothing is returned to the caller.
                if (LaunchUninstallersInFolder(uninstallPath))
                {
                    _logger.Debug("{0}: Uninstallation completed, reboot is required",
                        MethodBase.GetCurrentMethod().Name);
                }

                _logger.Debug("{0}: Uninstallation completed",
                    MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception exc)
            {
                // Any exception, including one from reading the process's main module, ends the
                // run here with only a debug log entry.
                _logger.Debug(@"{0}: {1}",
                    MethodBase.GetCurrentMethod().Name,
                    exc.ToString());
            }
        }

        /// <summary>
        /// Both outputs start empty and stay empty unless the config file exists and has non-empty
        /// matching elements, so callers can test for an empty executable to detect a missing or
        /// unusable config. Only the first element named Uninstaller anywhere in the document is
        /// read, and only its direct children. If a name appears more than once, the last non-empty
        /// one wins.
        /// </summary>
        private void ParseUninstallerConfigFile(string pathname, out string executable, out string arguments)
        {
            executable = "";
            arguments = "";

            try
            {
                string fileToUse = Path.Combine(pathname, uninstallerConfigFile);

                if (File.Exists(fileToUse))
                {
                    _logger.Debug("{0}: Found {1}",
                        MethodBase.GetCurrentMethod().Name, fileToUse);

                    try
                    {
                        XDocument doc = XDocument.Load(fileToUse);
                        if (doc != null)
                        {
                            XElement configElement = doc.Descendants("Uninstaller").FirstOrDefault();
                            if (configElement != null)
                            {
                                string elementName;

                                foreach (XElement element in configElement.Elements())
                                {
                                    // Each element has its own try, so one failing element does
                                    // not stop the rest from being read.
                                    try
                                    {
                                        // Empty elements are skipped, so an empty Executable never
                                        // clears a value set by an earlier element.
                                        if (string.IsNullOrEmpty(element.Value))
                                        {
                                            continue;
                                        }

                                        elementName = element.Name.LocalName;

                                        // Matching uses the local name in lower case, so
                                        // Executable, EXECUTABLE and a namespaced executable are
                                        // all accepted.
                                        switch (elementName.ToLower(CultureInfo.InvariantCulture))
                                        {
                                            case "executable":
                                                _logger.Debug("{0}: Found element: [{1}] = [{2}]",
                                                    MethodBase.GetCurrentMethod().Name,
                                                    elementName,
                                                    element.Value.ToString());
                                                // Relative values resolve under the folder, so
                                                // folder C:\U\A with value setup.exe gives
                                                // C:\U\A\setup.exe; a rooted value replaces the
                                                // folder entirely.
                                                executable = Path.Combine(pathname, element.Value);
                                                break;

                                            case "arguments":
                                                _logger.Debug("{0}: Found element: [{1}] = [{2}]",
                                                    MethodBase.GetCurrentMethod().Name,
                                                    elementName,
                                                    element.Value.ToString());
                                                arguments = element.Value;
                                                break;

                                            default:
                                                _logger.Debug("{0}: Found unrecognized element: [{1}] = [{2}]",
                                                    MethodBase.GetCurrentMethod().Name,
                                                    elementName,
                                                    element.Value.ToString());
                                                break;
                                        }
                                    }
                                    catch (Exception parseExc)
                                    {
                                        _logger.Debug("{0}: Parse exception: {1}",
                                            MethodBase.GetCurrentMethod().Name, parseExc.ToString());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A load or parse failure leaves whatever values were set so far, so the
                        // outputs may be empty or partly filled.
                        _logger.Debug("{0}: Failed to parse {1}: {2}",
                            MethodBase.GetCurrentMethod().Name, fileToUse, exc.ToString());
                    }
                }

                _logger.Debug("{0}: On exit: executable = {1}; arguments = {2}",
                    MethodBase.GetCurrentMethod().Name, executable, arguments);
            }
            catch (Exception outerExc)
            {
                _logger.Debug(@"{0}: {1}",
                    MethodBase.GetCurrentMethod().Name,
                    outerExc.ToString());
            }
        }

        /// <summary>
        /// Returns true once any launched uninstaller exits with RebootRequiredExitCode, and the
        /// flag never goes back to false. Only immediate subfolders are visited, in the order
        /// Directory.GetDirectories returns them, so files in the root itself and deeper folders
        /// are ignored.
        /// </summary>
        private bool LaunchUninstallersInFolder(string pathname)
        {
            bool rebootRequired = false;
            try
            {
                _logger.Debug(@"{0}: Traversing [{1}]",
                    MethodBase.GetCurrentMethod().Name, pathname);

                var uninstallerFolders = Directory.GetDirectories(pathname);
                _logger.Debug(@"{0}: Found {1} uninstallerFolder folders",
                    MethodBase.GetCurrentMethod().Name, uninstallerFolders.Length);

                foreach (var uninstallerFolder in uninstallerFolders)
                {
                    _logger.Debug(@"========== {0}: Working on [{1}]",
                        MethodBase.GetCurrentMethod().Name, Path.GetFileName(uninstallerFolder));

                    // Each subfolder has its own try, so a failure in one folder does not skip the
                    // folders after it.
                    try
                    {
                        string thisFolder = Path.Combine(pathname, uninstallerFolder);

                        var files = Directory.GetFiles(thisFolder);
                        _logger.Debug(@"{0}: Found {1} file(s) in [{2}]",
                            MethodBase.GetCurrentMethod().Name, files.Length, thisFolder);

                        string executable = "", arguments ="";

                        ParseUninstallerConfigFile(thisFolder, out executable, out arguments);

                        // The fallback runs when the config gave no executable or named a file
                        // that is missing, and it keeps any arguments the config supplied.
                        if (string.IsNullOrEmpty(executable) || !File.Exists(executable))
                        {
                            executable = "";

                            foreach (var file in files)
                            {
                                _logger.Debug(@"{0}: Checking ""launchability"" of [{1}]",
                                    MethodBase.GetCurrentMethod().Name, Path.GetFileName(file));

                                // The extension comparison is exact and case-sensitive, so a file
                                // ending in .EXE is not picked.
                                if (Path.GetExtension(file) == ".exe")
                                {
                                    _logger.Debug(@"{0}: [{1}] is launchable; double-check that it exists",
                                        MethodBase.GetCurrentMethod().Name, Path.GetFileName(file));

                                    // The file is checked again because it may have been removed
                                    // since the folder was listed.
                                    if (File.Exists(file))
                                    {
                                        _logger.Debug(@"{0}: [{1}] exists, so we'll use it",
                                            MethodBase.GetCurrentMethod().Name, Path.GetFileName(file));
                                        executable = file;
                                        // The loop stops at the first match, so only one
                                        // executable per folder is launched.
                                        break;
                                    }
                                }
                            }
                        }

                        // A folder with neither a usable config nor an .exe file is skipped
                        // without launching anything.
                        if (!string.IsNullOrEmpty(executable))
                        {
                            try
                            {
                                _logger.Debug(@"{0}: Launch [{1}]",
                                    MethodBase.GetCurrentMethod().Name, executable);

                                // The uninstaller runs with its own folder as the working
                                // directory, so relative paths inside it resolve there.
                                var executableFolder = Path.GetDirectoryName(executable);

                                var proc = Utilities.LaunchApp(executable, arguments, executableFolder, true, true);
                                _logger.Debug(@"{0}: Returned from [{1}] with exit code: {2}; ",
                                    MethodBase.GetCurrentMethod().Name, executable, proc.ExitCode);
                                // The exit code of the returned process is compared directly; any
                                // other code, including a failure code, leaves the reboot flag as
                                // it was.
                                if (RebootRequiredExitCode == proc.ExitCode)
                                {
                                    rebootRequired = true;
                                }
                            }
                            catch (Exception innerExc)
                            {
                                _logger.Debug(@"{0}: Failed to launch [{1}]; [{2}]",
                                    MethodBase.GetCurrentMethod().Name, executable, innerExc.ToString());
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        _logger.Debug(@"{0}: {1}",
                            MethodBase.GetCurrentMethod().Name,
                            exc.ToString());
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.Debug(@"{0}: {1}",
                    MethodBase.GetCurrentMethod().Name,
                    exc.ToString());
            }

            return rebootRequired;
        }

        /// <summary>
        /// Exit code that marks an uninstaller as needing a reboot; it is compared with the exit
        /// code of every launched uninstaller.
        /// </summary>
        internal const int RebootRequiredExitCode = 45063;

        static readonly ILogger _logger = new Log4netLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Config file name looked for in each uninstaller subfolder.
        /// </summary>
        static readonly string uninstallerConfigFile = "RzUninstaller.xml";
    }
}
