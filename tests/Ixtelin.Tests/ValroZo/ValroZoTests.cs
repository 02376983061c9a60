using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ixtelin.WelmeVia;
using log4net;
using Xunit;
using static Ixtelin.ValroZo.ValroZo;

namespace Ixtelin.Tests.ValroZoEntryPoints
{
    /// <summary>
    /// ValroZo keeps the install folder in a static field and the encrypted list's key comes from
    /// process-wide settings, so these tests run alone.
    /// </summary>
    [CollectionDefinition("ValroZo", DisableParallelization = true)]
    public class ValroZoCollection
    {
    }

    [Collection("ValroZo")]
    public class ValroZoTests : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ValroZoTests));
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ixtelin-valrozo-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Saved values are restored in Dispose. A null restores by removing the variable.
        /// </summary>
        private readonly string savedKey = Environment.GetEnvironmentVariable("IXTELIN_InstallerDataKey");
        private readonly string savedIV = Environment.GetEnvironmentVariable("IXTELIN_InstallerDataIV");

        public ValroZoTests()
        {
            Directory.CreateDirectory(folder);
            // A fixed key of bytes 1..32 and an IV of bytes 100..115, so the saved list can be
            // decrypted below.
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataKey", Convert.ToBase64String(Enumerable.Range(1, 32).Select(i => (byte)i).ToArray()));
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataIV", Convert.ToBase64String(Enumerable.Range(100, 16).Select(i => (byte)i).ToArray()));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataKey", savedKey);
            Environment.SetEnvironmentVariable("IXTELIN_InstallerDataIV", savedIV);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InstalledModulesAreConvertedAndSavedEncrypted()
        {
            // The mappings are escaped XML inside ErrorCodeMappings. Code 5 appears twice and the
            // first mapping, AccessDenied, is the one kept.
            string mappings = "&lt;ErrorMapping&gt;&lt;ErrorCode&gt;5&lt;/ErrorCode&gt;&lt;ErrorTypeEnum&gt;InstallErrorAccessDenied&lt;/ErrorTypeEnum&gt;&lt;/ErrorMapping&gt;"
                + "&lt;ErrorMapping&gt;&lt;ErrorCode&gt;5&lt;/ErrorCode&gt;&lt;ErrorTypeEnum&gt;UserCanceled&lt;/ErrorTypeEnum&gt;&lt;/ErrorMapping&gt;";
            // "high" is not a number, so Plugin's priority becomes 32767.
            string first = Manifest("first.xml",
                "<Name>Core</Name><IsProductPrimaryModule>true</IsProductPrimaryModule><InstallationPriority>5</InstallationPriority><InstalledFileSize>2048</InstalledFileSize><ErrorCodeMappings>" + mappings + "</ErrorCodeMappings>",
                "<Name>Plugin</Name><IsOptionalModule>true</IsOptionalModule><InstallationPriority>high</InstallationPriority>");
            string second = Manifest("second.xml", "<Name>Natasha</Name><IsProductPrimaryModule>true</IsProductPrimaryModule><InstallationPriority>9</InstallationPriority>");
            // A truncated manifest is skipped and conversion goes on with the next file.
            string broken = Path.Combine(folder, "broken.xml");
            File.WriteAllText(broken, "<Product><ModuleList>");

            // Modules come out in file order, then in their order within each manifest.
            List<ISoftwareModule> modules = ConvertInstalledModules(Log, "Emily", folder, new[] { first, broken, second });
            string saved = Path.Combine(folder, "InstalledSoftwareModules.xml");
            SoftwareModulesList read = new CryptoDataContractXmlSerializer(Log).DeserializePath<SoftwareModulesList>(saved);

            Assert.Equal(new[] { "Core", "Plugin", "Natasha" }, modules.Select(m => m.ModuleId));
            ISoftwareModule core = modules[0];
            Assert.True(core.IsPrimaryModule);
            // Only the primary has no dependencies.
            Assert.Empty(core.ModuleDependencies);
            Assert.Equal(2048, core.InstalledSizeBytes);
            Assert.Equal(InstallerErrorCodes.InstallErrorAccessDenied, core.ErrorMappings[5]);
            Assert.Contains("<Mandatory>true</Mandatory>", core.ModuleResponseString);
            Assert.Equal(32767, modules[1].InstallationPriority);
            Assert.Equal(new[] { "Core" }, modules[1].ModuleDependencies);
            Assert.True(modules[2].IsRequired);
            // Natasha is also primary in its own manifest, yet it is listed as required and
            // depending on Core, the first primary.
            Assert.Equal(new[] { "Core" }, modules[2].ModuleDependencies);

            // The saved file is encrypted: no module name shows in plain text, yet it decrypts
            // with the same key.
            Assert.DoesNotContain("Natasha", File.ReadAllText(saved));
            Assert.Equal(new[] { "Core", "Plugin", "Natasha" }, read.Select(m => m.ModuleId));
            Assert.Equal(new[] { "Core" }, read[1].ModuleDependencies);
        }

        [Fact]
        public void LoneModuleBecomesPrimaryAndAManifestThatThrowsStopsTheSave()
        {
            string lone = Manifest("lone.xml", "<Name>Solo</Name>");
            string nameless = Manifest("nameless.xml", "<DisplayName>No name</DisplayName>");
            string saved = Path.Combine(folder, "InstalledSoftwareModules.xml");

            // A lone module with no primary flag becomes primary.
            Assert.True(ConvertInstalledModules(Log, "Emily", folder, new[] { lone }).Single().IsPrimaryModule);
            Assert.True(File.Exists(saved));

            File.Delete(saved);
            // The nameless manifest throws: Solo is still returned, but not as primary, and
            // nothing is saved.
            List<ISoftwareModule> modules = ConvertInstalledModules(Log, "Emily", folder, new[] { lone, nameless });

            Assert.Equal("Solo", modules.Single().ModuleId);
            Assert.False(modules[0].IsPrimaryModule);
            Assert.False(File.Exists(saved));
        }

        [Fact]
        public void InstallLocationIsSetAndReadBackOrDefaulted()
        {
            string defaultFile = Path.Combine(DefaultAppFolder, "InstallationFolder.xml");
            // The default file is removed before and after, so no earlier run's value is read.
            Directory.CreateDirectory(DefaultAppFolder);
            File.Delete(defaultFile);
            try
            {
                // Set writes InstallationFolder.xml into the given folder, and Get returns its
                // value.
                Assert.True(SetInstallLocation(Log, folder, "/opt/ixtelin"));
                Assert.Equal("/opt/ixtelin", GetInstallLocation(Log));
                Assert.Equal("/opt/ixtelin", new DataContractXmlSerializer(Log).DeserializePath<string>(Path.Combine(folder, "InstallationFolder.xml")));

                // After a failed set, Get falls back to Ixtelin under Program Files and writes
                // that to the default file.
                Assert.False(SetInstallLocation(Log, Path.Combine(folder, "missing"), "/elsewhere"));
                string expected = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Ixtelin");
                Assert.Equal(expected, GetInstallLocation(Log));
                Assert.Equal(expected, new DataContractXmlSerializer(Log).DeserializePath<string>(defaultFile));
            }
            finally
            {
                File.Delete(defaultFile);
            }
        }

        [Fact]
        public void InstallerAppIsExtractedWithItsConfigurationUnlessTheSameVersionIsThere()
        {
            string app = Path.Combine(folder, "App");

            // The config gets the server root, discovery root and endpoint name; Endpoint stays
            // null.
            ExtractDalveLio(Log, app, "http://127.0.0.1:5000", "http://127.0.0.1:5001", "test");

            Assert.True(File.Exists(Path.Combine(app, "DalveLio.exe")));
            Assert.True(File.Exists(Path.Combine(app, "DalveLio.exe.config")));
            // The WelmeVia assembly is copied byte for byte.
            Assert.Equal(File.ReadAllBytes(typeof(SoftwareModuleWeb).Assembly.Location), File.ReadAllBytes(Path.Combine(app, "Ixtelin.WelmeVia.dll")));
            InstallerConfiguration config = new DataContractXmlSerializer(Log).DeserializePath<InstallerConfiguration>(Path.Combine(app, "InstallerConfiguration.xml"));
            Assert.Equal("http://127.0.0.1:5000", config.ServerRoot);
            Assert.Equal("http://127.0.0.1:5001", config.DiscoveryServerRoot);
            Assert.Equal("test", config.DiscoveryEndpointName);
            Assert.Null(config.Endpoint);

            // A new process in that folder, with nothing else beside it, starts DalveLio as Windows does:
            // its module initializer, then its container.
            var start = new ProcessStartInfo("csharp", "-e \"var a = System.Reflection.Assembly.LoadFrom(\\\"DalveLio.exe\\\"); "
                + "System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(a.ManifestModule.ModuleHandle); "
                + "System.Console.WriteLine(a.GetType(\\\"Ixtelin.DalveLioApp.Bootstrapper\\\").GetMethod(\\\"CreateContainer\\\").Invoke(null, null));\"")
            { WorkingDirectory = app, UseShellExecute = false, RedirectStandardOutput = true };
            // csharp is Mono's C# shell. Its output is the type name of the created container.
            using (Process process = Process.Start(start))
            {
                Assert.Equal("Unity.UnityContainer", process.StandardOutput.ReadToEnd().Trim());
                process.WaitForExit();
            }

            string current = Path.Combine(folder, "Current");
            Directory.CreateDirectory(current);
            // The same assembly under the name DalveLio.exe: the same version is already there.
            File.Copy(typeof(Ixtelin.ValroZo.ValroZo).Assembly.Location, Path.Combine(current, "DalveLio.exe"));

            ExtractDalveLio(Log, current, "http://127.0.0.1:5000", "hash");

            // Nothing is extracted beside it.
            Assert.Equal(new[] { "DalveLio.exe" }, Directory.GetFiles(current).Select(Path.GetFileName));
        }

        /// <summary>
        /// Writes a manifest with one Module element per given body.
        /// </summary>
        private string Manifest(string name, params string[] modules)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "<Product><ModuleList>" + string.Concat(modules.Select(m => "<Module>" + m + "</Module>")) + "</ModuleList></Product>");
            return path;
        }
    }
}
