using System;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// A process to run, sent over the named pipe to the elevated helper and sent back with its
    /// exit code. It holds only strings and primitives, as the helper's binder allows nothing else.
    /// </summary>
    [Serializable]
    public class RzProcess
    {
        public string FileName;
        public string Arguments;
        public string WorkingDirectory;
        public bool RunElevated;
        public int Id;
        public int ExitCode;

        public override string ToString()
        {
            return string.Format("FileName=[{0}] Arguments=[{1}] WorkingDirectory=[{2}] RunElevated={3} Id={4} ExitCode={5}",
                FileName, Arguments, WorkingDirectory, RunElevated, Id, ExitCode);
        }
    }
}
