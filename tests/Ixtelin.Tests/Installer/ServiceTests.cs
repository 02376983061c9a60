using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ixtelin.Stubs;
using Ixtelin.WelmeVia;
using UpdateUtility;
using Xunit;

namespace Ixtelin.Tests.Installer
{
    /// <summary>
    /// These tests share one InstallerFixture. Some also touch process-wide environment variables
    /// and machine-wide folders, which they clear themselves.
    /// </summary>
    public class ServiceTests : IClassFixture<InstallerFixture>
    {
        private readonly InstallerFixture fixture;

        public ServiceTests(InstallerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void InstalledModulesAndDevicesAreRegisteredWithTheUpdateService()
        {
            string location = fixture.NewFolder("registered");
            File.WriteAllText(Path.Combine(location, "app.exe"), string.Empty);
            var primary = new SoftwareModuleWeb { ModuleId = "EmilyCore", Product = "Emily", Version = "1.2.0", DisplayVersion = "1.2", IsPrimaryModule = true, LaunchFilePath = "app.exe" };
            var optional = new SoftwareModuleWeb { ModuleId = "Extra", Product = "Emily", Version = "1.0.5", ModuleDependencies = new ModuleDependenciesList { "EmilyCore" } };
            var removed = new SoftwareModuleWeb { ModuleId = "Old", Product = "Emily", Version = "0.9" };
            var factory = new InstallItemFactory(InstallerFixture.Log, new ProcessStarter());
            var device = new Device { Vid = 0x1532, Pid = 0x84, DeviceName = "Mouse" };
            // Products.xml sits in the machine-wide application data folder, outside the fixture
            // root, so this test deletes it itself.
            string products = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixtelin", "Ixtelin Central", "Update", "Products.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(products));
            // Held exclusively and released after 1.5 s. Registration has to get past the locked
            // file instead of failing.
            var held = new FileStream(products, FileMode.Create, FileAccess.ReadWrite, FileShare.None); // the update service is writing it
            System.Threading.Tasks.Task.Delay(1500).ContinueWith(t => held.Dispose());

            // Port 0: the service takes a free port.
            using (var service = new UpdateService(0))
            {
                service.Start();
                // UpdateServiceInstalled reports the service present, so registration goes ahead
                // against the service's URL. primary and optional are installed items, removed is
                // an uninstalled one, and the endpoint comes from DiscoveryEndpointName.
                new ModuleRegistrationHelper(InstallerFixture.Log, new UpdateServiceInstalled(), new UpdateUtil(service.BaseUrl), new DefaultXmlSerializer(InstallerFixture.Log))
                    .RegisterInstalledModulesAndDevices(
                        new SoftwareModulesList { primary, optional, removed },
                        new Dictionary<Device, List<UpdateModule>> { { device, new List<UpdateModule>() } },
                        new List<IInstallItem> { factory.Create(null, location, primary), factory.Create(null, location, optional) },
                        new List<IInstallItem> { factory.Create(null, location, removed) },
                        new Dictionary<string, List<string>> { { "Emily", new List<string> { "EmilyCore", "Extra", "Old" } } },
                        location,
                        new InstallerConfiguration { DiscoveryEndpointName = "test" });
                // Deleted before the asserts, so a failing assert doesn't leave it behind.
                File.Delete(products);

                // The product's version is the primary module's 1.2.0, not Extra's 1.0.5.
                Assert.Equal("1.2.0", service.Products["Emily"]);
                Assert.Equal("1.2.0", service.Modules["Emily/EmilyCore"]);
                Assert.Equal("1.0.5", service.Modules["Emily/Extra"]);
                // Devices are keyed as decimal VID:PID: 0x1532 is 5426 and 0x84 is 132.
                Assert.Equal(new[] { "5426:132" }, service.Devices);
                // The launch path is app.exe resolved against location.
                Assert.Contains(service.Calls, c => c.Name == "SetLaunchDetails" && c.Values["path"] == Path.Combine(location, "app.exe"));
                Assert.Contains(service.Calls, c => c.Name == "RemoveModule" && c.Values["module"] == "Old");
                Assert.Contains(service.Calls, c => c.Name == "SetEndpoint" && c.Values["endpoint"] == "test");
            }
        }

        [Fact]
        public void CleanupListsTheInstallerFilesAndItsCleanerDeletesThem()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return; // there the cleaner really starts and would delete this test's own files
            }

            string appFolder = fixture.NewFolder("installerapp");
            string downloads = fixture.NewFolder("installerdownloads");
            string app = Path.Combine(appFolder, "DalveLio.exe");
            string download = Path.Combine(downloads, "Module", "setup.exe");
            File.WriteAllText(app, "app");
            Directory.CreateDirectory(Path.GetDirectoryName(download));
            File.WriteAllText(download, "setup");
            // The list and the cleaner are written straight into the temp folder, outside the
            // fixture root, so the test deletes both at the end.
            string list = Path.Combine(Path.GetTempPath(), "DalveLioFiles.xml");
            string cleaner = Path.Combine(Path.GetTempPath(), "DalveLioCleaner.exe");

            // The cleaner is started through cmd.exe, which this system doesn't have.
            Assert.Throws<Win32Exception>(() => new Cleaner(new InstallFilePathFactory(appFolder, downloads)).CleanUp());
            List<string> listed;
            using (Stream stream = File.OpenRead(list))
            {
                listed = (List<string>)new XmlSerializer(typeof(List<string>)).Deserialize(stream);
            }

            Assert.Contains(app, listed);
            Assert.Contains(download, listed);
            // The list also names the assembly holding Cleaner. For this reason the real list is
            // never handed to the cleaner below.
            Assert.Contains(new Uri(typeof(Cleaner).Assembly.CodeBase).LocalPath, listed);

            // What cmd.exe would start next: the extracted cleaner, on a list of only this test's files.
            string ownList = Path.Combine(appFolder, "..", "own-list.xml");
            // Placed in the fixture root, outside appFolder. The cleaner must delete the list file
            // as well.
            using (Stream stream = File.Create(ownList))
            {
                new XmlSerializer(typeof(List<string>)).Serialize(stream, new List<string> { app, download });
            }

            // The path is quoted in case it holds spaces. UseShellExecute false starts the program
            // directly.
            var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(cleaner, "\"" + ownList + "\"") { UseShellExecute = false });
            Assert.True(process.WaitForExit(30000));
            Assert.Equal(0, process.ExitCode);
            Assert.False(File.Exists(app));
            // Deleting setup.exe also removes its now-empty Module folder.
            Assert.False(Directory.Exists(Path.GetDirectoryName(download)));
            Assert.False(File.Exists(ownList));
            File.Delete(list);
            File.Delete(cleaner);
        }

        [Fact]
        public void AnalyticsEventAndCrossPromotionBatchReachTheStream()
        {
            // A free port. The two environment variables below point the client at this server.
            using (var server = new AnalyticsServer(0))
            {
                server.Start();
                // These variables are process-wide, so the finally clears them whatever the
                // outcome.
                Environment.SetEnvironmentVariable("IXTELIN_BigDataCredentialUrl", server.CredentialUrl);
                Environment.SetEnvironmentVariable("IXTELIN_KinesisServiceUrl", server.StreamUrl);
                try
                {
                    var client = new KinesisBigDataClient("9.9.9");
                    // Wait(30000) returns after at most 30 s without failing. The record count
                    // below is what fails.
                    client.SendDataAsync(0, "Install", "Finished", "Manual", 1, new Dictionary<string, object> { { "Module", "EmilyCore" } }).Wait(30000);
                    var batch = new KinesisCrossPromData();
                    // "{IXTELIN WOLF,Cortex}" comes out as the Promoted array ["Ixtelin
                    // Wolf","Cortex"] in record 1.
                    batch.DataItems.Enqueue(KinesisDataItem.ToKinesisDataItem(new CrossPromData { CurProductName = "Emily", PromProductName = "{IXTELIN WOLF,Cortex}", PromType = "Applist", PromVStage = "DownloadStart" }, false));
                    batch.DataItems.Enqueue(KinesisDataItem.ToKinesisDataItem(new CrossPromData { CurProductName = "Emily", PromType = "Direct", PromVStage = "InstallDone" }, true));
                    client.SendDataAsync(batch).Wait(30000);
                    client.SendDataAsync(KinesisDataItem.ToKinesisDataItem(new CrossPromData { CurProductName = "Emily", PromType = "Applist", PromVStage = "ProductShown" }, true)).Wait(30000);
                    client.SendDatasAsync(new Queue<IxtelinBigDataEvent>(new[] { new IxtelinBigDataEvent("Uninstall", "Done", null, 0) })).Wait(30000);

                    // Five records in send order: the event, the two batch items, the single item
                    // and the queued event.
                    Assert.True(server.WaitForRecords(5, 10000));
                    Assert.Contains("\"EventCategory\":\"Install\"", server.Records[0].Data);
                    Assert.Contains("\"AppVersion\":\"9.9.9\"", server.Records[0].Data);
                    Assert.Contains("\"Promoted\":[\"Ixtelin Wolf\",\"Cortex\"]", server.Records[1].Data);
                    Assert.Contains("\"EventCategory\":\"Install\"", server.Records[2].Data);
                    Assert.Contains("\"EventLabel\":\"" + LaunchSource.LaunchFromWUD + "\"", server.Records[3].Data);
                    Assert.Equal("RZR_0000000000000000000000000000", server.Records[4].PartitionKey);
                    Assert.Equal("lwi_unauth_prod", server.Records[0].StreamName);
                    Assert.Equal("YOUR_PROD_API_KEY", server.CredentialRequests[0]["apiKey"].ToString());
                    // The default provider is not public, so it is created by reflection with
                    // nonPublic set to true.
                    var provider = (IIxtelinBigDataCredentialProvider)Activator.CreateInstance(typeof(KinesisBigDataClient).Assembly.GetType("Ixtelin.WelmeVia.DefaultBigDataCredentialProvider"), true);
                    Assert.NotNull(provider.GetCredentialAsync(false, "RZR_1", "user-token", System.Threading.CancellationToken.None).Result.AccessKeyId);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("IXTELIN_BigDataCredentialUrl", null);
                    Environment.SetEnvironmentVariable("IXTELIN_KinesisServiceUrl", null);
                }
            }
        }

        [Fact]
        public void SettingsRoundTripPlain()
        {
            string path = Path.Combine(fixture.NewFolder("settings"), "InstalledSoftwareModules.xml");
            // Two module subtypes in one list, so the read must restore each one's own type.
            var modules = new SoftwareModulesList { new SoftwareModuleWeb { ModuleId = "EmilyCore", Version = "1.2.0", ErrorMappings = new ErrorMappings { { 1602, InstallerErrorCodes.UserCanceled } } }, new SoftwareModuleLocal { ModuleId = "Local" } };
            var serializer = new DataContractXmlSerializer(InstallerFixture.Log);

            serializer.Serialize(modules, path);
            SoftwareModulesList read = serializer.DeserializePath<SoftwareModulesList>(path);

            Assert.Equal(new[] { "EmilyCore", "Local" }, read.Select(m => m.ModuleId));
            Assert.IsType<SoftwareModuleLocal>(read[1]);
            Assert.Equal(InstallerErrorCodes.UserCanceled, read[0].ConvertInstallErrorCode(1602));
        }

        [Fact]
        public void SettingsRoundTripEncrypted()
        {
            string path = Path.Combine(fixture.NewFolder("crypto"), "InstalledSoftwareModules.xml");
            var modules = new SoftwareModulesList { new SoftwareModuleWeb { ModuleId = "SecretModule" } };
            // A 32-byte key and a 16-byte IV, base64-encoded, which the serializer reads from the
            // environment.
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataKey", Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray()));
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataIV", Convert.ToBase64String(Enumerable.Range(100, 16).Select(i => (byte)i).ToArray()));
            try
            {
                var serializer = new CryptoDataContractXmlSerializer(InstallerFixture.Log);
                serializer.Serialize(modules, path);
                SoftwareModulesList read = serializer.DeserializePath<SoftwareModulesList>(path);

                // The file must not contain the module id in plain text.
                Assert.DoesNotContain("SecretModule", File.ReadAllText(path));
                Assert.Equal("SecretModule", read.Single().ModuleId);
                // The string overloads must round-trip without a file too.
                Assert.Equal("SecretModule", serializer.DeserializeString<SoftwareModulesList>(serializer.Serialize(modules)).Single().ModuleId);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IXTELIN_InstallerDataKey", null);
                Environment.SetEnvironmentVariable("IXTELIN_InstallerDataIV", null);
            }
        }

        [Fact]
        public void ServerSerializerReadsItsOwnString()
        {
            var serializer = new DefaultXmlSerializer(InstallerFixture.Log);

            string xml = serializer.Serialize(new PlatformRoot(new Ixtelin.WelmeVia.Platform("WINDOWS") { OSVer = "10" }));
            PlatformRoot read = serializer.DeserializeString<PlatformRoot>(xml);

            Assert.StartsWith("<?xml", xml);
            Assert.Equal("10", read.Platform.OSVer);

            // Each read reuses the serializer, not new generated code.
            string path = Path.Combine(fixture.NewFolder("platform"), "platform.xml");
            File.WriteAllText(path, xml);
            // 30 loops make 90 reads. At most 30 new assemblies shows that generated serializer
            // code isn't built once per read.
            int assemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
            for (int i = 0; i < 30; i++)
            {
                serializer.DeserializeString<PlatformRoot>(xml);
                serializer.DeserializeBytes<PlatformRoot>(System.Text.Encoding.UTF8.GetBytes(xml));
                serializer.DeserializePath<PlatformRoot>(path);
            }
            Assert.InRange(AppDomain.CurrentDomain.GetAssemblies().Length - assemblies, 0, 30);
        }
    }
}
