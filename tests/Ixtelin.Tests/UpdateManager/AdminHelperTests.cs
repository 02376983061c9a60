using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Ixtelin.UpdateManager;
using Xunit;

namespace Ixtelin.Tests.UpdateManager
{
    public class AdminHelperTests
    {
        [Fact]
        public void AdminHelperRunsTheProcessSentOverThePipeAndReturnsItsExitCode()
        {
            string dir = UpdateManagerRun.TempFolder();
            string marker = Path.Combine(dir, "ran.txt");
            string setup = UpdateManagerRun.TinyProgram(Path.Combine(dir, "setup.exe"), marker, 7);
            // A unique pipe name, so runs cannot connect to each other's pipe.
            string pipeName = "um-test-" + Guid.NewGuid().ToString("N");

            // The updater's side of the pipe, as Utilities.LaunchApp serves it.
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1))
            using (var helper = UpdateManagerRun.Launch(dir, "-admin " + pipeName + " -project Synapse"))
            {
                // The helper has 60 s to start and connect.
                Assert.True(server.WaitForConnectionAsync().Wait(60000), "the helper did not connect");
                var formatter = new BinaryFormatter();
                // A process that cannot be started comes back too, with a failure exit code.
                formatter.Serialize(server, new RzProcess { FileName = Path.Combine(dir, "missing.exe"), WorkingDirectory = dir, RunElevated = true });
                // Reading on a task lets a helper that never answers fail the Wait instead of
                // blocking the test.
                var failed = Task.Run(() => (RzProcess)formatter.Deserialize(server));
                Assert.True(failed.Wait(30000), "no reply for a process that cannot be started");
                Assert.Equal(-1, failed.Result.ExitCode);

                formatter.Serialize(server, new RzProcess { FileName = setup, Arguments = "/quiet", WorkingDirectory = dir, RunElevated = true });
                var reply = (RzProcess)formatter.Deserialize(server);

                Assert.Equal(7, reply.ExitCode);
                // The tiny program writes the arguments it got to the marker.
                Assert.Equal("/quiet", File.ReadAllText(marker).Trim());
                // Closing the pipe is what ends the helper.
                server.Disconnect();
                Assert.True(helper.WaitForExit(30000), "the helper did not end when the pipe closed");
            }
            Directory.Delete(dir, true);
        }
    }
}
