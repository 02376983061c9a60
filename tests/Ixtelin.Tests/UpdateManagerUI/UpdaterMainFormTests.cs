using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Ixtelin.UpdateManagerUI;
using Xunit;

namespace Ixtelin.Tests.UpdateManagerUI
{
    // Mono's WinForms copes with one thread's windows at a time: these run in the collection of the
    // other tests that open windows in this process.
    [Collection("MainStorage")]
    public class UpdaterMainFormTests
    {
        // A caller's engine, as Ixtelin.UpdateManager's UpdateManager is: it only raises the interface's events.
#pragma warning disable CS0067 // the window subscribes to every event; the tests raise some
        private class Engine : IUpdateManagerUI
        {
            public event EventHandler ShowEventHandler;
            public event EventHandler HideEventHandler;
            public event EventHandler CloseEventHandler;
            public event EventHandler<ProgressInfoEventArgs> SetProgressInfoEventHandler;
            public event EventHandler<StatusEventArgs> SetStatusEventHandler;
            public event EventHandler<ProgressEventArgs> SetProgressEventHandler;
            public event EventHandler<ProgressWaitingEventArgs> SetProgressWaitingEventHandler;
            public event EventHandler<ProgressEventArgs> SetDownloadProgressEventHandler;
            public event EventHandler<ProgressWaitingEventArgs> SetDownloadProgressWaitingEventHandler;

            /// <summary>
            /// Events are raised synchronously, so the asserts right after see the window already
            /// updated.
            /// </summary>
            public void Show() { ShowEventHandler?.Invoke(this, EventArgs.Empty); }
            public void Status(string s) { SetStatusEventHandler?.Invoke(this, new StatusEventArgs(s)); }
            public void Progress(int p) { SetProgressEventHandler?.Invoke(this, new ProgressEventArgs(p)); }
        }

        [Fact]
        public void ProgressAndStatusReachTheWindow()
        {
            var engine = new Engine();
            UpdaterMainForm ui = UpdaterMainForm.GetUpdaterWindow(engine, "Updates", null);

            engine.Progress(42);
            engine.Status("Installing");

            Assert.Equal(42, ui.window.overallProgress.Value);
            // The percentage label shows the progress value followed by "%".
            Assert.Equal("42%", ui.window.labelPercentage.Text);
            Assert.Equal("Installing", ui.window.labelDescription.Text);
            Assert.Equal("Updates", ui.window.windowCaption.Text);
            // Each test disposes its window, so later tests in the collection do not find it open.
            ui.window.Dispose();
        }

        [Fact]
        public void InstallerWindowCyclesTheLinesOfItsCycleFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "first", "second", "third" });
            UpdaterMainForm ui = UpdaterMainForm.GetInstallerWindow(new Engine(), "Setup", null, null);
            // A short interval lets all three lines show within the 5 s loop.
            ui.window.timerCycleText.Interval = 20;
            // Setting CycleFile shows its first line at once.
            ui.window.CycleFile = file;
            Assert.Equal("first", ui.window.labelCycleText.Text);

            var seen = new System.Collections.Generic.HashSet<string>();
            var clock = Stopwatch.StartNew();
            // DoEvents lets the timer tick. The loop stops after three distinct lines or 5 s.
            while (seen.Count < 3 && clock.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                seen.Add(ui.window.labelCycleText.Text);
            }
            // Compared as a sorted set: only that every line showed is asserted, not their order.
            Assert.Equal(new[] { "first", "second", "third" }, new System.Collections.Generic.SortedSet<string>(seen));
            ui.window.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void CancelButtonCallsTheCancelHandler()
        {
            var engine = new Engine();
            UpdaterMainForm ui = UpdaterMainForm.GetUpdaterWindow(engine, "Updates", null);
            int cancelled = 0;
            ui.SetUserCancelledDelegate((s, e) => cancelled++);
            // Shown first, since PerformClick does nothing on a button that is not visible.
            engine.Show();

            ui.window.buttonCancel.PerformClick();

            // One click must call the handler exactly once.
            Assert.Equal(1, cancelled);
            ui.window.Dispose();
        }
    }
}
