using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ixtelin.Emily.Common;
using Ixtelin.Storage;
using Ixtelin.Tests.UpdateClient;
using Ixtelin.UpdateClient;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    [Collection("MainStorage")]
    public class UpdaterTests
    {
        /// <summary>
        /// The stand-in server offers an installer (run with its arguments) and a zip (extracted,
        /// its launch app run); the storage is the one the started program reads (XDG_DATA_HOME).
        /// </summary>
        internal static string AddModules(UpdateServerFixture server, string marker)
        {
            // The started program, given XDG_DATA_HOME, reads its storage from
            // xdg/Ixtelin/UpdateManager.
            Singleton<MainStorage>.Instance.DataRoot = Path.Combine(server.Root, "xdg", "Ixtelin", "UpdateManager");
            string setup = server.AddModule("Emily", "EmilySetup", "1.0.0", "EmilySetup.exe", "",
                "<Module><InstallerType>Executable</InstallerType><InstallerArguments>/quiet</InstallerArguments><InstallationPriority>1</InstallationPriority></Module>");
            // The installer is overwritten before any Check, since a file changed after the check
            // downloads as corrupt.
            UpdateManagerRun.TinyProgram(setup, marker);
            string extract = Path.Combine(server.Root, "extract");
            string zip = server.AddModule("Emily", "EmilyAssets", "1.0.0", "assets.zip", "",
                "<Module><InstallerType>Compressed</InstallerType><CompressedType>zip</CompressedType><CompressedExtractPath>" + extract +
                "</CompressedExtractPath><CompressedLaunchApp>launch.exe</CompressedLaunchApp><CompressedLaunchAppArguments>/fromzip</CompressedLaunchAppArguments>" +
                "<InstallationPriority>2</InstallationPriority></Module>");
            using (var archive = new ZipFile())
            {
                // Stored at the archive root, so launch.exe lands directly in the extract folder.
                archive.AddFile(UpdateManagerRun.TinyProgram(Path.Combine(server.Root, "launch.exe"), marker), "");
                archive.Save(zip);
            }
            return extract;
        }

        [Fact]
        public void UpdaterInstallsThePendingListAndRelaunchesTheCaller()
        {
            using (var server = new UpdateServerFixture())
            {
                string marker = Path.Combine(server.Root, "ran.txt");
                string extract = AddModules(server, marker);
                Assert.Equal(2, server.Check("Emily").Count);
                UpdaterWorkList pending = UpdaterWorkList.Current;
                pending.CallerToReload = UpdateManagerRun.TinyProgram(Path.Combine(server.Root, "caller.exe"), marker);
                pending.CallerToReloadArguments = new List<string> { "-launch" };
                // Assigning Current stores the edited list where the started program reads it.
                UpdaterWorkList.Current = pending;

                UpdateManagerRun.Start(server.Root, "-project Synapse -caption \"Emily updates\" -check-mutex", Path.Combine(server.Root, "xdg"));

                // Priority 1 runs before priority 2. The caller is then relaunched with
                // "-update_completed Success" before its own arguments.
                Assert.Equal(new[] { "/quiet", "/fromzip", "-update_completed Success -launch" }, UpdateManagerRun.WaitForLines(marker, 3));
                Assert.True(File.Exists(Path.Combine(extract, "launch.exe")));
                Assert.Contains("Caption changed to: [Emily updates]", File.ReadAllText(Path.Combine(server.Root, "Synapse.log")));

                // Nothing pending any more: the run ends without installing again.
                UpdateManagerRun.Start(server.Root, "-project Synapse", Path.Combine(server.Root, "xdg"));
                // Still three lines: the second run started nothing.
                Assert.Equal(3, File.ReadAllLines(marker).Length);
                Assert.Contains("ToDoList is empty", File.ReadAllText(Path.Combine(server.Root, "Synapse.log")));
            }
        }
    }
}
