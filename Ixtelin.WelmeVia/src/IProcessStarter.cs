/*
 * Contract for starting processes in the user's context from a single path, from a working
 * directory with file and arguments, or through Explorer, plus a separate unelevated launch.
 */
namespace Ixtelin.WelmeVia
{
    public interface IProcessStarter
    {
        void StartProcessAsUser(string filePath);
        void StartProcessAsUser(string workingDirectory, string fileName, string arguments, bool isHiddenWindow, bool closeWindow);
        void StartProcessAsUserWithExplorer(string workingDirectory, string arguments, bool isHiddenWindow, bool closeWindow);
        void ExecuteProcessUnElevated(string process, string args, string currentDirectory = "");
    }
}
