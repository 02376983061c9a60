/*
 * Entry point that reads options into static fields, either from the command line or, when the
 * program got no arguments, from an installer manifest, and then runs either the uninstaller or
 * the update manager. Main calls Initialize, then ProcessCommandLineArguments, then one launch
 * method, and the launch methods use only what parsing left in those fields. The update path sets
 * up logging, can kill running RzSynapse processes, enforces a single instance through a named
 * mutex, and picks the pipe name that links a normal launch with its elevated sub-process. A
 * process started with -admin runs AdminApplicationContext instead of the update window.
 */
using Microsoft.Win32;
using Ionic.Zip;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixtelin.Emily.Common;
using Ixtelin.UpdateManager;
using Ixtelin.Storage;

namespace Ixtelin.UpdateManager
{
    static class Program
    {
        #region Logic

        /// <summary>
        /// Every exception that reaches here, including a missing or bad project name, is written
        /// to the console and the program returns normally. A -project option is required only when
        /// -uninstall is absent.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                Initialize();
                ProcessCommandLineArguments();

                if (optionDoUninstall)
                {
                    LaunchUninstallManager();
                }
                else
                {
                    if (!optionGotProjectType)
                    {
                        throw new Exception("Missing project name");
                    }

                    LaunchUpdateManager();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to launch" + e);
            }
        }

        /// <summary>
        /// Resets the option fields to their defaults, except optionCaption, optionIconFile,
        /// optionCycleFile and optionMode, which keep their initializers here;
        /// ProcessCommandLineArguments sets optionMode itself.
        /// </summary>
        static void Initialize()
        {
            optionDoUninstall = false;
            optionUninstallPath = "";
            optionAdminNamedPipe = "";
            optionProjectType = Storage_Project.UNKNOWN;
            optionGotProjectType = false;
            optionCheckMutex = false;

            runningAsAdminSubProcess = false;
            _logger = null;
        }

        static void ProcessCommandLineArguments()
        {
            optionMode = UpdateManager_Mode.Updater;
            string[] args = Environment.GetCommandLineArgs();

            // A length of 1 means only the program path was passed, so the options come from the
            // installer manifest instead.
            if (args.Length == 1)
            {
                InstallerManifest cur_manifest = InstallerManifest.Load();

                if (cur_manifest != null && cur_manifest.Execute())
                {
                    // The manifest's arguments replace args, and the loop below skips index 0 of
                    // this array too; for ["x", "-project", "Y"] only -project Y is parsed.
                    args = cur_manifest.UpdaterArguments.ToArray();
                    optionCaption = cur_manifest.GetMessage("lblTitle");

                    // SETUP_FACTORY selects SetupFactory mode; every other manifest project
                    // selects Installer mode, which later passes optionCycleFile to the window.
                    if (cur_manifest.Project == Ixtelin.Storage.Storage_Project.SETUP_FACTORY)
                        optionMode = UpdateManager_Mode.SetupFactory;
                    else
                        optionMode = UpdateManager_Mode.Installer;

                    optionCycleFile = cur_manifest.Filename_CycleText;


                    // The icon is used only if the file exists; otherwise optionIconFile keeps its
                    // empty default.
                    if (File.Exists(cur_manifest.ProgramIcon))
                    {
                        optionIconFile = cur_manifest.ProgramIcon;
                    }
                }
                else
                {
                    // No usable installer manifest; just exit.
                    Environment.Exit(0);
                }
            }

            // Skip the first argument, because it's the name of the program
            //
            for (int i = 1; i < args.Length; i++)
            {
                // Options may repeat, and the last one wins. A -caption here also overrides a
                // caption taken from the manifest, because this loop runs after it. Unknown
                // arguments are printed and ignored.
                switch (args[i])
                {
                    case "-uninstall":
                    {
                        // The next argument is the path where the uninstall string was found
                        //
                        i += 1;

                        // A trailing -uninstall with no path still turns on uninstall, with
                        // optionUninstallPath left empty.
                        if (i < args.Length)
                        {
                            optionUninstallPath = args[i];
                        }

                        optionDoUninstall = true;
                    }
                    break;

                    case "-admin":
                        i += 1;

                        // Without a following value, -admin is ignored entirely and the process
                        // runs as a normal launch.
                        if (i < args.Length)
                        {
                            optionAdminNamedPipe = args[i];
                            runningAsAdminSubProcess = true;
                        }
                        break;

                    case "-project":
                        optionGotProjectType = true;
                        i += 1;

                        // A missing value, or one that Enum.TryParse cannot parse as a
                        // Storage_Project, throws, and Main reports it on the console.
                        if (i >= args.Length)
                        {
                            throw new Exception("Missing project name");
                        }

                        if (!Enum.TryParse(args[i], out optionProjectType))
                        {
                            throw new Exception("Bad project name");
                        }
                        break;

                    case "-check-mutex":
                        optionCheckMutex = true;
                        break;

                    case "-caption":
                        i += 1;
                        if (i < args.Length)
                        {
                            optionCaption = args[i];
                        }
                        break;

                    default:
                        Console.WriteLine("Unrecognized command line argument: [" + args[i] + "]");
                        break;
                }
            }
        }

        /// <summary>
        /// Logs go under the local application data folder, to a log chosen by the
        /// PreserveUninstallationLogs setting. The outer catch covers failures while configuring
        /// logging, when no logger exists yet. The inner catch logs failures of the single-instance
        /// check and of the uninstall itself.
        /// </summary>
        static void LaunchUninstallManager()
        {
            try
            {
                Util.GetProcessExeName();
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                if (Properties.Settings.Default.PreserveUninstallationLogs)
                    Log4netLogger.Configure("RzUninstallation", "config.log4net", localAppData);
                else
                    Log4netLogger.Configure("Synapse", "config.log4net", localAppData);

                _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

                try
                {
                    QuitIfAlreadyRunning();

                    _logger.Debug("{0}: Uninstall Manager", MethodBase.GetCurrentMethod().Name);
                    _logger.Debug("{0}: IsAnAdministrator: [{1}]", MethodBase.GetCurrentMethod().Name, Utilities.IsAnAdministrator());

                    UninstallManager uninstallManager = new UninstallManager();
                    uninstallManager.Uninstall(optionUninstallPath);
                }
                catch (Exception e)
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to configure log4net" + e);
            }
        }

        static void LaunchUpdateManager()
        {
            try
            {
                string namedPipe = optionAdminNamedPipe;

                // The project's name string becomes the log configuration name.
                string projectConfigName = MainStorage.Instance.ProjectNameString(optionProjectType);

                Log4netLogger.Configure(projectConfigName, "config.log4net");

                _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

                if (Properties.Settings.Default.KillSynapseUponLaunch)
                {
                    try
                    {
                        // KillSynapseWait is in milliseconds; with a value of 2000 the thread
                        // sleeps two seconds before the kill. Any failure here is logged, and the
                        // launch goes on.
                        int milliseconds = Properties.Settings.Default.KillSynapseWait;

                        _logger.Debug("{0}: Sleeping for {1} milliseconds", MethodBase.GetCurrentMethod().Name, milliseconds);
                        System.Threading.Thread.Sleep(milliseconds);

                        _logger.Debug("{0}: Kill any outstanding instances of Synapse", MethodBase.GetCurrentMethod().Name);

                        // Do this after a delay just in case the Update Manager is invoked from Synapse, so it has
                        // shut down yet.
                        //
                        KillIxtelinSynapseProcesses(_logger);
                    }
                    catch (Exception e)
                    {
                        _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                    }
                }

                try
                {
                    // Runs before the pipe name is chosen, so a second instance exits without
                    // making a pipe name or an UpdateManager.
                    QuitIfAlreadyRunning();

                    if (!runningAsAdminSubProcess)
                    {
                        _logger.Debug("{0}: Initial launch", MethodBase.GetCurrentMethod().Name);
                        // A fresh name for each initial launch: the executable's name without its
                        // extension, a dash and a new GUID, for example Updater-<guid> when the
                        // executable is Updater.exe.
                        Utilities.RUMNamedPipeName = Path.GetFileNameWithoutExtension(Util.GetProcessExeName()) + "-" + Guid.NewGuid();
                    }
                    else
                    {
                        // runningAsAdminSubProcess is true only when -admin had a value, so this
                        // empty case arises only when that value was an empty string; the process
                        // then exits with code -2.
                        if (!string.IsNullOrEmpty(namedPipe))
                        {
                            _logger.Debug("{0}: Got a valid named pipe for admin sub-process", MethodBase.GetCurrentMethod().Name);
                            Utilities.RUMNamedPipeName = namedPipe;
                        }
                        else
                        {
                            _logger.Debug("{0}: Attempted to launch as admin sub process, but named pipe is empty; exiting",
                                MethodBase.GetCurrentMethod().Name);
                            Environment.Exit(-2);
                        }
                    }
                    _logger.Debug("{0}: Update Manager", MethodBase.GetCurrentMethod().Name);
                    _logger.Debug("{0}: Initializing", Util.GetProcessExeName());
                    _logger.Debug("{0}: runningAsAdminSubProcess = [{1}]", MethodBase.GetCurrentMethod().Name, runningAsAdminSubProcess);

                    MainStorage.Instance.Initialize(optionProjectType);

                    _logger.Debug("{0}: Create UpdateManager object", MethodBase.GetCurrentMethod().Name);

                    // The UpdateManager is built in both modes, but its window runs only on a
                    // normal launch; the first argument is false in the admin sub-process.
                    UpdateManager updateManager = new UpdateManager(!runningAsAdminSubProcess, optionCaption, optionIconFile, optionMode);

                    if (optionMode == UpdateManager_Mode.Installer)
                        updateManager.window.CycleFile = optionCycleFile;

                    _logger.Debug("{0}: Starting main event loop", Util.GetProcessExeName());

                    // The admin sub-process shows no window. Its message loop serves to raise the
                    // Idle event that starts the pipe thread, and it ends when that thread exits
                    // the process.
                    if (runningAsAdminSubProcess)
                    {
                        AdminApplicationContext context = new AdminApplicationContext(_logger);
                        Application.Run(context);
                    }
                    else
                    {
                        Application.Run(updateManager.window);
                    }
                }
                catch (Exception e)
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to configure log4net" + e);
            }
        }

        /// <summary>
        /// Returns true only when the check is turned on, by -check-mutex or the CheckMutex
        /// setting, and a mutex of the same name already exists. When the check is off, it returns
        /// false and no mutex is made. Any exception exits the process with code -1.
        /// </summary>
        static bool CheckIfAlreadyRunning(ILogger logger)
        {
            bool bIsRunning = false;

            try
            {
                if (optionCheckMutex || Properties.Settings.Default.CheckMutex)
                {
                    string mutexName = null;
                    logger.Debug("{0}: Launched", Util.GetProcessExeName());

                    logger.Debug("{0}: Checking for existing instance", Util.GetProcessExeName());

                    // The admin sub-process uses its own name, RzUpdateManager-admin- plus the
                    // fixed suffix, so it can run while a normal instance holds RzUpdateManager
                    // plus the suffix.
                    mutexName = "RzUpdateManager" + (runningAsAdminSubProcess ? "-admin-" : "");

                    mutexName += "c5900e5a-4f03-494e-a915-246e43df172c";

                    bool mutexCreated = false;

                    // initialOwner is true, so a newly created mutex is owned by this thread.
                    // mutexCreated is false when the name already existed, and that case counts as
                    // already running.
                    instanceMutex = new Mutex(true, mutexName, out mutexCreated);

                    if (!mutexCreated)
                    {
                        logger.Debug("{0}: is already running", Util.GetProcessExeName());
                        bIsRunning = true;
                    }
               }
            }
            catch (Exception e)
            {
                logger.Debug("{0}: {1}", Util.GetProcessExeName(), e.ToString());
                Environment.Exit(-1);
            }

            return bIsRunning;
        }

        /// <summary>
        /// Exit code 0 means another instance was found and -1 means the check failed; otherwise
        /// the caller continues.
        /// </summary>
        static void QuitIfAlreadyRunning()
        {
            try
            {
                if (CheckIfAlreadyRunning(_logger))
                {
                    _logger.Debug("{0}: is already running; exiting", Util.GetProcessExeName());

                    // Normal exit: instance already running
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                _logger.Debug("{0}: {1}", Util.GetProcessExeName(), e.ToString());
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Kills every process whose name begins with RzSynapse, compared case-sensitively, and
        /// leaves other processes alone. If the process list cannot be read, the error is logged
        /// and nothing is killed.
        /// </summary>
        static void KillIxtelinSynapseProcesses(ILogger logger)
        {
            Process[] processes = null;

            try
            {
                logger.Debug("{0}: Start", MethodBase.GetCurrentMethod().Name);
                processes = Process.GetProcesses();

                foreach (var proc in processes)
                {
                    try
                    {
                        if (proc.ProcessName.StartsWith("RzSynapse"))
                        {
                            logger.Debug("{0}: Killing: [{1}]", MethodBase.GetCurrentMethod().Name, proc.ToString());
                            proc.Kill();
                        }
                    }
                    catch (Exception e)
                    {
                        // One that has exited or may not be killed does not stop the others
                        logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }
        #endregion

        #region Member Variables

        // Command line options
        //
        static bool optionDoUninstall = false;
        static string optionUninstallPath = "";
        static string optionAdminNamedPipe = "";
        static Storage.Storage_Project optionProjectType = Storage.Storage_Project.UNKNOWN;
        static bool optionGotProjectType = false;
        static bool optionCheckMutex = false;
        static string optionCaption = "";
        static string optionIconFile = "";
        static string optionCycleFile = "";
        static UpdateManager_Mode optionMode = UpdateManager_Mode.Undefined;
        public static string optionAppIdentifier = null;

        /// <summary>
        /// Set only by -admin with a value. It selects the mutex name, where the pipe name comes
        /// from, and whether AdminApplicationContext or the update window runs.
        /// </summary>
        static bool runningAsAdminSubProcess = false;
        static Ixtelin.Emily.Common.ILogger _logger = null;

        // Kept alive for the lifetime of the process so the single-instance mutex stays held
        static Mutex instanceMutex = null;

        #endregion
    }
}
