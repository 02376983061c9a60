using Ixtelin.Storage;
using Ixtelin.Emily.Common;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using Ixtelin.UpdateClient;
using System.Net;
using System.IO;
using System.Reflection;
using Ionic.Zip;
using Ixtelin.UpdateManager.Resources.Cultures;
using Ixtelin.UpdateManager.Properties;
using Ixtelin.UpdateManagerUI;
using System.ComponentModel;
using System.Globalization;

namespace Ixtelin.UpdateManager {
   public class UpdateManager : IUpdateManagerUI
   {
       #region root elements
       /// <summary>
       /// main window
       /// </summary>
       private UpdaterMainForm ui;

       /// <summary>
       /// True = running.
       /// </summary>
       private bool running = false;

       /// <summary>
       /// True = user pressed 'cancel' button
       /// </summary>
       private bool userCancelledUpdate = false;

       /// <summary>
       /// True = one or more updates/installs requested a system restart.
       /// </summary>
       private bool restartRequired = false;

       /// <summary>
       /// Handle to an elevated subprocess.
       /// </summary>
       private Process adminSubProcess = null;

       /// <summary>
       /// True = UAC declined by the user
       /// </summary>
       private bool userDeclinedUAC = false;

       /// <summary>
       /// Should the Updater run as a full window or as a process dialog.
       /// </summary>
       private UpdateManager_Mode runMode = UpdateManager_Mode.Updater;

       /// <summary>
       /// Run Update/Install work in a separate thread
       /// </summary>
       private Thread RUMThread = null;

       /// <summary>
       /// Signal via event that the Update Manager has been launched
       /// </summary>
       public event EventHandler ShowEventHandler;
       /// <summary>
       /// Signal via event to bring the Update Manager to the front so the user can see it.
       /// </summary>
       protected virtual void ShowWindow(Object sender, EventArgs e)
       {
           if (ShowEventHandler != null)
           {
               ShowEventHandler(sender, e);
           }
       }

       /// <summary>
       /// Signal via event to hide the Update Manager form
       /// </summary>
       public event EventHandler HideEventHandler;
       /// <summary>
       /// Signal via event to hide the Update Manager.
       /// </summary>
       protected virtual void HideWindow(Object sender, EventArgs e)
       {
           if (HideEventHandler != null)
           {
               HideEventHandler(sender, e);
           }
       }

       /// <summary>
       /// Signal via event to close the Update Manager form
       /// </summary>
       public event EventHandler CloseEventHandler;
       /// <summary>
       /// Signal via event to close the Update Manager.
       /// </summary>
       protected virtual void CloseWindow(Object sender, EventArgs e)
       {
           if (CloseEventHandler != null)
           {
               CloseEventHandler(sender, e);
           }
       }


       /// <summary>
       /// Signal via event to update the primary status in the Update Manager.
       /// </summary>
       public event EventHandler<StatusEventArgs> SetStatusEventHandler;
       /// <summary>
       /// Signal via an event to update the primary status box in the Update Manager.
       /// </summary>
       protected virtual void SetStatus(Object sender, StatusEventArgs e)
       {
           if (SetStatusEventHandler != null)
           {
               SetStatusEventHandler(sender, e);       // broadcast the message
           }
       }

       /// <summary>
       /// Signal via event to update the progress bar in the Update Manager.
       /// </summary>
       public event EventHandler<ProgressEventArgs> SetProgressEventHandler;
       /// <summary>
       /// Signal via an event to update the progress bar and its label in the Update Manager.
       /// </summary>
       protected virtual void SetProgress(Object sender, ProgressEventArgs e)
       {
           if (SetProgressEventHandler != null)
           {
               SetProgressEventHandler(sender, e);     // broadcast the message
           }
       }

       /// <summary>
       /// Signal via event to update the secondary status in the Update Manager.
       /// </summary>
       public event EventHandler<ProgressInfoEventArgs> SetProgressInfoEventHandler;
       /// <summary>
       /// Signal via an event to update the secondary status box in the Update Manager.
       /// </summary>
       protected virtual void SetProgressInfo(Object sender, ProgressInfoEventArgs e)
       {
           if (SetProgressInfoEventHandler != null)
           {
               SetProgressInfoEventHandler(sender, e);     // broadcast the message
           }
       }

       /// <summary>
       /// Signal via event to enable/disable the progress bar in the Update Manager.
       /// </summary>
       public event EventHandler<ProgressWaitingEventArgs> SetProgressWaitingEventHandler;
       /// <summary>
       /// Signal via an event to enable/disable the progress bar in the Update Manager.
       /// </summary>
       protected virtual void SetProgressWaiting(Object sender, ProgressWaitingEventArgs e)
       {
           if (SetProgressWaitingEventHandler != null)
           {
               SetProgressWaitingEventHandler(sender, e);     // broadcast the message
           }
       }


       // same as above handlers, but separate tracks for updates & installs so that the messages will not clash.
       // this way the installer can provide progressive updates.  UX needs this since installs can take a while
       // and we don't want the user to think things are stuck.
       public event EventHandler<ProgressEventArgs> SetDownloadProgressEventHandler;
       protected virtual void SetDownloadProgress(Object sender, ProgressEventArgs e)
       {
           if (SetDownloadProgressEventHandler != null)
           {
               SetDownloadProgressEventHandler(sender, e);     // broadcast the message
           }
       }

       public event EventHandler<ProgressWaitingEventArgs> SetDownloadProgressWaitingEventHandler;
       protected virtual void SetDownloadProgressWaiting(Object sender, ProgressWaitingEventArgs e)
       {
           if (SetDownloadProgressWaitingEventHandler != null)
           {
               SetDownloadProgressWaitingEventHandler(sender, e);     // broadcast the message
           }
       }

       #endregion

       private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

       public UpdateManager(bool createWindow, string windowCaption, string iconFile, UpdateManager_Mode mode)
       {
           Initialize(createWindow, windowCaption, iconFile, mode);
       }

       private void Initialize(bool createWindow, string windowCaption, string iconFile, UpdateManager_Mode mode)
       {
           runMode = mode;
           // A mode other than the three handled leaves ui null, and the subscriptions that follow
           // then throw and are caught below.
           _logger.Debug("{0} : is starting; createWindow: {1}; windowCaption: [{2}]", MethodBase.GetCurrentMethod().Name, createWindow, windowCaption);
           if (createWindow)
           {
               try
               {
                   string caption = Resources.Cultures.Resources.IxtelinUpdateManager;
                   _logger.Debug("{0}: Default caption is: [{1}]", MethodBase.GetCurrentMethod().Name, caption);
                   if (!string.IsNullOrEmpty(windowCaption))
                   {
                       caption = windowCaption;
                       _logger.Debug("{0}: Caption changed to: [{1}]", MethodBase.GetCurrentMethod().Name, caption);
                   }

                   System.Drawing.Icon appIcon = null;
                   if (string.IsNullOrEmpty(iconFile))
                   {
                       // use default icon
                       iconFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Ixtelin_Application.ico");
                   }
                   if (System.IO.File.Exists(iconFile))
                   {
                       appIcon = System.Drawing.Icon.ExtractAssociatedIcon(iconFile);
                   }
                   if (runMode == UpdateManager_Mode.Updater)
                   {
                       ui = UpdaterMainForm.GetUpdaterWindow(this, caption, appIcon);
                   }
                   else if (runMode == UpdateManager_Mode.Installer)
                   {
                       ui = UpdaterMainForm.GetInstallerWindow(this, caption, appIcon, Ixtelin.UpdateManager.Properties.Resources.updatemgr_restart_bgd);
                   }
                   else if (runMode == UpdateManager_Mode.SetupFactory)
                   {
                       ui = UpdaterMainForm.GetSetupFactoryWindow(this, caption, appIcon, Ixtelin.UpdateManager.Properties.Resources.CEF_Installer_Background);
                   }
                   // The worker starts from Form_Load, so no work begins until the window has
                   // loaded.
                   ui.window.Load += Form_Load;
                   ui.window.FormClosing += this.Form_Closing;
                   ui.window.FormClosed += this.Form_Closed;
                   ui.SetUserCancelledDelegate(this.User_Cancelled);
               }
               catch (Exception e)
               {
                   _logger.Debug("{0}: Could not instantiate an Updater window: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
               }
           }
       }

       /// <summary>
       /// Provide access to the window for TopLevel Window support.
       /// Gets the window associated with this instance.
       /// </summary>        
       public MainWindow window
       {
           get
           {
               return ui.window;
           }
       }

       /// <summary>
       /// Build a "N of M" string for the update being processed.
       /// </summary>
       private string MakeStatusString(String state, UpdaterWorkList aList, UpdaterWorkItem anItem)
       {
           // A null state is derived from the item. An item still NotApplicable shows its pending
           // action, and any other item shows its result.
           if (null == state)
           {
               if (anItem.UpdateResult == UpdaterWorkResult.NotApplicable)
               {
                   switch (anItem.UpdateAction)
                   {
                       case UpdaterWorkAction.None:
                           state = Resources.Cultures.Resources.None;
                           break;
                       case UpdaterWorkAction.Install:
                           state = Resources.Cultures.Resources.Installing;
                           break;
                       case UpdaterWorkAction.Update:
                           state = Resources.Cultures.Resources.Updating;
                           break;
                       case UpdaterWorkAction.Skip:
                           state = Resources.Cultures.Resources.Skipping;
                           break;
                       default:
                           state = "";
                           break;
                   }
               }
               else
               {
                   // handle the action results from the skip/install case above.
                   switch (anItem.UpdateResult)
                   {
                       case UpdaterWorkResult.Success:
                           state = Resources.Cultures.Resources.Completed;
                           break;
                       case UpdaterWorkResult.Skipped:
                           state = Resources.Cultures.Resources.Skipped;
                           break;
                       case UpdaterWorkResult.DownloadUpdateFailed:
                           state = Resources.Cultures.Resources.DownloadFailed;
                           break;
                       case UpdaterWorkResult.InstallationFailed:
                           state = Resources.Cultures.Resources.InstallationFailed;
                           break;
                       case UpdaterWorkResult.Failure:
                           state = Resources.Cultures.Resources.Failed;
                           break;
                       default:
                           state = Resources.Cultures.Resources.Unknown;
                           break;
                   }
               }
           }
           // DisplayName is used unless it is the empty string, in which case Name is shown
           // instead.
           String wName = ("" != anItem.UpdateItem.DisplayName) ? anItem.UpdateItem.DisplayName : anItem.UpdateItem.Name;
           // The counter shows the item in progress, counting from 1. With 2 completed out of 5
           // required, it reads "3 of 5".
           return String.Format("{0} of {1} : {2} [{3}]", aList.UpdatesCompleted + 1, aList.UpdatesRequired, state, wName);
       }

       /// <summary>
       /// Make sure every entry of the archive resolves to a location inside the extraction folder.
       /// </summary>
       private static void EnsureEntriesStayInFolder(ZipFile zip, string dstPath)
       {
            // Trimming trailing separators and then adding exactly one keeps the prefix test
            // strict. With base "C:\Temp\X", an entry that resolves to "C:\Temp\X2\a.dll" does not
            // start with "C:\Temp\X\" and is rejected.
            string basePath = Path.GetFullPath(dstPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string basePrefix = basePath + Path.DirectorySeparatorChar;
            foreach (ZipEntry entry in zip)
            {
                // GetFullPath collapses ".." segments, so an entry named "..\..\evil.dll" is
                // checked at the place it would really be written, not at its literal name.
                string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                // The comparison ignores case because Windows paths do. An entry that resolves to
                // the base folder itself fails the test too, since it lacks the trailing
                // separator.
                if (!entryPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // Throwing here aborts the whole archive before any file is written. The
                    // caller treats the exception as an extraction failure.
                    throw new InvalidDataException(String.Format("Zip entry [{0}] resolves outside of [{1}]", entry.FileName, basePath));
                }
            }
       }

       private string ExpandPath(string inPath)
       {
            string outPath = inPath;
            try
            {
                outPath = SpecialFolder.ExpandVariables(inPath);
                _logger.Debug("{0}: {1} expanded to {2}", MethodBase.GetCurrentMethod().Name, inPath, outPath);
            }
            catch (Exception e)
            {
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            return outPath;
       }

        /// <summary>
        /// Relaunch the calling application, passing it the result of the update effort
        /// followed by its original arguments.
        /// </summary>
        private void LaunchCallerToReload()
        {
            try
            {

                // adjust the arguments to include the result of the update effort
                UpdaterWorkList workList = UpdaterWorkList.Current;
                string callerToReload = workList.CallerToReload;
                string callerToReloadArguments = "";
                // A user cancel takes precedence over a UAC decline. Both send -update_cancelled,
                // and they differ only in the -update_completed value.
                if (userCancelledUpdate) // user triggered cancel
                {
                    callerToReloadArguments += " -update_cancelled";
                    callerToReloadArguments += " -update_completed Cancelled";
                }
                else if (userDeclinedUAC)  // user said no when asked to grant updater was needed, so effectively it was cancelled.
                {
                    callerToReloadArguments += " -update_cancelled";
                    callerToReloadArguments += " -update_completed Declined_UAC";
                }
                else
                {
                    callerToReloadArguments += " -update_completed " + workList.UpdateResult.ToString();
                }
                _logger.Debug("{0}: CallerToReloadArguments: Prepending [{1}] to [{2}]", MethodBase.GetCurrentMethod().Name, callerToReloadArguments, workList.CallerToReloadArguments);
                // The result flags come first and the caller's original arguments follow. For
                // example, this gives " -update_completed Success -foo bar".
                callerToReloadArguments += (" " + String.Join(" ", workList.CallerToReloadArguments)); // add any original arguments.
                _logger.Debug("{0}: CallerToReloadArguments: [{1}]", MethodBase.GetCurrentMethod().Name, callerToReloadArguments);
                Utilities.LaunchApp(callerToReload, callerToReloadArguments, "", false, false);
            }
            catch (Exception e)
            {
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
            }
        }

        private bool getRebootCode(String code, out int rebootExitCode)
        {
            // A "0x" prefix in either letter case selects hex parsing. For example, "0xB007"
            // parses to 45063 and "45063" parses to the same value.
            if (code.ToLower().StartsWith("0x"))
            {
                // The prefix is stripped because the HexNumber style does not accept "0x". A value
                // such as "Synapse.ini" fails both parses, so the caller falls back.
                return int.TryParse(code.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out rebootExitCode);
            }
            else // decimal
            {
                // NumberStyles.Number with the current culture allows group separators, so
                // "45,063" can parse on some cultures. The result depends on the UI thread's
                // culture.
                return int.TryParse(code, NumberStyles.Number, CultureInfo.CurrentCulture, out rebootExitCode);
            }
        }
        private bool LaunchApp(IxtelinUpdate itemUpdate)
        {
            bool retValue = false;
            try
            {
                // The reboot exit code is resolved in this order: the item's
                // InstallerRebootExitCode, then the kRestartExitCode resource, then this built-in
                // value.
                int rebootExitCode = UninstallManager.RebootRequiredExitCode; // exit code requesting a reboot
                if (!getRebootCode(itemUpdate.InstallerRebootExitCode ?? "", out rebootExitCode))
                {
                    if (!getRebootCode(Properties.Resources.kRestartExitCode, out rebootExitCode))
                    {
                        rebootExitCode = UninstallManager.RebootRequiredExitCode;    // fail safe to the default restart exit code
                    }
                }

                string app = itemUpdate.FileName;
                _logger.Debug("{0}: Install app: {1}", MethodBase.GetCurrentMethod().Name, app);
                _logger.Debug("{0}: Install args: {1}", MethodBase.GetCurrentMethod().Name, itemUpdate.InstallerArguments);
                _logger.Debug("{0}: HideUpdateManager: {1}; ", MethodBase.GetCurrentMethod().Name, itemUpdate.HideUpdateManager);
                // Some installers show their own UI, so the updater window can be hidden while
                // they run. installUpdate's finally shows it again.
                if (itemUpdate.HideUpdateManager)
                {
                    HideWindow(this, new EventArgs());
                }

                // The installer's working directory is the folder that holds it. Extracted apps
                // therefore run from inside the extraction folder.
                FileInfo fileInfo = new FileInfo(app);
                String workDir = fileInfo.Directory.FullName;
                // launch and wait for subprocess to complete.
                RzProcess process = Utilities.LaunchApp(app, itemUpdate.InstallerArguments, workDir, itemUpdate.AdminPrivilegeRequired, true);
                _logger.Debug("{0}: Returned from [{1}] with exit code: {2}; ", MethodBase.GetCurrentMethod().Name, app, process.ExitCode);
                // Only exit code 0 and the resolved reboot code count as success. Any other code
                // reports a failed install, even if the installer did partly work.
                retValue = (0 == process.ExitCode || rebootExitCode == process.ExitCode);
                if (retValue)
                {
                    // A reboot request is recorded on the item rather than acted on here.
                    // processInstalls merges it into restartRequired, and the reboot happens only
                    // after all items finish.
                    if (rebootExitCode == process.ExitCode)    // should we restart this machine?
                    {
                        _logger.Debug("{0}: Reboot triggered via exit code.", MethodBase.GetCurrentMethod().Name);
                        itemUpdate.RebootRequired = true;
                    }
                    else if ("Synapse.ini" == itemUpdate.InstallerRebootExitCode)    // should we restart this machine?
                    {
                        itemUpdate.RebootRequired = GetPrivateProfile.SynapseGetReboot();
                        _logger.Debug("{0}: Reboot flag read from file: ({1}).", MethodBase.GetCurrentMethod().Name, itemUpdate.RebootRequired);
                    }
                    else _logger.Debug("{0}: Reboot required: {1}", MethodBase.GetCurrentMethod().Name, itemUpdate.RebootRequired);
                }
            }
            catch (Exception e)
            {
                _logger.Debug("{0}: Failed. {1}", MethodBase.GetCurrentMethod().Name, e);
            }
            return retValue;
        }
        
        /// <summary>
        /// This function launches the updater in "start" mode.
        /// </summary>
        public void Run()
        {
            // All work runs off the UI thread so the form stays responsive. Progress events raised
            // here reach the form through its subscribed handlers.
            RUMThread = new Thread((object o) => 
            {
                UpdateManager parent = (UpdateManager)o;
                // The worker thread does not inherit the UI culture, so it is set here before any
                // localized string is read.
                Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();
                restartRequired = false;
                try
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, "Starting");

                    ShowWindow(this, new EventArgs()); //show the window to let the user know updating is happening
                    SetProgressWaiting(this, new ProgressWaitingEventArgs(true)); // don't show the progress bar yet
                    SetStatus(parent, new StatusEventArgs(Ixtelin.UpdateManager.Resources.Cultures.Resources.Preparing));
                    SetProgressInfo(parent, new ProgressInfoEventArgs(Ixtelin.UpdateManager.Resources.Cultures.Resources.LABEL_PROGRESS_INFO));

                    UpdaterWorkList workList = UpdaterWorkList.Current;
                    workList.UpdateResult = UpdaterOverallResult.NotApplicable;

                    // collect needed info about current work list
                    CurrentUpdates toDoList = new CurrentUpdates(workList);      // don't get fooled if the list gets altered by the setup exe we're running.

                    if (0 < toDoList.Items.Count)
                    {
                        SetProgressWaiting(this, new ProgressWaitingEventArgs(false));
                        SetProgress(parent, new ProgressEventArgs(0)); // make progress bar visible

                        userDeclinedUAC = false;
                        // Elevation is requested only when some item needs admin rights and the
                        // process is not already elevated.
                        if (toDoList.AdminRequired && (!Utilities.IsAnAdministrator()))
                        {
                            launchAdminProcess(out userDeclinedUAC);
                        }

                        // If the user declines elevation, nothing is downloaded or installed and
                        // InstallationCompleted is not called, so the pending work is kept for a
                        // later run.
                        if (!userDeclinedUAC)
                        {
                            processAllItems(toDoList);
                            workList.InstallationCompleted();
                        }
                        SetProgress(parent, new ProgressEventArgs(100));
                        SetStatus(parent, new StatusEventArgs(Ixtelin.UpdateManager.Resources.Cultures.Resources.AllUpdatesCompleted));
                        // This waits up to one second, or less if the form starts closing and
                        // Form_Closing sets mre, so the final status stays visible briefly.
                        mre.WaitOne(1000); // wait until closing the window so the client can see what happened
                    }
                    else
                    {
                        _logger.Debug("{0}: ToDoList is empty", MethodBase.GetCurrentMethod().Name);
                        SetProgressWaiting(this, new ProgressWaitingEventArgs(false));
                        SetProgress(parent, new ProgressEventArgs(100)); // make progress bar visible
                        SetStatus(parent, new StatusEventArgs(Ixtelin.UpdateManager.Resources.Cultures.Resources.NothingToDo));
                        mre.WaitOne(1000); // wait until closing the window so the client can see what happened
                        workList.InstallationCompleted(); // nothing was done, so we need to remove [UserData\PendingActions]
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "EXC::{0}", MethodBase.GetCurrentMethod().Name);
                }
                finally
                {
                    // The finally block runs after normal completion, after exceptions, and after
                    // the ThreadAbortException that cancelling raises. Cancelled runs still
                    // relaunch the caller and exit.
                    HideWindow(this, new EventArgs());   // hide the window

                    if (restartRequired)
                    {
                        try
                        {
                            // The reboot is attempted before the caller is relaunched. If the
                            // reboot call throws, restartRequired stays true and the caller is
                            // still not relaunched.
                            Utilities.RebootSystem(runMode, Thread.CurrentThread.CurrentUICulture);
                        }
                        catch (Exception e)
                        {
                            _logger.Debug("{0}: Reboot failed [{1}]", MethodBase.GetCurrentMethod().Name, e.ToString());
                        }
                    }

                    // The elevated helper is killed here as well as in processInstalls. This
                    // covers paths where processInstalls never ran, such as a failed download.
                    if (null != adminSubProcess)    // parent needed supervisory permission
                    {
                        adminSubProcess.Kill();  // clean up the subprocess (sigh)
                        adminSubProcess = null;
                    }


                    // After a reboot the operating system starts the calling app again, so
                    // relaunching it here would start it twice.
                    if (!restartRequired)    // if reboot required, then skip: OS will automatically start the calling app
                    {
                        LaunchCallerToReload();
                    }
                    CloseWindow(this, new EventArgs());   // close the window
                    // Application.Exit stops the message loops, and Environment.Exit then ends the
                    // process even if foreground threads remain.
                    Application.Exit();

                    Environment.Exit(0);
                }
            });
            RUMThread.Name = String.Format("RUMThread (Parent ID: {0})", RUMThread.ManagedThreadId);
            RUMThread.Start(this);
        }

        /// <summary>
        /// Get list of needed updates that require INSTALL/DOWNLOAD.
        /// </summary>
        /// <returns></returns>
        private List<InstallerItem> getUpdatesToProcess(UpdaterWorkList masterList, out bool needsAdmin)
        {
            List<InstallerItem> updatesToProcess = new List<InstallerItem>();
            needsAdmin = false;

            // Items are processed in ascending InstallationPriority. Items with equal priority
            // keep their work-list order because LINQ orderby is stable.
            var itemsToProcess = from p in masterList.WorkList orderby p.UpdateItem.InstallationPriority select p;
            List<UpdaterWorkItem> itemsToProcessList = itemsToProcess.ToList();

            foreach (UpdaterWorkItem item in itemsToProcessList)
            {
                switch (item.UpdateAction)
                {
                    case UpdaterWorkAction.Install:
                    case UpdaterWorkAction.Update:
                        updatesToProcess.Add(new InstallerItem(item));
                        // One item needing admin rights is enough to require elevation for the
                        // whole run.
                        needsAdmin = needsAdmin || item.UpdateItem.AdminPrivilegeRequired;
                        break;
                    default:
                        break;
                }
            }

            // tracing
            foreach (InstallerItem ins in updatesToProcess)
            {
                _logger.Debug("{0}::admn={1,-4} actn={2,-10} vers={3,-14} name={4}", MethodBase.GetCurrentMethod().Name, ins.WorkItem.UpdateItem.AdminPrivilegeRequired ? "YES" : "no", ins.WorkItem.UpdateAction, ins.WorkItem.UpdateItem.Version, ins.WorkItem.UpdateItem.Name);
            }

            return updatesToProcess;
        }

        private void launchAdminProcess(out bool declinedUAC)
        {
            declinedUAC = false;   // assume that user will approve the UAC prompt
            try
            {
                String ARG_FORMAT = "-admin {0}";
                // pass the name of the pipe the elevated process should use
                String adminArguments = String.Format(ARG_FORMAT, Utilities.RUMNamedPipeName);
                // The elevated copy of this executable receives the pipe name and the current
                // project so it can serve this run.
                adminArguments += " -project " + Singleton<MainStorage>.Instance.Project;

                // launch an elevated instance of this same executable
                ProcessStartInfo start = Utilities.MakeProcessStartInfo(Util.GetProcessExeName(), adminArguments, "", true);
                adminSubProcess = Process.Start(start);
                // Process.Start returns null when no new process is created, and this is treated
                // as a decline.
                if (null == adminSubProcess)    // if "No" was pressed...
                {
                    declinedUAC = true; // we know that already.
                }
                else
                {
                    // An elevated process that has already exited right after start is taken as a
                    // refused UAC prompt.
                    declinedUAC = adminSubProcess.HasExited;    // see if the UAC request was refused by the user
                }
                _logger.Debug("Admin launch = {0}", declinedUAC ? " *** DECLINED UAC ***" : "OK");
            }
            catch (Win32Exception e)
            {
                _logger.Error(e, "{0}::Admin launch failed", MethodBase.GetCurrentMethod().Name);
                // Any launch failure, including the Win32Exception raised when the UAC prompt is
                // cancelled, is handled as a decline, so no updates run.
                declinedUAC = true; // assume it was a UAC decline as any other reason would lead to the same result:  do not launch updater
            }
            catch (Exception e)
            {
                _logger.Error(e, "{0}::Admin launch failed OTHER", MethodBase.GetCurrentMethod().Name);
                declinedUAC = true; // assume it was a UAC decline as any other reason would lead to the same result:  do not launch updater
            }
        }


        #region work_items

        /// <summary>
        /// start processing the installs and updates as needed, but first download everything
        /// can modify the shared UpdaterWorkList with completion results, i: SUCCESS / FAILURE per item
        /// </summary>
        /// <returns>TRUE = all downloads were good</returns>
        private bool processAllItems(CurrentUpdates toDoList)
        {
            bool retValue = false;
            try
            {
                retValue = processDownloads(toDoList);
                // Installs start only if every download succeeded. A single failed download means
                // nothing is installed.
                if (retValue)
                {
                    processInstalls(toDoList);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e, "EXC::{0}", MethodBase.GetCurrentMethod().Name);
                retValue = false;
            }
            return retValue;
        }


        private void processInstalls(CurrentUpdates toDoList)
        {
            try
            {

                // all items have been downloaded; now install them *all in a row*
                // and record the progress.
                Int64 half;
                bool success;
                foreach (InstallerItem item in toDoList.Items)
                {
                    // Each item's file size is added to the progress count in two halves, one
                    // before and one after its install, so the bar moves while a long install
                    // runs. With 10,000,000 bytes, the bar advances 5,000,000 before and 5,000,000
                    // after; an odd size of 7 adds 3 + 3.
                    half = item.WorkItem.UpdateItem.FileSize >> 1;
                    toDoList.RunningCount += half;
                    SetProgress(this, new ProgressEventArgs(toDoList.RunningPercent));   // text status is set within the installUpdate routine
                    success = installUpdate(item.WorkItem.UpdateItem);
                    toDoList.RunningCount += half;
                    SetProgress(this, new ProgressEventArgs(toDoList.RunningPercent));   // text status is set within the installUpdate routine


                    if (success)
                    {
                        item.WorkItem.UpdateResult = UpdaterWorkResult.Success;
                        // restartRequired only ever turns on. One successful item that asks for a
                        // reboot makes the whole run reboot.
                        restartRequired = restartRequired || item.WorkItem.UpdateItem.RebootRequired;
                    }
                    else
                    {
                        item.WorkItem.UpdateResult = UpdaterWorkResult.InstallationFailed;
                    }
                    // The item is marked complete whether it succeeded or failed, so the "N of M"
                    // counter always advances.
                    toDoList.CompleteItem(item.WorkItem);
                    Thread.Sleep(100);    // let the user see some things happened.
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "EXC::{0}", MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                SetProgress(this, new ProgressEventArgs(100));
                if (null != adminSubProcess)    // parent needed supervisory permission
                {
                    adminSubProcess.Kill();  // clean up the subprocess (sigh)
                    adminSubProcess = null;
                }
            }
        }

        private bool processDownloads(CurrentUpdates toDoList)
        {
            bool retValue = false;
            try
            {
                SetProgress(this, new ProgressEventArgs(0));
                // Only items still in the Undefined state are queued, so items already downloaded
                // are not fetched again.
                Queue<InstallerItem> downloadItems = new Queue<InstallerItem>(from p in toDoList.Items where (p.ItemState == InstallerItemState.Undefined) select p);

                _logger.Debug("{0}::Start {1} items", MethodBase.GetCurrentMethod().Name, downloadItems.Count());
                while (downloadItems.Count > 0)
                {
                    toDoList.CurrentItem = downloadItems.Dequeue();
                    // The first item that does not end in DownloadSucceeded stops all remaining
                    // downloads.
                    if (InstallerItemState.DownloadSucceeded != downloadCurrentItem(toDoList))
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                _logger.Error(e, "EXC::{0}", MethodBase.GetCurrentMethod().Name);
                retValue = false;
            }
            // The result is taken from the item states rather than the loop. An exception in the
            // loop still yields false unless every item had already downloaded.
            retValue = toDoList.AllItems(InstallerItemState.DownloadSucceeded);
            return retValue;
        }

        private InstallerItemState downloadCurrentItem(CurrentUpdates toDoList)
        {
            do
            {
                SetProgress(this, new ProgressEventArgs(toDoList.RunningPercent));   // text status is set within the download routine so stash the example name

                // DOWNLOAD STEP 1:
                // download all of them before trying to install any.
                // no advantage to interleaving download and install other than not starting if something isn't there.
                toDoList.CurrentItem.Download(toDoList, progress);

                if (InstallerItemState.DownloadSucceeded == toDoList.CurrentItem.ItemState)
                {
                    // The running count grows by the full file size only after a successful
                    // download. progress() adds the live bytes on top of this count.
                    toDoList.RunningCount += toDoList.CurrentItem.WorkItem.UpdateItem.FileSize;
                    break;
                }

                if (null != toDoList.CurrentItem.downloadException)
                {
                    _logger.Debug("EXC::{0} for {1}", toDoList.CurrentItem.downloadException.Message, toDoList.CurrentItem.Description);
                    if (toDoList.CurrentItem.downloadException is WebException)
                    {
                        WebException webException = toDoList.CurrentItem.downloadException as WebException;

                        if (webException.Status == WebExceptionStatus.ProtocolError)
                        {
                            var response = webException.Response as HttpWebResponse;
                            if (response != null)
                            {
                                // HTTP 403 and 404 are treated as permanent. The user sees an
                                // error with no retry, and the item ends as
                                // DownloadFailedNotFound.
                                if ((response.StatusCode == HttpStatusCode.Forbidden) ||
                                    (response.StatusCode == HttpStatusCode.NotFound))
                                {
                                    showDownloadError();
                                    toDoList.CurrentItem.ItemState = InstallerItemState.DownloadFailedNotFound;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Any other failure asks the user. Retry repeats the download of the same item,
                // and cancel marks it DownloadFailed.
                if (!retryDownloads(toDoList.CurrentItem.ItemState))
                {
                    // download failed likely due to network issues and the USER decided not to retry.
                    _logger.Debug("DNLOAD:: CANCEL for {0}", toDoList.CurrentItem.Description);
                    toDoList.CurrentItem.ItemState = InstallerItemState.DownloadFailed;
                    toDoList.CurrentItem.WorkItem.UpdateResult = UpdaterWorkResult.DownloadUpdateFailed;
                    break;
                }
                else
                    _logger.Debug("DNLOAD:: RETRY for {0}", toDoList.CurrentItem.Description);
            }
            while (true);   // rely on exit via a break
            return toDoList.CurrentItem.ItemState;
        }

        /// <summary>
        /// Handle update of the Download progress bar.  WebClient seems to update with a progress rate of N/(1MB),
        /// and doesn't know about us being multi-file, so adjust for 'real' over-all progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void progress(object sender, DownloadProgressEventArgs e)
        {
            CurrentUpdates currentList = e.Tag as CurrentUpdates;
            Int64 fullDownloadSoFar = currentList.RunningCount + e.BytesReceived;
            // The percent is taken over all items. For example, with 2,000,000 bytes finished,
            // 500,000 received for the current file and a 10,000,000 total, the bar shows 25. This
            // needs RunningTotal to be nonzero.
            int downPercent = (int)((fullDownloadSoFar * 100) / currentList.RunningTotal);

            // this method is asynchronous, so we need to be thread safe.
            ui.window.Invoke((MethodInvoker)(() =>
            {
                SetProgress(this, new ProgressEventArgs(downPercent));
            }));
        }

        /// <param name="itemUpdate"></param>
        /// <returns>TRUE = no errors</returns>
        private bool installUpdate(IxtelinUpdate itemUpdate)
        {
            bool retValue = false;
            try
            {
                // what kind of thing did we download?  We need to handle different types differently...
                switch (itemUpdate.InstallerType)
                {
                    case "Executable":
                        // Unsure what a good default is...
                        if (itemUpdate.InstallerArguments == "" && itemUpdate.ModuleType == "Configurator")
                        {
                            itemUpdate.InstallerArguments = "/S";
                        }
                        retValue = LaunchApp(itemUpdate);
                        break;
                    case "Compressed":
                        try
                        {
                            // Only "zip" is handled, in any letter case. Other compression types
                            // leave retValue false, so the item fails.
                            if (itemUpdate.CompressedType.ToLower(CultureInfo.InvariantCulture).Equals("zip"))
                            {

                                // does it have a post process action?
                                if ("" != itemUpdate.CompressedExtractPath || "" != itemUpdate.CompressedLaunchApp)
                                {
                                    object thisLock = new object();

                                    // launch <CompressedLaunchApp> <CompressedLaunchAppArguments>
                                    string srcPath = ExpandPath(itemUpdate.FileName);
                                    string dstPath = ExpandPath(itemUpdate.CompressedExtractPath);
                                    // An empty extract path falls back to a fixed folder under the
                                    // user's temp directory.
                                    if ("" == dstPath)  // null or empty string? it isn't explicitly null because <CompressedLaunchApp> got populated.
                                    {
                                        dstPath = Path.Combine(Path.GetTempPath(), "RzUpdater", "CompressionExtraction");   // do we want to use filestore again?  no, because if an arg is present a lock is placed on the file... oops
                                    }
                                    // clean it out first, since we might also try to launch something that already exists there.
                                    if (Directory.Exists(dstPath))
                                    {
                                        _logger.Debug("{0}: Destination path [{1}] exists, deleting it for a clean extraction", MethodBase.GetCurrentMethod().Name, dstPath);
                                        try
                                        {
                                            // The destination is emptied first so an app named in
                                            // CompressedLaunchApp cannot be a leftover from an
                                            // earlier extraction. A delete failure is only logged,
                                            // and extraction then overwrites files in place.
                                            Directory.Delete(dstPath, true);
                                            _logger.Debug("{0}: [{1}] was deleted successfully", MethodBase.GetCurrentMethod().Name, dstPath);
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.Debug("{0}: Failed to delete [{1}]; [{2}]", MethodBase.GetCurrentMethod().Name, dstPath, e.ToString());
                                        }
                                    }
                                    try
                                    {
                                        _logger.Debug("{0}: Creating destination path [{1}]", MethodBase.GetCurrentMethod().Name, dstPath);
                                        Directory.CreateDirectory(dstPath);
                                        _logger.Debug("{0}: A new copy of [{1}] was created successfully", MethodBase.GetCurrentMethod().Name, dstPath);
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.Debug("{0}: Failed to create [{1}]; [{2}]", MethodBase.GetCurrentMethod().Name, dstPath, e.ToString());
                                    }
                                    // now extract while it is empty

                                    _logger.Debug("{0}: Unzip from srcPath: [{1}] to dstPath: [{2}]", MethodBase.GetCurrentMethod().Name, srcPath, dstPath);
                                    bool success = false;
                                    lock (thisLock)
                                    {
                                        try
                                        {
                                            _logger.Debug("{0}: Reading [{1}]", MethodBase.GetCurrentMethod().Name, srcPath);
                                            using (ZipFile zp = ZipFile.Read(srcPath))
                                            {
                                                // Every entry is checked before ExtractAll runs, so
                                                // one bad entry means nothing from this archive is
                                                // extracted.
                                                EnsureEntriesStayInFolder(zp, dstPath);
                                                _logger.Debug("{0}: Extracting to [{1}]", MethodBase.GetCurrentMethod().Name, dstPath);
                                                zp.ExtractAll(dstPath, ExtractExistingFileAction.OverwriteSilently);
                                            }
                                            _logger.Debug("{0}: Extraction completed successfully", MethodBase.GetCurrentMethod().Name);
                                            success = true;
                                        }
                                        catch (Exception e)
                                        {
                                            _logger.Debug("{0}: Failed to extract file: {1}", MethodBase.GetCurrentMethod().Name, e);
                                        }
                                    }

                                    if (success)
                                    {
                                        // launch
                                        // CompressedLaunchApp == name of app in the compressed file
                                        // CompressedLaunchAppArguments == args for app
                                        if ("" != itemUpdate.CompressedLaunchApp)
                                        {
                                            _logger.Debug("{0}: Found app to launch in compressed file: [{1}]", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedLaunchApp);
                                            // FileName and InstallerArguments are overwritten so
                                            // LaunchApp runs the extracted app from the extraction
                                            // folder. The downloaded archive path is lost from the
                                            // item.
                                            itemUpdate.FileName = System.IO.Path.Combine(dstPath, itemUpdate.CompressedLaunchApp);
                                            itemUpdate.InstallerArguments = itemUpdate.CompressedLaunchAppArguments;
                                            retValue = LaunchApp(itemUpdate);
                                        }
                                        else
                                        {
                                            // Extracting with no app to launch counts as success.
                                            retValue = true;
                                            _logger.Debug("{0}: No app to launch. Compressed file extracted to: [{1}]", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedExtractPath);
                                        }
                                    }
                                    else
                                    {
                                        _logger.Debug("{0}: Failed to decompress [{1}] to [{2}]", MethodBase.GetCurrentMethod().Name, srcPath, dstPath);
                                    }
                                }
                                else
                                {
                                    // A zip with neither an extract path nor an app to launch is
                                    // left as downloaded and counts as success.
                                    retValue = true;
                                    _logger.Debug("{0}: No action requested: CompressedExtractPath and CompressedLaunchApp are blank", MethodBase.GetCurrentMethod().Name);
                                }

                            }
                            else
                            {
                                _logger.Debug("{0}: Compression type [{1}] is not supported", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedType);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, e);
                        }
                        break;
                    default:    // not currently processed
                        _logger.Debug("{0}: Update Manager does not handle install type: {1} at this time.", MethodBase.GetCurrentMethod().Name, itemUpdate.InstallerType);
                        // Unknown installer types are reported as successful installs, so they are
                        // recorded as done.
                        retValue = true;    // assume install success because there was no reported failure... so update in InstallerList
                        break;
                }
            }
            catch (Exception e)
            {
                _logger.Debug("{0}: {1} -- {2}", MethodBase.GetCurrentMethod().Name, "Update/Install failed", e);
            }
            finally // needs to cleanly pop back from the process
            {
                // This runs on success, failure and exception, so a window hidden for an installer
                // always comes back before the next item.
                ShowWindow(this, new EventArgs()); // the window will never show, if it is hidden until this point
            }

            return retValue;
        }

        #endregion

        #region UI

        /// <summary>
        /// The user wants to cancel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void User_Cancelled(Object sender, EventArgs e)
        {
            _logger.Debug("User is requesting we cancel the update process");
            DialogResult dialogResult = MessageBox.Show(Resources.Cultures.Resources.kConfirmCancel, Resources.Cultures.Resources.kCancel, MessageBoxButtons.YesNo);
            if (DialogResult.Yes == dialogResult)
            {
                this.userCancelledUpdate = true;
                // Abort raises ThreadAbortException on the worker. Its finally block still runs,
                // so the caller is relaunched with the cancelled flags.
                this.RUMThread.Abort();
            }
        }

        /// <summary>
        /// Triggered when the Form/app is launched.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Load(object sender, System.EventArgs e)
        {
            _logger.Debug("Application_Startup");
            // Run is started only once, even if Load fires again.
            if (!running)
            {
                running = true;
                Run();
            }
        }

        private ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Triggered when the Form/app is about to close.
        /// Here we allow the main updater thread to detect that it can exit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Closing(object sender, FormClosingEventArgs e)
        {
            // This releases the worker's one-second wait early when the form is closing.
            mre.Set(); // allow main thread to exit
        }
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            Application.Exit(); // kill the form thread
        }

        /// <summary>
        /// Some form of download failure - familiar to the user or a download
        /// integrity error - show a message allowing the user to either allow retry attempts
        /// or to cancel
        /// </summary>
        /// <param name="state"></param>
        private bool retryDownloads(InstallerItemState state)
        {
            using (var retryForm = new RetryForm())
            {
                retryForm.lblTitle1.Text = Resources.Cultures.Resources.RetryTitle1;
                retryForm.lblTitle2.Text = Resources.Cultures.Resources.RetryTitle2;
                retryForm.lblReason.Text = state == InstallerItemState.DownloadTimedOut ? 
                        Resources.Cultures.Resources.RetryNetwork : Resources.Cultures.Resources.RetryIntegrity;
                retryForm.btnCancel.Text = Resources.Cultures.Resources.RetryCancel;
                retryForm.btnRetry.Text = Resources.Cultures.Resources.RetryAgain;

                // With no DialogResult on the buttons, the form itself decides the result. Only
                // DialogResult.Retry counts as a retry, and any other result, including closing
                // the window, cancels.
                retryForm.btnCancel.DialogResult = DialogResult.None;
                retryForm.btnClose.DialogResult = DialogResult.None;
                retryForm.btnRetry.DialogResult = DialogResult.None;

                retryForm.Text = Resources.Cultures.Resources.RetryTitle1;
                retryForm.Icon = ui.window.Icon;
                DialogResult result = retryForm.ShowDialog();
                return result == DialogResult.Retry;
            }
        }

        /// <summary>
        /// Show a centered modal dialog box informing the user that the download
        /// failed because it could not be found.
        /// </summary>
        private void showDownloadError()
        {
            using (var retryForm = new RetryForm())
            {
                // The retry form is reused as an error box, and its single button acknowledges the
                // error.
                retryForm.AdaptToShowError();

                retryForm.lblTitle1.Text = Resources.Cultures.Resources.ErrorTitle1;
                retryForm.lblTitle2.Text = Resources.Cultures.Resources.ErrorTitle2;
                retryForm.lblReason.Text = Resources.Cultures.Resources.ErrorMessage;
                retryForm.btnRetry.Text = Resources.Cultures.Resources.OK;

                retryForm.Text = Resources.Cultures.Resources.ErrorTitle1;
                retryForm.Icon = ui.window.Icon;
                retryForm.ShowDialog();
            }
        }
        #endregion
    }
}
