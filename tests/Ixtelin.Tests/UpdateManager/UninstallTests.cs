using System.IO;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    public class UninstallTests
    {
        [Fact]
        public void UninstallRunsTheUninstallerOfEachSubfolder()
        {
            string root = UpdateManagerRun.TempFolder();
            string marker = Path.Combine(root, "ran.txt");
            // "a": the uninstaller named by RzUninstaller.xml, with its arguments; "b": the first .exe.
            Directory.CreateDirectory(Path.Combine(root, "a"));
            UpdateManagerRun.TinyProgram(Path.Combine(root, "a", "remove.exe"), marker);
            File.WriteAllText(Path.Combine(root, "a", "RzUninstaller.xml"),
                "<Config><Uninstaller><Executable>remove.exe</Executable><Arguments>/S /a</Arguments></Uninstaller></Config>");
            Directory.CreateDirectory(Path.Combine(root, "b"));
            UpdateManagerRun.TinyProgram(Path.Combine(root, "b", "uninst.exe"), marker);

            // Each subfolder of the quoted root is uninstalled.
            UpdateManagerRun.Start(root, "-uninstall \"" + root + "\"");

            string[] ran = File.ReadAllLines(marker);
            // One marker line per uninstaller; their order is not asserted.
            Assert.Equal(2, ran.Length);
            Assert.Contains("/S /a", ran);
            // The uninstaller found in "b" gets no arguments, so its line is empty.
            Assert.Contains("", ran);
            Directory.Delete(root, true);
        }
    }
}
