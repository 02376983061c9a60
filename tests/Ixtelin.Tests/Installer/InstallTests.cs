using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ixtelin.WelmeVia;
using Microsoft.Win32;
using UpdateUtility;
using Xunit;

namespace Ixtelin.Tests.Installer
{
    /// <summary>
    /// All tests in this class share one InstallerFixture: one temp root and one running server.
    /// Each test therefore takes its own folders from NewFolder so their files never collide.
    /// </summary>
    public class InstallTests : IClassFixture<InstallerFixture>
    {
        /// <summary>
        /// Each test writes below its own subkey of this root under HKEY_CURRENT_USER.
        /// </summary>
        private const string RegistryRoot = @"HKEY_CURRENT_USER\Software\IxtelinInstallerTests";

        private readonly InstallerFixture fixture;

        public InstallTests(InstallerFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The program is expected beside the test assembly. Tests package, copy or launch this one
        /// file and read the installed.txt it writes.
        /// </summary>
        private static string InstallerExe => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModuleInstaller.exe");

        [Fact]
        public void DriverZipIsExtractedAndItsInstallerRun()
        {
            // null: this package carries no exitcode.txt.
            string zip = DriverZip(null);
            // "x" does not exist yet, so the install itself has to create the extract folder.
            string extractTo = Path.Combine(fixture.NewFolder("drivers"), "x");
            var module = new SoftwareModuleWebDrivers(new UpdateModule { Name = "MouseDriver", IsCompressed = true, CompressedExtractPath = extractTo, CompressedLaunchApp = "ModuleInstaller.exe", CompressedLaunchAppArguments = "/quiet" }) { SizeBytes = new FileInfo(zip).Length };
            // The factory chooses the item type from the file and the module. Here it is a
            // compressed driver, to be extracted before its program is run.
            IInstallItem item = new InstallItemFactory(InstallerFixture.Log, new ProcessStarter()).Create(zip, fixture.Root, module);
            InstallationStatusEventArgs finished = null;
            // The outcome arrives only through this event, so the handler is attached before
            // Install and Wait polls until it has run.
            item.InstallationFinishedEvent += (s, e) => finished = e;

            item.Install(false, true, true);
            InstallerFixture.Wait(() => finished);

            Assert.True(finished.InstallationCompleted, finished.ErrorMessage);
            // The launched program writes its arguments: the configured "/quiet" followed by the
            // /ISLASTMODULE switch the item adds for this call.
            Assert.Equal("/quiet /ISLASTMODULE=True", File.ReadAllText(Path.Combine(extractTo, "installed.txt")).Trim());
            // Progress is a percentage, compared to 3 decimal places.
            Assert.Equal(100, item.InstallProgress, 3);
            Assert.True(module.IsModuleInstalled());
        }

        [Fact]
        public void DriverInstallerExitCodesAreMapped()
        {
            // First argument: the exit code the packaged program gives. Second: the module's
            // RebootExitCodes.
            InstallationStatusEventArgs reboot = RunDriver("5", "5");
            // 7 is not in the reboot list "5", so it counts as a failure.
            InstallationStatusEventArgs failure = RunDriver("7", "5");

            // A reboot exit code still counts as a completed install, reported as RestartRequired.
            Assert.True(reboot.InstallationCompleted);
            Assert.Equal(InstallerErrorCodes.RestartRequired, reboot.ErrorCode);
            Assert.False(failure.InstallationCompleted);
            Assert.Equal(InstallerErrorCodes.InstallErrorUnknownError, failure.ErrorCode);
            // The failure message names the program that returned the code.
            Assert.Contains("ModuleInstaller.exe", failure.ErrorMessage);
        }

        [Fact]
        public void UnsignedInstallerIsNeverRun()
        {
            string folder = fixture.NewFolder("unsigned");
            string installer = Path.Combine(folder, "ModuleInstaller.exe");
            File.Copy(InstallerExe, installer);
            // A primary module with no version key, launch path or uninstall path.
            var module = new SoftwareModuleWeb { ModuleId = "App", IsPrimaryModule = true, CurrentVersionRegistryKey = null, LaunchFilePath = null, UninstallFilePath = null };
            IInstallItem item = new InstallItemFactory(InstallerFixture.Log, new ProcessStarter()).Create(installer, folder, module);
            InstallationStatusEventArgs finished = null;
            item.InstallationFinishedEvent += (s, e) => finished = e;

            item.Install(false, false, false);
            InstallerFixture.Wait(() => finished);

            // A plain executable for this module yields a CombinedInstallItem.
            Assert.IsType<CombinedInstallItem>(item);
            Assert.False(finished.InstallationCompleted);
            Assert.Equal(InstallerErrorCodes.InstallErrorInvalildSignature, finished.ErrorCode);
            Assert.True(item.HasInstallError);
            // No installed.txt shows the program never started, not merely that it failed.
            Assert.False(File.Exists(Path.Combine(folder, "installed.txt")));
        }

        [Fact]
        public void ModuleWithoutInstallerFileIsRecordedAsInstalledAndUninstalled()
        {
            string key = RegistryRoot + @"\NoFile";
            // With no installer file and no uninstall path, install and uninstall only write and
            // clear the version kept under key/Version, as the asserts check.
            var module = new SoftwareModuleWeb { ModuleId = "NoFile", Version = "2.1.0", CurrentVersionRegistryKey = key, CurrentVersionRegistryValue = "Version", UninstallFilePath = null, UninstallFilePathRegistryKey = null };
            var item = new InstallItem(null, fixture.Root, module, InstallerFixture.Log, new ProcessStarter());
            InstallationStatusEventArgs installed = null;
            UninstallationStatusEventArgs uninstalled = null;
            item.InstallationFinishedEvent += (s, e) => installed = e;
            item.UninstallationFinishedEvent += (s, e) => uninstalled = e;

            item.Install(false, false, false);
            InstallerFixture.Wait(() => installed);
            // Read between install and uninstall, because the asserts run only after both.
            string versionAfterInstall = module.GetInstalledVersion();
            // Once 2.1.0 is recorded, the module's own 2.1.0 no longer counts as newer.
            bool newerAfterInstall = module.IsServerVersionNewer();
            item.Uninstall(false, false);
            InstallerFixture.Wait(() => uninstalled);

            Assert.True(installed.InstallationCompleted);
            Assert.Equal("2.1.0", versionAfterInstall);
            Assert.False(newerAfterInstall);
            Assert.True(uninstalled.UninstallationCompleted);
            Assert.Null(module.GetInstalledVersion());
        }

        [Fact]
        public void UninstallStringIsReadFromTheRegistryAndItsUninstallerChecked()
        {
            string folder = fixture.NewFolder("uninstall");
            string uninstaller = Path.Combine(folder, "ModuleInstaller.exe");
            File.Copy(InstallerExe, uninstaller);
            string key = RegistryRoot + @"\Uninstall";
            // The path is quoted and the arguments follow it, so the item has to split program
            // from arguments.
            Registry.SetValue(key, "UninstallString", "\"" + uninstaller + "\" /S /remove");
            // UninstallFilePath is null, so the uninstaller can come only from this registry
            // value.
            var module = new SoftwareModuleWeb { ModuleId = "Removable", UninstallFilePath = null, UninstallParameters = null, UninstallFilePathRegistryKey = key, UninstallFilePathRegistryValue = "UninstallString" };
            var item = new InstallItem(null, folder, module, InstallerFixture.Log, new ProcessStarter());
            UninstallationStatusEventArgs finished = null;
            item.UninstallationFinishedEvent += (s, e) => finished = e;
            // Same key, different value; only msi reads it.
            Registry.SetValue(key, "MsiString", "MsiExec.exe /I{6F330B47-2577-43AD-9095-1861BA25889B}");
            // UninstallCommand shows the resolved program and arguments without running anything.
            var msi = new UninstallCommand(new SoftwareModuleWeb { ModuleId = "Msi", UninstallFilePath = null, UninstallParameters = null, UninstallFilePathRegistryKey = key, UninstallFilePathRegistryValue = "MsiString" });

            item.Uninstall(false, false);
            InstallerFixture.Wait(() => finished);

            // Under Mono no file passes WinVerifyTrust: the uninstaller named by the registry is refused.
            Assert.False(finished.UninstallationCompleted);
            Assert.Equal(InstallerErrorCodes.UninstallErrorInvalildSignature, finished.ErrorCode);
            // The refusal names the path taken from the registry.
            Assert.Contains(uninstaller, finished.ErrorMessage);
            Assert.False(File.Exists(Path.Combine(folder, "installed.txt")));
            // An MSI uninstall string becomes a silent remove.
            Assert.Equal("MsiExec.exe", msi.Program);
            // "/I" is turned into "/X" and "/qn" is appended.
            Assert.Equal("/X{6F330B47-2577-43AD-9095-1861BA25889B} /qn", msi.Arguments);
        }

        [Fact]
        public void InstalledAppIsLaunchedWithItsParameters()
        {
            // The folder name holds a space and braces, and the launch path must carry them
            // through unchanged.
            string location = Path.Combine(fixture.NewFolder("launch"), "App {1}");
            Directory.CreateDirectory(location);
            File.Copy(InstallerExe, Path.Combine(location, "ModuleInstaller.exe"));
            // %INSTALL_LOCATION% is replaced by the item's folder, location.
            var module = new SoftwareModuleWeb { ModuleId = "App", LaunchFilePath = "%INSTALL_LOCATION%/ModuleInstaller.exe", LaunchFileParameters = "--from-installer" };
            var item = new InstallItem(null, location, module, InstallerFixture.Log, new ProcessStarter());
            string noted = Path.Combine(location, "installed.txt");

            // True because the resolved file was just copied into location.
            Assert.True(item.CanLaunch());
            item.Launch();
            // The file must be non-empty, not merely present, because the program may have created
            // it but not written it yet.
            string launchedWith = InstallerFixture.Wait(() => File.Exists(noted) && new FileInfo(noted).Length > 0 ? File.ReadAllText(noted) : null);

            Assert.Equal("--from-installer", launchedWith.Trim());
        }

        [Fact]
        public void RowStateFollowsDownloadAndInstall()
        {
            // The fixture's server serves these bytes so the row goes through a real download.
            byte[] content = File.ReadAllBytes(DriverZip(null));
            fixture.AddModule("Rows", "Driver", "1.0", "driver.zip", content);
            string extractTo = Path.Combine(fixture.NewFolder("row"), "x");
            var module = new SoftwareModuleWebDrivers(new UpdateModule { Name = "Driver", IsCompressed = true, CompressedExtractPath = extractTo, CompressedLaunchApp = "ModuleInstaller.exe" })
            {
                ModuleId = "Driver",
                SourceUrl = fixture.FileUrl("Rows", "Driver", "1.0", "driver.zip"),
                Md5Hash = null,
                SizeBytes = content.Length
            };
            string destination = Path.Combine(fixture.NewFolder("rowdl"), "driver.zip");
            IDownloadItem download = new DownloadItemFactory(new Hashers(InstallerFixture.Log), InstallerFixture.Log).Create(module, destination);
            IInstallItem install = new InstallItemFactory(InstallerFixture.Log, new ProcessStarter()).Create(destination, fixture.Root, module);
            // The row watches both the download item and the install item.
            IModuleInstallViewModel row = new ModuleInstallViewModelFactory().Create(download, install, module);
            bool waitingAtStart = row.IsWaitingVisible;
            var downloadStates = new List<bool>();
            DownloadStatusEventArgs downloaded = null;
            InstallationStatusEventArgs installed = null;
            // Records the row state when the download starts. Exactly one entry, true, is
            // expected.
            download.DownloadStartedEvent += (s, e) => downloadStates.Add(row.IsDownloadStatusVisible);
            download.DownloadFinishedEvent += (s, e) => downloaded = e;
            install.InstallationFinishedEvent += (s, e) => installed = e;

            download.Start(false);
            InstallerFixture.Wait(() => downloaded);
            // Between the end of the download and the start of the install, the row still shows
            // waiting.
            bool waitingAfterDownload = row.IsWaitingVisible;
            install.Install(false, false, false);
            InstallerFixture.Wait(() => installed);

            Assert.True(waitingAtStart);
            Assert.Equal(new[] { true }, downloadStates);
            Assert.True(downloaded.DownloadCompleted, downloaded.ErrorMessage);
            Assert.True(waitingAfterDownload);
            Assert.True(installed.InstallationCompleted, installed.ErrorMessage);
            Assert.True(row.IsSuccessfulVisible);
            Assert.False(row.IsErrorVisible);
            Assert.Equal(Ixtelin.WelmeVia.Resources.Strings.InstallCompletedSuccessfullyMessage, row.StatusMessage);
        }

        /// <summary>
        /// Runs a packaged program exiting with exitCode against a module that treats rebootCodes
        /// as reboot codes, and returns the finished event. Putting the exit code in the module
        /// name keeps each run's module distinct.
        /// </summary>
        private InstallationStatusEventArgs RunDriver(string exitCode, string rebootCodes)
        {
            string zip = DriverZip(exitCode);
            string extractTo = Path.Combine(fixture.NewFolder("codes"), "x");
            var module = new SoftwareModuleWebDrivers(new UpdateModule { Name = "Driver" + exitCode, IsCompressed = true, CompressedExtractPath = extractTo, CompressedLaunchApp = "ModuleInstaller.exe", RebootExitCodes = rebootCodes });
            IInstallItem item = new InstallItemFactory(InstallerFixture.Log, new ProcessStarter()).Create(zip, fixture.Root, module);
            InstallationStatusEventArgs finished = null;
            item.InstallationFinishedEvent += (s, e) => finished = e;
            item.Install(false, false, false);
            return InstallerFixture.Wait(() => finished);
        }

        /// <summary>The uninstall command an item resolves.</summary>
        private sealed class UninstallCommand : InstallItem
        {
            /// <summary>
            /// With no file and no folder, only the module's uninstall settings are resolved.
            /// </summary>
            public UninstallCommand(ISoftwareModule module)
                : base(null, null, module, InstallerFixture.Log, new ProcessStarter())
            {
            }

            public string Program => UninstallFilePath;
            public string Arguments => UninstallArguments;
        }

        /// <summary>A driver package: the installer stand-in, and the exit code it is to give.</summary>
        private string DriverZip(string exitCode)
        {
            // Each package gets its own folder, so repeated calls never overwrite an earlier
            // driver.zip.
            string zip = Path.Combine(fixture.NewFolder("zip"), "driver.zip");
            using (var file = new ZipFile())
            {
                // string.Empty places the program at the zip root, where CompressedLaunchApp finds
                // it after extraction.
                file.AddFile(InstallerExe, string.Empty);
                if (exitCode != null)
                {
                    // The packaged program reads this entry to choose its exit code.
                    file.AddEntry("exitcode.txt", exitCode);
                }

                file.Save(zip);
            }

            return zip;
        }
    }
}
