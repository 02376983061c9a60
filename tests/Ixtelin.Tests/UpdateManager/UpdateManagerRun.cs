using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Microsoft.CSharp;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    /// <summary>
    /// Starts the built update manager under Mono, and builds the tiny programs the runs install,
    /// uninstall or relaunch: each writes its arguments to a file and exits with a given code.
    /// </summary>
    internal static class UpdateManagerRun
    {
        public static string Exe
        {
            // the test's own folder: xunit runs shadow copies of the assemblies elsewhere
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ixtelin.UpdateManager.exe"); }
        }

        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "um-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Starts the update manager with these arguments in workDir.</summary>
        public static Process Launch(string workDir, string arguments, string dataHome = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "en_US.UTF-8";
            if (dataHome != null)
            {
                // where Mono puts LocalApplicationData, and so the project's storage
                psi.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            }
            return Process.Start(psi);
        }

        /// <summary>Runs the update manager to its end; returns its standard output.</summary>
        public static string Start(string workDir, string arguments, string dataHome = null, int timeoutMs = 60000)
        {
            using (Process p = Launch(workDir, arguments, dataHome))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                var errors = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(timeoutMs), "the update manager did not end");
                return output.Result + errors.Result;
            }
        }

        /// <summary>The lines of a marker file once it has at least count of them (programs started without waiting).</summary>
        public static string[] WaitForLines(string marker, int count)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 20000 && (!File.Exists(marker) || File.ReadAllLines(marker).Length < count))
            {
                System.Threading.Thread.Sleep(100);
            }
            return File.Exists(marker) ? File.ReadAllLines(marker) : new string[0];
        }

        /// <summary>
        /// Builds an exe that appends its arguments (one line) to the file "marker" and exits with
        /// exitCode.
        /// </summary>
        public static string TinyProgram(string path, string marker, int exitCode = 0)
        {
            string source = "class P { static int Main(string[] a) { System.IO.File.AppendAllText(@\"" + marker.Replace("\"", "\"\"") +
                "\", string.Join(\" \", a) + \"\\n\"); return " + exitCode + "; } }";
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            Assert.False(results.Errors.HasErrors, "tiny program does not compile");
            return path;
        }
    }
}
