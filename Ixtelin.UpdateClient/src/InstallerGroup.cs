using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtelin.UpdateClient
{
    /// <summary>
    /// A list of items of one project, downloaded into one folder (%TEMP%\RzUpdater\&lt;project&gt;).
    /// </summary>
    public abstract class InstallerGroup
    {
        protected InstallerGroup(string project)
        {
            DownloadFolder = Path.Combine(Path.GetTempPath(), "RzUpdater", project ?? "");
            Items = new List<InstallerItem>();
        }

        public string DownloadFolder { get; private set; }

        public List<InstallerItem> Items { get; private set; }

        public void AddWorkItem(InstallerItem item)
        {
            item.DownloadFolder = DownloadFolder;
            Items.Add(item);
        }

        /// <summary>True when every item is in the given state.</summary>
        public bool AllItems(InstallerItemState state)
        {
            return Items.All(i => i.ItemState == state);
        }

        protected abstract void _checkForUpdates();
    }
}
