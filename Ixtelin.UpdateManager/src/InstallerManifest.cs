/*
 * Loads an installer manifest from XML, sets up logging, storage and a table of localized messages
 * read from a spreadsheet, and then runs a restart/update dialog that checks for product and
 * device updates. Load deserializes the file and runs parse, which must finish before Execute:
 * GetMessage needs UserLanguage and MessageData, and logging goes through the static _logger.
 * Execute shows the dialog modally, or in silent mode runs the check inline. Button handlers move
 * the dialog through closing Synapse, the EULA and the update check, with the check on a worker
 * task and UI changes on the UI scheduler. The outcome is left in UpdaterArguments, which holds
 * three entries only when updates were found and the launch arguments were built.
 */
namespace Ixtelin.UpdateManager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Ixtelin.Emily.Common;
    using Ixtelin.Storage;
    using Ixtelin.UpdateClient;
    using OfficeOpenXml;
    using System.Linq;

    /// <summary>
    /// The Order values below set the sequence in which the DataContractSerializer writes elements
    /// and reads them back, so a hand-edited manifest must keep that sequence.
    /// </summary>
    [DataContract(Name = "InstallerManifest", Namespace = "")]
    public class InstallerManifest
    {
        /// <summary>
        /// File name used by the parameterless Load; as a relative path it resolves against the
        /// process's current directory.
        /// </summary>
        public const string DefaultName = "InstallerManifest.xml";

        #region DataMembers

        [DataMember(Name = "SilentMode", Order = 10)]
        public bool SilentMode { get; set; }
        [DataMember(Name = "Project", Order = 11)]
        public Storage_Project Project { get; set; }
        [DataMember(Name = "ProgramIcon", Order = 12)]
        public string ProgramIcon { get; set; }
        [DataMember(Name = "LogName", Order = 13)]
        public string LogName { get; set; }
        [DataMember(Name = "LocalizerKey", Order = 14)]
        public string LocalizerKey { get; set; }
        [DataMember(Name = "MessageFile", Order = 15)]
        public string MessageFile { get; set; }

        /// <summary>
        /// Each entry is registered by name for product updates, and entries with
        /// InstallIxtelinDevices also register every connected device.
        /// </summary>
        [DataMember(Name = "Products", Order = 21)]
        public List<ManifestProduct> Products { get; set; }
        /// <summary>
        /// Each entry is registered for device updates by its PID, whether or not such a device is
        /// connected.
        /// </summary>
        [DataMember(Name = "Devices", Order = 31)]
        public List<ManifestDevice> Devices { get; set; }
        #endregion

        #region IgnoreDataMembers
        /// <summary>
        /// The members below are runtime state filled by Load, parse and the dialog flow, and Save
        /// does not write them.
        /// </summary>
        [IgnoreDataMember]
        public LanguageFromRegistry UserLanguage { get; set; }
        [IgnoreDataMember]
        public string XMLSource { get; set; }
        /// <summary>
        /// Result of Execute: the own executable path, followed by "-project" and the project name
        /// when updates are to be launched; it is cleared when everything is up to date, when the
        /// network is down and on error.
        /// </summary>
        [IgnoreDataMember]
        public List<string> UpdaterArguments { get; set; }
        /// <summary>
        /// Keyed by getKey output, for example "1033||lbltitle"; loadMessages rebuilds it.
        /// </summary>
        [IgnoreDataMember]
        public Dictionary<string, string> MessageData { get; set; }
        [IgnoreDataMember]
        public RzUpdateList UpdateList { get; set; }
        /// <summary>
        /// The one dialog shared by all handlers below; showDialog creates it, so no handler may
        /// run before that.
        /// </summary>
        [IgnoreDataMember]
        private RzRestartWindow dialog;
        /// <summary>
        /// Temp file path holding the CycleText message; it is set only when updates are found.
        /// </summary>
        [IgnoreDataMember]
        public string Filename_CycleText { get; set; }
        #endregion

        /// <summary>
        /// Builds the dictionary key from a language and an item name. Known three-letter codes
        /// become numeric strings, and anything else, including a number already in string form,
        /// passes through unchanged. So getKey("ENG", " lblTitle ") and getKey("1033", "lblTitle")
        /// both give "1033||lbltitle", which lets spreadsheet headers written as codes match
        /// lookups made by number. A null or empty language counts as "ENG", and itemName must not
        /// be null.
        /// </summary>
        private string getKey(string languageCode, string itemName)
        {
            string LCID = "none";
            if (string.IsNullOrEmpty(languageCode))
            {
                languageCode = "ENG";
            }
            switch (languageCode)
            {
                case "CHS": LCID = "2052"; break;
                case "CHT": LCID = "1028"; break;
                case "ENG": LCID = "1033"; break;
                case "FRN": LCID = "1036"; break;
                case "GER": LCID = "1031"; break;
                case "JPN": LCID = "1041"; break;
                case "KOR": LCID = "1042"; break;
                case "POB": LCID = "1046"; break;
                case "RUS": LCID = "1049"; break;
                case "SPN": LCID = "1034"; break;
                default: LCID = languageCode; break;
            }
            return string.Format("{0}||{1}", LCID, itemName.ToLowerInvariant().Trim());
        }
        /// <summary>
        /// A second value for the same language and item is appended after a newline instead of
        /// replacing the first, so a key name repeated in the spreadsheet yields a two-line
        /// message.
        /// </summary>
        public void PutMessage(string language, string itemName, string itemValue)
        {
            string key = getKey(language, itemName);
            string existingValue;
            if (MessageData.TryGetValue(key, out existingValue))
            {
                MessageData[key] = string.Format("{0}\n{1}", existingValue, itemValue);
            }
            else
            {
                MessageData.Add(key, itemValue);

            }
        }
        /// <summary>
        /// Looks up in the language that checkLocalizer read from the registry, so parse must have
        /// run first.
        /// </summary>
        public string GetMessage(string itemName)
        {
            return GetMessage(itemName, UserLanguage.Language.LCID);
        }
        /// <summary>
        /// A missing or empty entry returns the item name wrapped in question marks, for example
        /// "?lblTitle?", so absent texts show on screen instead of as blanks.
        /// </summary>
        public string GetMessage(string itemName, int LCID)
        {
            string result = string.Empty;
            MessageData.TryGetValue(getKey(LCID.ToString(), itemName), out result);
            if (string.IsNullOrEmpty(result))
            {
                result = string.Format("?{0}?", itemName);
            }
            else if (result.Contains("\\n"))
            {
                result = result.Replace("\\n", "\r\n");
            }
            return result;
        }
        /// <summary>
        /// Serializes the current data members, keeps the XML text in XMLSource and overwrites the
        /// file.
        /// </summary>
        public void Save(string filename)
        {
            XMLSource = Util.GetDataContractAsXmlString(this);
            File.WriteAllText(filename, XMLSource);
        }
        public static InstallerManifest Load()
        {
            return Load(DefaultName);
        }
        /// <summary>
        /// Returns null when Util.LoadFromXML yields null. Otherwise it keeps the raw file text for
        /// logging and runs parse, and any parse failure propagates to the caller.
        /// </summary>
        public static InstallerManifest Load(string filename)
        {
            InstallerManifest manifest = Util.LoadFromXML<InstallerManifest>(filename);
            if (manifest != null)
            {
                manifest.XMLSource = File.ReadAllText(filename);
                manifest.parse(filename);
            }
            return manifest;
        }
        /// <summary>
        /// The order matters: initStorage creates the logger that loadMessages and this catch block
        /// use, and checkLocalizer sets the UserLanguage that every GetMessage call needs.
        /// </summary>
        private void parse(string filename)
        {
            try
            {
                initStorage();
                checkLocalizer();
                loadMessages();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "{0}::failed, src={1}", MethodInfo.GetCurrentMethod().Name, filename);
                // The exception is logged with the source file name and raised again, so Load
                // fails instead of returning a half-built manifest.
                throw ex;
            }
        }

        /// <summary>
        /// Configures log4net under the common application data folder using LogName, creates the
        /// shared static logger and logs the whole manifest text, then initializes the storage
        /// singleton for the manifest's Project.
        /// </summary>
        private void initStorage()
        {
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Log4netLogger.Configure(LogName, "config.log4net", programData);
            _logger = new Log4netLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            _logger.Debug("Cloud Installer, Manifest follows\r\n{0}", XMLSource);

            Singleton<MainStorage>.Instance.Initialize(this.Project);
        }
        /// <summary>
        /// A manifest without LocalizerKey is rejected, which makes Load fail through parse.
        /// </summary>
        private void checkLocalizer()
        {
            if (string.IsNullOrEmpty(LocalizerKey))
            {
                throw new InvalidDataException("LocalizerKey missing, check manifest file");
            }
            UserLanguage = new LanguageFromRegistry(LocalizerKey);
        }
        /// <summary>
        /// Rebuilds MessageData from MessageFile. A missing file is not an error: the table stays
        /// empty and every GetMessage call returns the "?name?" fallback.
        /// </summary>
        private void loadMessages()
        {
            MessageData = new Dictionary<string, string>();   // clear

            if (!File.Exists(MessageFile))
            {
                _logger.Debug("MessageFile not found [{0}]", MessageFile);
                return;
            }

            FileInfo existingFile = new FileInfo(MessageFile);
            using (ExcelPackage package = new ExcelPackage(existingFile))
            {
                ExcelWorksheet workSheet = package.Workbook.Worksheets[1];  // #1
                // Row 1, columns B to K, holds up to ten language headers; a header may be a code
                // such as "ENG" or a numeric form, since getKey accepts both.
                List<string> languages = (from cell in workSheet.Cells["B1:K1"]
                                          select cell.Value.ToString()).ToList();     // B1:K1

                // Column A, rows 2 to 92, holds item names, and rows with an empty name are
                // skipped.
                var range = workSheet.Cells["A2:A92"];      // lang, supporting 10 LCIDs
                foreach (var cell in range)
                {
                    string keyName = cell.GetValue<string>();
                    if (!string.IsNullOrEmpty(keyName))     // we do have a key name, read them all
                    {
                        // Offsets 1 to 10 read columns B to K of the same row, so values[i] pairs
                        // with languages[i] when the header cells run from column B without gaps.
                        // Because languages has at most ten entries, i stays in range.
                        var values = new string[]
                            {
                                cell.Offset(0, 1).GetValue<string>(),
                                cell.Offset(0, 2).GetValue<string>(),
                                cell.Offset(0, 3).GetValue<string>(),
                                cell.Offset(0, 4).GetValue<string>(),
                                cell.Offset(0, 5).GetValue<string>(),
                                cell.Offset(0, 6).GetValue<string>(),
                                cell.Offset(0, 7).GetValue<string>(),
                                cell.Offset(0, 8).GetValue<string>(),
                                cell.Offset(0, 9).GetValue<string>(),
                                cell.Offset(0, 10).GetValue<string>()
                            };
                        for (int i = 0; i < languages.Count; i++)
                        {
                            PutMessage(languages[i], keyName, values[i]);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// ready everything, try, but ok to fail
        /// </summary>
        public void tryExecute()
        {
            try
            {
                // The UI culture is taken from the shared localization instance before any window
                // is created.
                Thread.CurrentThread.CurrentUICulture = CLocalization.getInstance().getCulture();

                // Starts with one entry; only the launch path in task_LaunchUpdater adds the two
                // entries that make Execute return true.
                UpdaterArguments = new List<string>();
                UpdaterArguments.Add(Environment.GetCommandLineArgs()[0]);     // set to self. caller will override if launching other

                // Blocks until the modal dialog closes; in silent mode the whole check and launch
                // run inline here.
                showDialog();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error(ex, "failed in setup tasks");
                }
                // Any failure, including a failed update check in silent mode, leaves no
                // arguments, so Execute reports false.
                UpdaterArguments.Clear();
            }
        }
        /// <summary>
        /// Builds the window from message texts and wires the Yes button according to the project
        /// and whether Synapse is running.
        /// </summary>
        private void showDialog()
        {
            string title = GetMessage("lblTitle");
            Icon cornerIcon = new Icon(ProgramIcon);
            dialog = new RzRestartWindow(title, GetMessage("lblDescription"), GetMessage("btnNext"),
                GetMessage("btnCancel"), cornerIcon);
            dialog.Text = title;
            dialog.TitleText = title;
            // With DialogResult.None a Yes click does not close the modal form on its own; the
            // handlers decide when it closes.
            dialog.btnYes.DialogResult = DialogResult.None;
            dialog.TopMost = false;

            dialog.Hide_EULA();
            dialog.Refresh();

            dialog.TitleText = GetMessage("lblTitle");
            dialog.DescriptionText = GetMessage("lblDescription");
            dialog.btnYes.Text = GetMessage("btnNext");
            dialog.btnNo.Text = GetMessage("btnCancel");
            dialog.HideLanguage();

            // Only the Synapse project goes through the close-app and EULA steps. Other projects
            // check for updates straight from the Yes button.
            if (this.Project == Storage_Project.Synapse)
            {
                if (Interop.SynapseIsRunning())
                {
                    waitForSynapse();
                }
                else
                {
                    readyForUpdates();
                }
            }
            else
            {
                dialog.OnYesClick += new RzRestartWindow.YesClick(btnCheckForUpdates);
            }
            // Silent mode removes the Yes handler and runs the check and launch on this thread
            // without showing the dialog modally. A failed check throws out to tryExecute.
            if (SilentMode)
            {
                dialog.OnYesClick -= btnCheckForUpdates;

                dialog.Cursor = Cursors.WaitCursor;

                dialog.Hide_EULA();
                dialog.Set_Yes_Status(false, false);
                dialog.PromptWithNoButton(GetMessage("lblPleaseWait"), GetMessage("btnCancel"));
                dialog.AlignDescription(ContentAlignment.MiddleCenter);

                task_LaunchUpdater(task_CheckForUpdates());
            }
            else
            {
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// Turns Yes into a request to close Synapse. It runs again after each close attempt that
        /// leaves Synapse running, and btnCloseSynapse removes its own handler first, so only one
        /// such subscription is active at a time.
        /// </summary>
        private void waitForSynapse()
        {
            dialog.DescriptionText = GetMessage("lblCloseSynapse");
            dialog.ButtonYes_Text = GetMessage("btnCloseSynapse");
            dialog.OnYesClick += new RzRestartWindow.YesClick(btnCloseSynapse);
        }
        /// <summary>
        /// Shows the EULA link and makes Yes start the update check.
        /// </summary>
        private void readyForUpdates()
        {
            dialog.TitleText = GetMessage("lblTitle");
            dialog.DescriptionText = GetMessage("lblDescription");
            dialog.ButtonYes_Text = GetMessage("btnNext");
            dialog.Enable_EULA(GetMessage("lblAccepted"), GetMessage("lblEULA"));
            dialog.OnEULAClick += new RzRestartWindow.EULAClick(EULAClick);
            dialog.OnYesClick += new RzRestartWindow.YesClick(btnCheckForUpdates);
        }

        /// <summary>
        /// Removes itself so a second click cannot start another close. It then closes Synapse on a
        /// worker task and continues on the UI scheduler captured here, which must be taken on the
        /// UI thread because task_CheckSynapse updates the dialog.
        /// </summary>
        private void btnCloseSynapse(object sender, EventArgs e)
        {
            dialog.OnYesClick -= new RzRestartWindow.YesClick(btnCloseSynapse);

            dialog.DescriptionCentered = GetMessage("lblCloseSynapseWait");

            dialog.Cursor = Cursors.WaitCursor;
            var UI = TaskScheduler.FromCurrentSynchronizationContext();

            Task.Factory.StartNew(() => task_CloseSynapse())
              .ContinueWith(_ => task_CheckSynapse(), UI);
        }
        /// <summary>
        /// Asks Synapse to close, then polls every 500 ms for at most 3000 rounds, which is up to
        /// 1,500 seconds or 25 minutes, and returns as soon as Synapse is no longer running.
        /// Running out of rounds returns silently, and task_CheckSynapse then finds Synapse still
        /// running.
        /// </summary>
        private void task_CloseSynapse()
        {
            Interop.CloseSynapse();
            const int DELAY = 500;
            int retryCount = 3000;
            for (int i = 0; i < retryCount; i++)
            {
                if (Interop.SynapseIsRunning())
                {
                    System.Threading.Thread.Sleep(DELAY);
                }
                else
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread after the close attempt and wires Yes again: back to the close
        /// request if Synapse still runs, otherwise to the EULA and the update check.
        /// </summary>
        private void task_CheckSynapse()
        {
            dialog.Cursor = Cursors.Default;
            if (Interop.SynapseIsRunning())
            {
                waitForSynapse();
            }
            else
            {
                readyForUpdates();
            }
        }

        /// <summary>
        /// Synapse is down, show EULA, wait for "Yes"
        /// </summary>
        #region btnCheckForUpdates
        private void btnCheckForUpdates(object sender, EventArgs e)
        {
            // Removing the handler first keeps a second click from starting a parallel check.
            dialog.OnYesClick -= new RzRestartWindow.YesClick(btnCheckForUpdates);

            dialog.Cursor = Cursors.WaitCursor;

            dialog.Hide_EULA();
            dialog.Set_Yes_Status(false, false);
            dialog.PromptWithNoButton(GetMessage("lblPleaseWait"), GetMessage("btnCancel"));
            dialog.AlignDescription(ContentAlignment.MiddleCenter);

            var UI = TaskScheduler.FromCurrentSynchronizationContext();
            // The check runs on a worker thread, and launching continues on the UI context because
            // it updates and closes the dialog. A failed check is shown as the network failure.
            Task<RzUpdateList>.Factory.StartNew(() => task_CheckForUpdates()).
                ContinueWith(o =>
                {
                    if (o.IsFaulted)
                    {
                        _logger.Error(o.Exception, "update check failed");
                        dialog.Cursor = Cursors.Default;
                        // Clearing the arguments makes Execute return false once the user quits.
                        UpdaterArguments.Clear();
                        dialog.PromptWithNoButton(GetMessage("lblNetworkDown"), GetMessage("btnQUIT"));
                        return;
                    }
                    // On success the launch step runs on the UI thread, where it may close the
                    // dialog and so end ShowDialog.
                    task_LaunchUpdater(o.Result);
                }, UI);
        }
        private void showEULA()
        {
            dialog.Enable_EULA(GetMessage("lblAccepted"), GetMessage("lblEULA"));
            dialog.OnEULAClick += new RzRestartWindow.EULAClick(EULAClick);
        }
        /// <summary>
        /// Resolves the EULA file named in the message table, trying the name as given and then
        /// under the Resources folder, and shows it modally. When no EULAFile entry exists,
        /// GetMessage returns "?EULAFile?", which is found in neither place, so nothing opens.
        /// </summary>
        private void EULAClick(object sender, EventArgs e)
        {
            string filename = GetMessage("EULAFile");
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            if (!File.Exists(filename))
            {
                filename = @"Resources\" + filename;
            }
            if (File.Exists(filename))
            {
                string dialogTitle = GetMessage("lblLicenseAgreement");
                string closeText = GetMessage("btnClose");

                WndoEULA eula = new WndoEULA(filename, dialogTitle, closeText);
                eula.Icon = new Icon(ProgramIcon);
                eula.ShowDialog();
            }

        }
        #endregion
        #region new updater, all in one place

        /// <summary>
        /// Create all the work items and check for updates
        /// </summary>
        /// <returns>RzUpdateList</returns>
        private RzUpdateList task_CheckForUpdates()
        {
            // clear notification flags
            UpdaterWorkList.DiscardPendingUpdates();        // clear current list

            RzUpdateList updateList = new RzUpdateList();
            RzUpdate srcUpdate = Singleton<RzUpdate>.Instance;

            // Unregistering first keeps registrations from an earlier check from piling up in the
            // shared RzUpdate singleton.
            srcUpdate.UnregisterAllUpdates();
            registerProducts();
            registerDevices();

            // check for updates; a failed check (no server, no readable reply) is an error, not "up to date"
            if (!srcUpdate.CheckForUpdates(ref updateList))
            {
                throw new InvalidOperationException("update check failed");
            }

            return updateList;
        }
        /// <summary>
        /// Reads the storage singleton's network flag. When the network is down, it shows the
        /// network prompt with a quit button and clears the arguments, so Execute returns false.
        /// </summary>
        private bool networkIsUp()
        {
            if (Singleton<MainStorage>.Instance.NetworkIsUp)
            {
                return true;
            }

            dialog.Cursor = Cursors.WaitCursor;
            UpdaterArguments.Clear();
            dialog.PromptWithNoButton(GetMessage("lblNetworkDown"), GetMessage("btnQUIT"));
            return false;
        }

        /// <summary>
        /// Decides the outcome after a check. With updates, it writes the CycleText message to a
        /// new temp file, appends "-project" and the project name so UpdaterArguments reaches three
        /// entries, sets the Synapse reload target in the current work list and closes the dialog.
        /// </summary>
        private void task_LaunchUpdater(RzUpdateList updateList)
        {
            dialog.Cursor = Cursors.Default;
            UpdateList = updateList;

            if (networkIsUp())
            {
                if (UpdateList.Count > 0)
                {
                    Filename_CycleText = Path.GetTempFileName();
                    string CycleText = GetMessage("CycleText");
                    File.WriteAllText(Filename_CycleText, CycleText);

                    UpdaterArguments.Add("-project");
                    UpdaterArguments.Add(this.Project.ToString());

                    // where is Synapse/Surround?
                    string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    // On 32-bit Windows ProgramFilesX86 yields an empty path, which fails
                    // Directory.Exists, so the plain Program Files folder is used instead.
                    if (!Directory.Exists(programFiles))
                    {
                        programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    }

                    UpdaterWorkList workList = UpdaterWorkList.Current;
                    if (workList != null)
                    {
                        // caller in .zip has been overriden to Launcher, set Synapse as reload target
                        switch (this.Project)
                        {
                            case Storage_Project.Synapse:
                                {
                                    workList.CallerToReload = Path.Combine(programFiles, "Ixtelin", "Synapse", "RzSynapse.exe");
                                    workList.CallerToReloadArguments = new List<string>(new string[] { "-launch" });
                                }
                                break;
                            default:
                                break;
                        }
                        // The changed work list is assigned back through the Current setter.
                        UpdaterWorkList.Current = workList;
                    }

                    // Closing ends a running modal ShowDialog and returns control to tryExecute
                    // with the three arguments in place.
                    dialog.Close();
                }
                else
                {
                    // all up to date, relaunch caller
                    UpdaterArguments.Clear();
                    dialog.PromptWithNoButton(GetMessage("lblUpToDate"), GetMessage("btnQUIT"));
                    dialog.AlignDescription(ContentAlignment.MiddleCenter);
                }
            }
        }
        /// <summary>
        /// Registers each product by name. Every product with InstallIxtelinDevices enumerates the
        /// connected devices again and registers each one, so two such products enumerate twice.
        /// </summary>
        private void registerProducts()
        {
            foreach (var item in Products)
            {
                Singleton<RzUpdate>.Instance.RegisterForProductUpdates(item.ProductName);
                if (item.InstallIxtelinDevices)
                {
                    foreach (var device in myDevices())
                    {
                        Singleton<RzUpdate>.Instance.RegisterForDeviceUpdates(device);
                    }
                }
            }
        }
        /// <summary>
        /// Enumerates active devices on a separate thread while the caller blocks on the event. The
        /// event is set in finally, so the wait ends even on failure. If the constructor or
        /// Enumerate throws, the result stays empty; if RefreshData fails, the devices already
        /// copied are still returned.
        /// </summary>
        private List<RzDevice> myDevices()
        {
            var result = new List<RzDevice>();

            var enumEvent = new ManualResetEvent(false);
            var th = new Thread(() =>
            {
                try
                {
                    RzDeviceManager deviceManager = new RzDeviceManager();
                    deviceManager.DeviceChange += deviceManager_DeviceChange;
                    deviceManager.Enumerate();
                    result = new List<RzDevice>(deviceManager.ActiveDevices);
                    deviceManager.DeviceChange -= deviceManager_DeviceChange;
                    deviceManager = null;

                    foreach (var item in result)
                    {
                        item.RefreshData();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Exception in Enumerate device {0}", ex);
                }
                finally
                {
                    enumEvent.Set();
                }
            });
            th.Start();

            enumEvent.WaitOne();
            return result;
        }
        /// <summary>
        /// Only logs device changes seen during enumeration.
        /// </summary>
        private void deviceManager_DeviceChange(object sender, DeviceChangeEventArgs e)
        {
            _logger.Debug("MyDevices::{0}, VID={1}, PID={2}, HNDL={3}",
                e.ChangeType, e.Device.VID, e.Device.PID, e.Device.Handle);
        }
        /// <summary>
        /// Each DevicePID is cast to int for registration.
        /// </summary>
        private void registerDevices()
        {
            foreach (var item in Devices)
            {
                Singleton<RzUpdate>.Instance.RegisterForDeviceUpdatesByPid((int)item.DevicePID);
            }
        }

        #endregion

        /// <summary>
        /// ready everything, at least 2 args required. never throw exception
        /// </summary>
        /// <returns>UpdaterArguments.Count >=3</returns>
        public bool Execute()
        {
            try
            {
                tryExecute();
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.Error(ex, "{0}::Failed", MethodInfo.GetCurrentMethod().Name);
                }
                UpdaterArguments.Clear();
            }
            // Three entries mean the launch path ran, for example [updater path, -project,
            // Synapse]. Cancelling leaves one entry, and up-to-date, network failure or any error
            // leave none, so each of these returns false.
            return UpdaterArguments.Count >= 3;
        }
        /// <summary>
        /// Writes a filled-in manifest through Save, giving an example of the XML layout and
        /// element order that Load reads.
        /// </summary>
        public static void WriteSample(string filename)
        {
            InstallerManifest manifest = new InstallerManifest()
            {
                SilentMode = false,
                Project = Storage_Project.Synapse,
                ProgramIcon = "RZR_Surround_ICO.ico",
                LogName = "Installer_IxtelinSurround",
                LocalizerKey = "Synapse",
                MessageFile = "InstallerMessages.xlsx",
                Products = new List<ManifestProduct>()
                {
                    new ManifestProduct()
                    {
                        ProductName = "Emily",
                        InstallIxtelinDevices = true
                    }
                },
                Devices = new List<ManifestDevice>()
                {
                    new ManifestDevice()
                    {
                        DevicePID = 0x601
                    }
                }
            };
            manifest.Save(filename);
        }

        #region Logger

        /// <summary>
        /// Static, so all instances share it; only initStorage sets it, which is why some catch
        /// blocks check it for null before logging.
        /// </summary>
        private static ILogger _logger;

        #endregion
    }
}
