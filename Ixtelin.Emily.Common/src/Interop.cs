using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// Finds the configurator app (processes named RzSynapse*) and asks it to close.
    /// </summary>
    public static class Interop
    {
        private const string SynapseProcessPrefix = "RzSynapse";

        public static bool SynapseIsRunning()
        {
            return SynapseProcesses().Length > 0;
        }

        /// <summary>
        /// Asks each configurator process to close (its main window is closed; under Mono the process gets SIGTERM).
        /// </summary>
        public static void CloseSynapse()
        {
            foreach (Process proc in SynapseProcesses())
            {
                try
                {
                    proc.CloseMainWindow();
                }
                catch (Exception)
                {
                    // the process ended meanwhile
                }
            }
        }

        /// <summary>
        /// Processes named RzSynapse*; under Mono a managed program's process is named after mono,
        /// so there its command line (/proc/ID/cmdline: mono and the .exe) is looked at.
        /// </summary>
        private static Process[] SynapseProcesses()
        {
            return Process.GetProcesses().Where(p =>
            {
                try
                {
                    if (p.ProcessName.StartsWith(SynapseProcessPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    string cmdline = "/proc/" + p.Id + "/cmdline";
                    return File.Exists(cmdline) && File.ReadAllText(cmdline).Split('\0').Take(2)
                        .Any(a => Path.GetFileName(a).StartsWith(SynapseProcessPrefix, StringComparison.OrdinalIgnoreCase));
                }
                catch (Exception)
                {
                    return false; // ended while being looked at
                }
            }).ToArray();
        }
    }
}
