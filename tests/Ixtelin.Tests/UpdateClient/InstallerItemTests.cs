using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Ixtelin.UpdateClient;
using Xunit;

namespace Ixtelin.Tests.UpdateClient
{
    [Collection("MainStorage")]
    public class InstallerItemTests
    {
        /// <summary>
        /// Picks the pending work item for one module name. Single throws unless the last check
        /// listed it exactly once.
        /// </summary>
        private static InstallerItem Item(UpdaterWorkList pending, string name, string folder)
        {
            return new InstallerItem(pending.WorkList.Single(w => w.UpdateItem.Name == name)) { DownloadFolder = folder };
        }

        [Fact]
        public void DownloadFetchesTheModuleFileWithProgress()
        {
            using (var server = new UpdateServerFixture())
            {
                // 200000 bytes, so the last progress event must report all of them.
                string content = new string('x', 200000);
                server.AddModule("Emily", "EmilyCore", "1.0", "core.exe", content);
                server.Check("Emily");
                InstallerItem item = Item(UpdaterWorkList.Current, "EmilyCore", Path.Combine(server.Root, "dl"));
                object tag = new object();
                var progress = new List<DownloadProgressEventArgs>();

                item.Download(tag, (s, e) => progress.Add(e));

                Assert.Equal(InstallerItemState.DownloadSucceeded, item.ItemState);
                Assert.Null(item.downloadException);
                // After a successful download, FileName points at the local copy in
                // DownloadFolder.
                Assert.Equal(Path.Combine(server.Root, "dl", "core.exe"), item.WorkItem.UpdateItem.FileName);
                Assert.Equal(content, File.ReadAllText(item.WorkItem.UpdateItem.FileName));
                // The tag given to Download is handed back in every progress event.
                Assert.All(progress, e => Assert.Same(tag, e.Tag));
                Assert.Equal(200000, progress.Last().BytesReceived);
            }
        }

        [Fact]
        public void DownloadReportsMissingAndCorruptFiles()
        {
            using (var server = new UpdateServerFixture())
            {
                string gone = server.AddModule("Emily", "Gone", "1.0", "gone.exe", "a");
                string changed = server.AddModule("Emily", "Changed", "1.0", "changed.exe", "b");
                server.Check("Emily");
                // The server copies change after the check: a deleted file gives a 404, and
                // changed content no longer matches what the check recorded.
                File.Delete(gone);
                File.WriteAllText(changed, "tampered");
                string folder = Path.Combine(server.Root, "dl");

                InstallerItem missing = Item(UpdaterWorkList.Current, "Gone", folder);
                missing.Download(null, null);
                Assert.Equal(InstallerItemState.DownloadFailedNotFound, missing.ItemState);
                var response = (HttpWebResponse)((WebException)missing.downloadException).Response;
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

                InstallerItem corrupt = Item(UpdaterWorkList.Current, "Changed", folder);
                corrupt.Download(null, null);
                Assert.Equal(InstallerItemState.DownloadCorrupted, corrupt.ItemState);
                // On corruption, FileName keeps the server's name and no file is left in the
                // download folder.
                Assert.Equal("changed.exe", corrupt.WorkItem.UpdateItem.FileName);
                Assert.False(File.Exists(Path.Combine(folder, "changed.exe")));
            }
        }
    }
}
