/*
 * Every public method here ends in the five-argument StartProcessAsUser, which builds a
 * ProcessStartInfo without the shell, applies the window flag and an existing working directory,
 * starts the process and lets go of it without waiting. StartProcessAsUserWithExplorer first
 * splits one command line into program and arguments with SplitCommandLine, then picks the route
 * from the platform and whether any arguments were found. No state is kept between calls.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Starts the installed apps. On Windows a plain path goes through explorer.exe, which runs it
    /// as the desktop user rather than with the installer's elevated rights; elsewhere, and when
    /// there are arguments, the process is started directly.
    /// </summary>
    public class ProcessStarter : IProcessStarter
    {
        /// <summary>
        /// Evaluated on every call; Win32NT is the platform value the runtime reports for NT-based
        /// Windows.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public void ExecuteProcessUnElevated(string process, string args, string currentDirectory = "")
        {
            // Goes straight to a direct start with the caller's arguments; an empty directory
            // leaves the working directory unset.
            StartProcessAsUser(currentDirectory, process, args, false, false);
        }

        public void StartProcessAsUser(string filePath)
        {
            // The working directory is the file's own folder; for a bare file name
            // GetDirectoryName yields an empty string, so none is set.
            StartProcessAsUser(Path.GetDirectoryName(filePath), filePath, string.Empty, false, false);
        }

        public void StartProcessAsUser(string workingDirectory, string fileName, string arguments, bool isHiddenWindow, bool closeWindow)
        {
            // With UseShellExecute false the file name must name something runnable rather than a
            // document opened by association; a null arguments string is passed as empty.
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                CreateNoWindow = isHiddenWindow
            };
            // A folder that does not exist is ignored instead of making Process.Start fail, so the
            // child then starts in the current directory.
            if (!string.IsNullOrEmpty(workingDirectory) && Directory.Exists(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            // Process.Start may return null when no new process is made; otherwise only the handle
            // is disposed and the child keeps running.
            Process.Start(startInfo)?.Dispose();
        }

        /// <summary>
        /// arguments holds the quoted program path, then its own arguments.
        /// </summary>
        public void StartProcessAsUserWithExplorer(string workingDirectory, string arguments, bool isHiddenWindow, bool closeWindow)
        {
            SplitCommandLine(arguments, out string fileName, out string fileArguments);
            if (IsWindows && string.IsNullOrEmpty(fileArguments))
            {
                StartProcessAsUser(workingDirectory, "explorer.exe", "\"" + fileName + "\"", isHiddenWindow, closeWindow);
            }
            else
            {
                StartProcessAsUser(workingDirectory, fileName, fileArguments, isHiddenWindow, closeWindow);
            }
        }

        private static void SplitCommandLine(string commandLine, out string fileName, out string arguments)
        {
            commandLine = (commandLine ?? string.Empty).Trim();
            // Example: "\"C:\a b\x.exe\" -q" gives end at the closing quote, file C:\a b\x.exe and
            // arguments -q; "app.exe -q" gives end at the first space, file app.exe and arguments
            // -q.
            int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
            // No closing quote or no space means the whole line is the file name; an empty or null
            // line gives an empty file name and no arguments.
            if (end < 0)
            {
                fileName = commandLine.Trim('"');
                arguments = string.Empty;
                return;
            }

            fileName = commandLine.Substring(0, end + 1).Trim().Trim('"');
            arguments = commandLine.Substring(end + 1).Trim();
        }
    }
}
