using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;

namespace Ixtelin.UpdateClient
{
    public enum UpdaterWorkAction
    {
        None,
        Install,
        Update,
        Skip,
        /// <summary>A module not installed yet.</summary>
        ADD_EXT,
        /// <summary>A newer version of an installed module.</summary>
        TPC_UPDATE_EXT
    }

    public enum UpdaterWorkResult
    {
        NotApplicable,
        Success,
        Skipped,
        DownloadUpdateFailed,
        InstallationFailed,
        Failure
    }

    /// <summary>The outcome of a run; its name is handed to the caller with -update_completed.</summary>
    public enum UpdaterOverallResult
    {
        NotApplicable,
        Success,
        Failure
    }

    [DataContract]
    public class UpdaterWorkItem
    {
        [DataMember] public IxtelinUpdate UpdateItem { get; set; }
        [DataMember] public UpdaterWorkAction UpdateAction { get; set; }
        [DataMember] public UpdaterWorkResult UpdateResult { get; set; }
    }

    /// <summary>
    /// The pending work of the current project: written by the update check (or a caller),
    /// read and completed by the -project run. Kept as the project's user data "PendingActions".
    /// </summary>
    [DataContract]
    public class UpdaterWorkList
    {
        public const string PendingActions = "PendingActions";
        public const string InstalledModules = "InstalledModules";

        public UpdaterWorkList()
        {
            OnDeserialized(default(StreamingContext));
        }

        [DataMember] public List<UpdaterWorkItem> WorkList { get; set; }
        [DataMember] public string CallerToReload { get; set; }
        [DataMember] public List<string> CallerToReloadArguments { get; set; }
        [DataMember] public UpdaterOverallResult UpdateResult { get; set; }
        [DataMember] public int UpdatesCompleted { get; set; }

        public int UpdatesRequired
        {
            get { return WorkList.Count; }
        }

        /// <summary>
        /// The pending list (an empty one when nothing is pending); setting it stores it.
        /// </summary>
        public static UpdaterWorkList Current
        {
            get
            {
                MainStorage storage = Singleton<MainStorage>.Instance;
                UpdaterWorkList current = storage.GetUserData<UpdaterWorkList>(PendingActions);
                if (current == null)
                {
                    current = new UpdaterWorkList();
                    storage.SetUserData(PendingActions, current, false);
                }
                return current;
            }
            set
            {
                Singleton<MainStorage>.Instance.SetUserData(PendingActions, value);
            }
        }

        public static void DiscardPendingUpdates()
        {
            Singleton<MainStorage>.Instance.SetUserData(PendingActions, null);
        }

        /// <summary>
        /// Counts the item done; a successful one is recorded as the installed version of its module.
        /// </summary>
        public void ItemCompleted(UpdaterWorkItem item)
        {
            MainStorage storage = Singleton<MainStorage>.Instance;
            UpdatesCompleted++;
            if (item.UpdateResult == UpdaterWorkResult.Success)
            {
                Dictionary<string, string> installed = storage.GetUserData<Dictionary<string, string>>(InstalledModules) ?? new Dictionary<string, string>();
                installed[item.UpdateItem.Name] = item.UpdateItem.Version;
                storage.SetUserData(InstalledModules, installed);
            }
            storage.SetUserData(PendingActions, this);
        }

        /// <summary>
        /// Sets the overall result from the items and removes the pending list from storage; it
        /// stays the Current list until the program ends, for relaunching the caller.
        /// </summary>
        public void InstallationCompleted()
        {
            UpdaterWorkResult[] failures = { UpdaterWorkResult.DownloadUpdateFailed, UpdaterWorkResult.InstallationFailed, UpdaterWorkResult.Failure };
            if (WorkList.Any(w => failures.Contains(w.UpdateResult)))
            {
                UpdateResult = UpdaterOverallResult.Failure;
            }
            else if (WorkList.Any(w => w.UpdateResult == UpdaterWorkResult.Success))
            {
                UpdateResult = UpdaterOverallResult.Success;
            }
            else
            {
                UpdateResult = UpdaterOverallResult.NotApplicable;
            }
            Singleton<MainStorage>.Instance.SetUserData(PendingActions, this, false);
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            WorkList = WorkList ?? new List<UpdaterWorkItem>();
            CallerToReloadArguments = CallerToReloadArguments ?? new List<string>();
            CallerToReload = CallerToReload ?? "";
        }
    }
}
