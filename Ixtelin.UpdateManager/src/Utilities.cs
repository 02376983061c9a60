using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Ixtelin.Emily.Common;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// Process helpers of the update manager. A process that needs admin rights, started from a
    /// process that has none, is sent over the named pipe RUMNamedPipeName to the elevated helper
    /// (started with -admin), which runs it and sends it back with its exit code.
    /// </summary>
    public static class Utilities
    {
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object pipeLock = new object();
        private static NamedPipeServerStream pipeServer = null;

        public static string RUMNamedPipeName { get; set; }

        public static bool IsAnAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The "runas" verb only works with UseShellExecute true; the shell then shows the
        /// elevation prompt. Null args and dir become empty strings, and an empty working directory
        /// means the current one.
        /// </summary>
        public static ProcessStartInfo MakeProcessStartInfo(string file, string args, string dir, bool elevated)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args ?? "");
            psi.WorkingDirectory = dir ?? "";
            psi.UseShellExecute = true;
            if (elevated)
            {
                psi.Verb = "runas";
            }
            return psi;
        }

        public static RzProcess LaunchApp(string file, string args, string dir, bool elevated, bool wait)
        {
            RzProcess request = new RzProcess { FileName = file, Arguments = args, WorkingDirectory = dir, RunElevated = elevated };

            // Requests go through the helper only when elevation is asked for, a pipe name is set,
            // and this process is not already an administrator. Otherwise the process is started
            // directly.
            if (elevated && !string.IsNullOrEmpty(RUMNamedPipeName) && !IsAnAdministrator())
            {
                return launchThroughHelper(request);
            }

            _logger.Debug("{0}: starting [{1}]", MethodBase.GetCurrentMethod().Name, request);
            Process process = Process.Start(MakeProcessStartInfo(file, args, dir, elevated));
            // With shell execute, Process.Start may return null; Id and ExitCode are then left
            // unset.
            if (process != null)
            {
                request.Id = process.Id;
                // Without wait, ExitCode is not filled in.
                if (wait)
                {
                    process.WaitForExit();
                    request.ExitCode = process.ExitCode;
                }
            }
            return request;
        }

        // The helper connects once and then serves one request after another on the same pipe.
        private static RzProcess launchThroughHelper(RzProcess request)
        {
            // The lock keeps callers on several threads from interleaving on the single pipe. The
            // first caller blocks in WaitForConnection, holding the lock, until the helper
            // connects.
            lock (pipeLock)
            {
                if (pipeServer == null)
                {
                    pipeServer = new NamedPipeServerStream(RUMNamedPipeName, PipeDirection.InOut, 1);
                    _logger.Debug("{0}: waiting for the helper on [{1}]", MethodBase.GetCurrentMethod().Name, RUMNamedPipeName);
                    pipeServer.WaitForConnection();
                }

                _logger.Debug("{0}: sending [{1}]", MethodBase.GetCurrentMethod().Name, request);
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(pipeServer, request);
                pipeServer.Flush();
                // Strictly one reply per request, in order. This blocks until the helper answers.
                RzProcess reply = (RzProcess)serializer.Deserialize(pipeServer);
                _logger.Debug("{0}: helper returned [{1}]", MethodBase.GetCurrentMethod().Name, reply);
                return reply;
            }
        }

        /// <summary>
        /// Asks the user to restart now and, on yes, asks the system to restart.
        /// </summary>
        public static void RebootSystem(UpdateManager_Mode mode, CultureInfo culture)
        {
            // Changes the calling thread's UI culture so the resources below load in that
            // language. The change stays after return.
            Thread.CurrentThread.CurrentUICulture = culture;
            string title = Resources.Cultures.Resources.RestartTitle;
            using (RzRestartWindow prompt = new RzRestartWindow(title, Resources.Cultures.Resources.RestartMessage,
                Resources.Cultures.Resources.RestartNow, Resources.Cultures.Resources.RestartLater, null))
            {
                prompt.Text = title;
                prompt.Hide_EULA();
                prompt.HideLanguage();
                // Gives Yes a result so it closes the modal dialog. No, and closing the window,
                // yield Cancel.
                prompt.btnYes.DialogResult = DialogResult.Yes;
                prompt.TopMost = true;
                _logger.Debug("{0}: asking for a restart ({1})", MethodBase.GetCurrentMethod().Name, mode);
                if (prompt.ShowDialog() != DialogResult.Yes)
                {
                    return;
                }
            }
            _logger.Debug("{0}: restarting the system", MethodBase.GetCurrentMethod().Name);
            // The call fails unless the process token has the shutdown privilege enabled; the
            // Win32 error code then goes into the exception.
            if (!ExitWindowsEx(EWX_REBOOT, SHTDN_REASON_FLAG_PLANNED))
            {
                throw new InvalidOperationException("Restart refused: " + Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// EWX_REBOOT asks for a restart; the reason flag marks it as planned.
        /// </summary>
        private const uint EWX_REBOOT = 0x00000002;
        private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint flags, uint reason);
    }
}
