/*
 * Builds an installer group from an updater work list, ordered by installation priority, keeping
 * only items flagged to always run or whose action is one of two add/update actions. While
 * building it, the constructor ORs together the items' admin-privilege flags and sums a byte-based
 * total that RunningPercent measures RunningCount against. Completion calls go straight back to
 * the work list the group was built from.
 */
using Ixtelin.Emily.Common;
using Ixtelin.UpdateClient;
using Ixtelin.Storage;
using System.Reflection;
using System;
using System.Linq;

namespace Ixtelin.UpdateManager
{
    public class CurrentUpdates : InstallerGroup
    {
        static private readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept so CompleteItem and InstallationCompleted report back to the same list the items
        /// came from.
        /// </summary>
        private UpdaterWorkList masterWorkList;

        public bool AdminRequired { private set; get; }
        public InstallerItem CurrentItem { get; set; }
        public long RunningCount { get; set; }
        public long RunningTotal { get; set; }

        public Int32 RunningPercent
        {
            // Integer division truncates: with RunningCount 3 and RunningTotal 8 the result is 300
            // / 8 = 37, and a zero total gives 0 rather than dividing by zero.
            get { return RunningTotal == 0 ? 0 : (Int32)(RunningCount * 100 / RunningTotal); }
        }

        public
        CurrentUpdates(UpdaterWorkList masterList) : base(Singleton<MainStorage>.Instance.ProjectName)
        {
            masterWorkList = masterList;
            AdminRequired = false;
            RunningCount = 0;
            RunningTotal = 0;

            // OrderBy is a stable sort, so items of equal priority keep their work-list order.
            var orderedList = masterList.WorkList.OrderBy(p => p.UpdateItem.InstallationPriority).ToList();

            foreach (var workItem in orderedList)
            {
                if (workItem.UpdateItem.AlwaysExecute)
                {
                    AddWorkItem(new InstallerItem(workItem));
                    AdminRequired |= workItem.UpdateItem.AdminPrivilegeRequired;
                    // Each item adds twice its file size, so items of 500 and 1500 bytes give
                    // RunningTotal 4000, and a RunningCount of 1000 then reads as 25 percent.
                    RunningTotal += 2 * (long)workItem.UpdateItem.FileSize;
                    continue;
                }

                // Items without AlwaysExecute are added only for these two actions; any other
                // action leaves them out of the group.
                switch (workItem.UpdateAction)
                {
                    case UpdaterWorkAction.ADD_EXT:
                    case UpdaterWorkAction.TPC_UPDATE_EXT:
                        {
                            AddWorkItem(new InstallerItem(workItem));
                            AdminRequired |= workItem.UpdateItem.AdminPrivilegeRequired;
                            RunningTotal += 2 * (long)workItem.UpdateItem.FileSize;
                            break;
                        }
                }
            }

            foreach (var item in Items)
            {
                _logger.Debug("{0}::admn={1,-4} actn={2,-10} vers={3,-14} name={4}",
                    MethodBase.GetCurrentMethod().Name,
                    item.WorkItem.UpdateItem.AdminPrivilegeRequired ? "YES" : "no",
                    item.WorkItem.UpdateAction,
                    item.WorkItem.UpdateItem.Version,
                    item.WorkItem.UpdateItem.Name);
            }
        }

        public void CompleteItem(UpdaterWorkItem workItem)
        {
            masterWorkList.ItemCompleted(workItem);
        }

        public void InstallationCompleted()
        {
            masterWorkList.InstallationCompleted();
        }

        // Dummy function
        protected override void _checkForUpdates()
        {
            throw new System.NotImplementedException("NO CHECKING HERE");
        }
    }
}
