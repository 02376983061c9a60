using System.IO;
using System.Linq;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin.UpdateClient;
using Xunit;

namespace Ixtelin.Tests.UpdateClient
{
    [Collection("MainStorage")]
    public class RzUpdateTests
    {
        [Fact]
        public void CheckListsNewModulesAndUpdatesAndSkipsInstalledOnes()
        {
            using (var server = new UpdateServerFixture())
            {
                server.AddModule("Emily", "EmilyCore", "1.9", "core.exe", "one");
                server.AddModule("Emily", "EmilyTools", "2.0", "tools.zip", "two");
                // Listed only because its VID_PID_List holds pid 0601, the 0x601 passed to Check.
                server.AddModule("Devices", "MouseFw", "3.0", "fw.bin", "fw", "<Module><VID_PID_List>1234:0601</VID_PID_List></Module>");
                // Group Other is never asked for, so it is never listed.
                server.AddModule("Other", "NotAsked", "1.0", "x.exe", "x");

                RzUpdateList first = server.Check("Emily", 0x601);
                Assert.Equal(new[] { "EmilyCore", "EmilyTools", "MouseFw" }, first.Select(m => m.Name).OrderBy(n => n));

                // the -project run reads the pending list from storage
                Singleton<MainStorage>.Instance.Initialize(Storage_Project.Synapse);
                UpdaterWorkList pending = UpdaterWorkList.Current;
                // Each module new to this machine becomes an ADD_EXT item.
                Assert.Equal(3, pending.UpdatesRequired);
                Assert.All(pending.WorkList, w => Assert.Equal(UpdaterWorkAction.ADD_EXT, w.UpdateAction));
                UpdaterWorkItem core = pending.WorkList.Single(w => w.UpdateItem.Name == "EmilyCore");
                // FileSize is the length of "one": 3 bytes.
                Assert.Equal(3, core.UpdateItem.FileSize);
                // The caller to reload is the test process itself.
                Assert.Equal(Util.GetProcessExeName(), pending.CallerToReload);

                foreach (UpdaterWorkItem item in pending.WorkList.Where(w => w.UpdateItem.Name != "MouseFw"))
                {
                    item.UpdateResult = UpdaterWorkResult.Success;
                    pending.ItemCompleted(item);
                }
                // One failed item is enough to make the overall result Failure.
                pending.WorkList.Single(w => w.UpdateItem.Name == "MouseFw").UpdateResult = UpdaterWorkResult.InstallationFailed;
                pending.InstallationCompleted();
                Assert.Equal(UpdaterOverallResult.Failure, UpdaterWorkList.Current.UpdateResult);

                // Once installation has completed, reloading storage finds no pending work.
                Singleton<MainStorage>.Instance.Initialize(Storage_Project.Synapse);
                Assert.Empty(UpdaterWorkList.Current.WorkList);

                // "1.10" must rank above "1.9", so versions compare by number, not as text.
                server.AddModule("Emily", "EmilyCore", "1.10", "core.exe", "newer");
                RzUpdateList second = server.Check("Emily", 0x601);
                // EmilyTools installed fine and is skipped. MouseFw failed, so it is offered
                // again.
                Assert.Equal(new[] { "EmilyCore 1.10", "MouseFw 3.0" }, second.Select(m => m.Name + " " + m.Version).OrderBy(n => n));
                Assert.Equal(UpdaterWorkAction.TPC_UPDATE_EXT, UpdaterWorkList.Current.WorkList.Single(w => w.UpdateItem.Name == "EmilyCore").UpdateAction);
            }
        }

        [Fact]
        public void CheckWithNothingNewLeavesNoPendingWork()
        {
            using (var server = new UpdateServerFixture())
            {
                // Even with AlwaysExecute, a module already installed at this version is not
                // listed again.
                server.AddModule("Emily", "EmilyCore", "1.0", "core.exe", "one", "<Module><AlwaysExecute>true</AlwaysExecute></Module>");
                UpdaterWorkList pending = UpdaterWorkList.Current;
                pending.WorkList.Add(new UpdaterWorkItem { UpdateItem = new IxtelinUpdate { Name = "EmilyCore", Version = "1.0" }, UpdateResult = UpdaterWorkResult.Success });
                pending.ItemCompleted(pending.WorkList[0]);
                // Clears the pending list, so only the check could refill it.
                UpdaterWorkList.DiscardPendingUpdates();

                Assert.Empty(server.Check("Emily"));
                Assert.Empty(UpdaterWorkList.Current.WorkList);
            }
        }

        [Fact]
        public void CheckWithoutServerFails()
        {
            using (var server = new UpdateServerFixture())
            {
                // With nothing listening, CheckForUpdates returns false and gives back an empty
                // list, not null.
                server.Server.Dispose();
                RzUpdateList list = null;
                Assert.False(Singleton<RzUpdate>.Instance.CheckForUpdates(ref list));
                Assert.Empty(list);
            }
        }
    }
}
