using System;
using System.Diagnostics;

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
            foreach (Process proc in Process.GetProcesses())
            {
                try
                {
                    if (proc.ProcessName.StartsWith(SynapseProcessPrefix, StringComparison.OrdinalIgnoreCase) && !proc.HasExited)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // the process ended while being looked at
                }
            }
            return false;
        }

        /// <summary>
        /// Asks each configurator process to close (its main window is closed; under Mono the process gets SIGTERM).
        /// </summary>
        public static void CloseSynapse()
        {
            foreach (Process proc in Process.GetProcesses())
            {
                try
                {
                    if (proc.ProcessName.StartsWith(SynapseProcessPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        proc.CloseMainWindow();
                    }
                }
                catch (Exception)
                {
                    // the process ended while being looked at
                }
            }
        }
    }
}
