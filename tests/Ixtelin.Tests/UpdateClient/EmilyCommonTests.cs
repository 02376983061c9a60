using System;
using System.IO;
using Ixtelin.Emily.Common;
using Xunit;

namespace Ixtelin.Tests.UpdateClient
{
    public class EmilyCommonTests
    {
        [Fact]
        public void ExpandVariablesReplacesEnvironmentAndSpecialFolderNames()
        {
            Environment.SetEnvironmentVariable("IXTELIN_TEST_DIR", "/opt/ix");
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Environment variables are expanded, and special folder names match the SpecialFolder
            // names ignoring case.
            Assert.Equal("/opt/ix/a", SpecialFolder.ExpandVariables("%IXTELIN_TEST_DIR%/a"));
            Assert.Equal(local + "/b", SpecialFolder.ExpandVariables("%localapplicationdata%/b"));
            // An unknown name is left in the text as written, percent signs included.
            Assert.Equal("%NoSuchName%/c", SpecialFolder.ExpandVariables("%NoSuchName%/c"));
        }

        [Fact]
        public void SynapseRebootFlagIsReadFromItsIniFile()
        {
            string saved = GetPrivateProfile.SynapseIniFile;
            string ini = Path.Combine(Path.GetTempPath(), "ixtelin-" + Guid.NewGuid().ToString("N") + ".ini");
            try
            {
                // The file does not exist yet, and a missing file reads as no reboot.
                GetPrivateProfile.SynapseIniFile = ini;
                Assert.False(GetPrivateProfile.SynapseGetReboot());

                // Only the Synapse section counts, matched ignoring case. Lines starting with ';'
                // are skipped, and spaces around key and value are ignored.
                File.WriteAllText(ini, "[Other]\nReboot=1\n[synapse]\n; comment\n reboot = 1 \n");
                Assert.True(GetPrivateProfile.SynapseGetReboot());

                File.WriteAllText(ini, "[Other]\nReboot=1\n[Synapse]\nReboot=0\n");
                Assert.False(GetPrivateProfile.SynapseGetReboot());
            }
            finally
            {
                // The path is static, so it is restored for the other tests.
                GetPrivateProfile.SynapseIniFile = saved;
                File.Delete(ini);
            }
        }
    }
}
