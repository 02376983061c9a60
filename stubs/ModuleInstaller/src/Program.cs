// Stand-in for a module's vendor installer (setup program or driver package), which can't be had
// here. It appends its arguments to "installed.txt" beside itself and exits with the code in
// "exitcode.txt" beside itself (0 without that file), as an installer reports success or failure.
using System;
using System.IO;

namespace Ixtelin.Stubs
{
    static class Program
    {
        static int Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            File.AppendAllText(Path.Combine(folder, "installed.txt"), string.Join(" ", args) + Environment.NewLine);
            string exitCodeFile = Path.Combine(folder, "exitcode.txt");
            int exitCode;
            return File.Exists(exitCodeFile) && int.TryParse(File.ReadAllText(exitCodeFile).Trim(), out exitCode) ? exitCode : 0;
        }
    }
}
