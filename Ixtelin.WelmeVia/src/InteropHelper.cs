/*
 * Registers a COM DLL by running regsvr32 silently in a hidden child process and turns the outcome
 * into a boolean.
 */
using System;
using System.Diagnostics;

namespace Ixtelin.WelmeVia
{
    public class InteropHelper
    {
        public bool RegisterComDll(string filePath)
        {
            bool retVal;
            try
            {
                // /s suppresses regsvr32's message boxes, and the quotes keep a path containing
                // spaces as a single argument.
                string argument = string.Format("/s \"{0}\"", filePath);
                var myProcess = new Process
                {
                    StartInfo =
                    {
                        FileName = "regsvr32.exe",
                        Arguments = argument,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true
                    }
                };
                myProcess.Start();
                // Blocks the calling thread until regsvr32 exits, with no timeout.
                myProcess.WaitForExit();
                // Only exit code 0 counts as success.
                retVal = myProcess.ExitCode == 0;
                myProcess.Close();
            }
            catch (Exception)
            {
                // A failure to start the process is reported the same way as a nonzero exit code.
                retVal = false;
            }
            return retVal;
        }
    }
}
