using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ixtelin.Tests.UpdateClient;
using Ixtelin.UpdateClient;
using Ixtelin.UpdateManager;
using OfficeOpenXml;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    [Collection("MainStorage")]
    public class InstallerManifestTests
    {
        [Fact]
        public void ManifestModeChecksForUpdatesAndGoesOnAsTheInstaller()
        {
            using (var server = new UpdateServerFixture())
            {
                string marker = Path.Combine(server.Root, "ran.txt");
                // An installer run with /quiet at priority 1 and a zip at priority 2, both writing
                // to the marker.
                UpdaterTests.AddModules(server, marker);
                // The manifest names the icon relative to the folder the installer runs in.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ixtelin_Application.ico"), Path.Combine(server.Root, "Setup.ico"));
                // DevicePID 1537 is 0x601, the pid in the device module's VID_PID_List.
                File.WriteAllText(Path.Combine(server.Root, "InstallerManifest.xml"),
                    "<InstallerManifest><SilentMode>true</SilentMode><Project>Synapse</Project><ProgramIcon>Setup.ico</ProgramIcon>" +
                    "<LogName>Installer_Emily</LogName><LocalizerKey>Synapse</LocalizerKey><MessageFile>Messages.xlsx</MessageFile>" +
                    "<Products><ManifestProduct><InstallIxtelinDevices>false</InstallIxtelinDevices><ProductName>Emily</ProductName></ManifestProduct></Products>" +
                    "<Devices><ManifestDevice><DevicePID>1537</DevicePID></ManifestDevice></Devices></InstallerManifest>");
                // Row 1 holds language codes and column A holds keys. lblTitle becomes the caption
                // checked in the log.
                using (var package = new ExcelPackage(new FileInfo(Path.Combine(server.Root, "Messages.xlsx"))))
                {
                    ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Messages");
                    sheet.Cells["B1"].Value = "ENG";
                    sheet.Cells["A2"].Value = "lblTitle";
                    sheet.Cells["B2"].Value = "Emily Setup";
                    sheet.Cells["A3"].Value = "CycleText";
                    sheet.Cells["B3"].Value = "Installing Emily";
                    package.Save();
                }
                // The configurator the installer reloads: Program Files is "" under Mono, so its
                // path is relative to the current folder.
                string synapse = Path.Combine(server.Root, "Ixtelin", "Synapse");
                Directory.CreateDirectory(synapse);
                UpdateManagerRun.TinyProgram(Path.Combine(synapse, "RzSynapse.exe"), marker);

                // Started with no arguments in the folder holding InstallerManifest.xml. The xdg
                // folder is where AddModules put the storage.
                UpdateManagerRun.Start(server.Root, "", Path.Combine(server.Root, "xdg"));

                // Installer, then zip, then the configurator reloaded with "-update_completed
                // Success" ahead of "-launch".
                Assert.Equal(new[] { "/quiet", "/fromzip", "-update_completed Success -launch" }, UpdateManagerRun.WaitForLines(marker, 3));
                Assert.Contains("Caption changed to: [Emily Setup]", File.ReadAllText(Path.Combine(server.Root, "Synapse.log")));
            }
        }

        [Fact]
        public void ManifestOfAnotherProjectChecksForUpdatesFromTheYesButton()
        {
            using (var server = new UpdateServerFixture())
            {
                server.AddModule("Emily", "EmilySetup", "1.0.0", "EmilySetup.exe", "setup");
                string icon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ixtelin_Application.ico");
                string manifestFile = Path.Combine(server.Root, "InstallerManifest.xml");
                File.WriteAllText(manifestFile,
                    "<InstallerManifest><SilentMode>false</SilentMode><Project>SETUP_FACTORY</Project><ProgramIcon>" + icon + "</ProgramIcon>" +
                    "<LogName>Installer_Test</LogName><LocalizerKey>Synapse</LocalizerKey><MessageFile>none.xlsx</MessageFile>" +
                    "<Products><ManifestProduct><InstallIxtelinDevices>false</InstallIxtelinDevices><ProductName>Emily</ProductName></ManifestProduct></Products>" +
                    "<Devices /></InstallerManifest>");
                // SilentMode is false, so Execute asks through RzRestartWindow.
                InstallerManifest manifest = InstallerManifest.Load(manifestFile);

                // The user presses Yes once the dialog shows; after 10 s it is closed, which fails the test.
                int ticks = 0;
                // A WinForms timer ticks on this thread, so it only fires while the dialog inside
                // Execute pumps messages.
                var user = new Timer { Interval = 200 };
                user.Tick += (s, e) =>
                {
                    RzRestartWindow dialog = Application.OpenForms.OfType<RzRestartWindow>().FirstOrDefault(f => f.Visible);
                    // Clicks Yes only on the first tick that finds a dialog. 50 ticks of 200 ms is
                    // the 10 s limit.
                    if (dialog != null && ticks++ == 0)
                        dialog.btnYes.PerformClick();
                    else if (dialog != null && ticks > 50)
                        dialog.Close();
                };
                user.Start();
                bool updating = manifest.Execute();
                user.Stop();

                Assert.True(updating);
                // The first argument is skipped; the rest must pass the manifest's project.
                Assert.Equal(new[] { "-project", "SETUP_FACTORY" }, manifest.UpdaterArguments.Skip(1));

                // With the server down the dialog tells of the failure, not "up to date"; the user quits.
                Environment.SetEnvironmentVariable(RzUpdate.ServerUrlVariable, "http://127.0.0.1:1/update");
                string shown = null;
                ticks = 0;
                // The first handler is still attached, and with ticks reset it presses Yes on the
                // first dialog again.
                user.Tick += (s, e) =>
                {
                    // none.xlsx is never written, so labels show their keys in question marks.
                    RzRestartWindow dialog = Application.OpenForms.OfType<RzRestartWindow>().FirstOrDefault(f => f.Visible && f.btnNo.Text == "?btnQUIT?");
                    if (dialog != null)
                    {
                        shown = dialog.lblDescription.Text;
                        dialog.Close();
                    }
                };
                user.Start();
                // Execute returns false when the check cannot reach the server.
                Assert.False(manifest.Execute());
                user.Stop();
                Assert.Equal("?lblNetworkDown?", shown);
            }
        }
    }
}
