/*
 * Puts a progress window in front of an update or install process and keeps it in step with that
 * process from any thread. One of three static factories builds an UpdaterMainForm, which wraps a
 * MainWindow and styles it as an updater, setup-factory or installer screen. When an
 * IUpdateManagerUI is supplied, its events drive the window: each do* handler forwards to a public
 * method or property, and that method re-invokes itself on the window's UI thread before it
 * touches a MainWindow member. The small EventArgs classes carry the single value of each event.
 * The handlers are attached at construction and detached when the form starts closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Ixtelin.Emily.Common;

namespace Ixtelin.UpdateManagerUI
{   
    /// <summary>
    /// Events that an update process raises to drive the window. An UpdaterMainForm given a
    /// non-null instance subscribes to all nine events at construction.
    /// </summary>
    public interface IUpdateManagerUI
    {
        event EventHandler ShowEventHandler;
        event EventHandler HideEventHandler;
        event EventHandler CloseEventHandler;
        event EventHandler<ProgressInfoEventArgs> SetProgressInfoEventHandler;
        event EventHandler<StatusEventArgs> SetStatusEventHandler;
        event EventHandler<ProgressEventArgs> SetProgressEventHandler;
        event EventHandler<ProgressWaitingEventArgs> SetProgressWaitingEventHandler;
        event EventHandler<ProgressEventArgs> SetDownloadProgressEventHandler;
        event EventHandler<ProgressWaitingEventArgs> SetDownloadProgressWaitingEventHandler;
    }

    /// <summary>
    /// Read by Show each time the window is shown, not only when it is built.
    /// </summary>
    public enum UpdaterLocation
    {
        Center,
        BottomRight
    }

    /// <summary>
    /// Not a Form itself; it owns one MainWindow and routes every change to it through the
    /// thread-checked methods below.
    /// </summary>
    public class UpdaterMainForm
    {
        // Construct ixtelin style main window
        private MainWindow theWindow = null;
        /// <summary>
        /// Null is allowed: the window then responds only to direct calls on this object, and the
        /// closing handler has nothing to detach.
        /// </summary>
        private IUpdateManagerUI updateManager = null;

        /// <summary>
        /// The factories set this, but a caller may change it before the next Show to move the
        /// window to the other placement.
        /// </summary>
        public UpdaterLocation Location;

        // Show method uses invoke so it can be used by other threads/processes
        public delegate void ShowCallback();

        /// <summary>
        /// Builds the small bottom-right notifier used while updating. The window starts hidden, so
        /// the caller or a ShowEventHandler event must show it.
        /// </summary>
        public static UpdaterMainForm GetUpdaterWindow(IUpdateManagerUI ui, string windowTitle, Icon icon)
        {
            // The updater window uses the Ixtelin style and the bottom-right corner. The cycle text
            // is hidden and disabled, so it neither shows nor takes input.
            UpdaterMainForm window = new UpdaterMainForm(true, ui, windowTitle, UpdaterLocation.BottomRight);
            // Not used by Updater
            window.theWindow.labelCycleText.Visible = false;
            window.theWindow.labelCycleText.Enabled = false;
            // This runs after the constructor has set the embedded assembly icon, so a non-null
            // icon replaces it and null keeps it.
            if (icon != null)
            {
                window.theWindow.Icon = icon;
            }
            return window;
        }

        /// <summary>
        /// The only factory that passes false for the Ixtelin style, so MainWindow builds its plain
        /// look, which is then recoloured with system colours and given the background image.
        /// </summary>
        public static UpdaterMainForm GetSetupFactoryWindow(IUpdateManagerUI ui, string windowTitle, Icon icon, Image image)
        {
            UpdaterMainForm window = new UpdaterMainForm(false, ui, windowTitle, UpdaterLocation.Center);
            if (icon != null)
            {
                window.theWindow.Icon = icon;
            }
            window.theWindow.BackgroundImage = image;
            // A 400 by 200 client area with the caption at y 125 and the progress bar at y 150,
            // both 34 pixels in; the description, percentage and cycle text are hidden so only
            // these two show over the image.
            window.theWindow.ClientSize = new Size(400, 200);
            window.theWindow.ForeColor = SystemColors.ControlText;
            window.theWindow.BackColor = SystemColors.Control;
            // Update window caption
            window.theWindow.windowCaption.ForeColor = Color.White;
            window.theWindow.windowCaption.Visible = true;
            window.theWindow.windowCaption.Location = new Point(34, 125);
            window.theWindow.overallProgress.Visible = true;
            window.theWindow.overallProgress.Location = new Point(34, 150);
            // Not used by this installer
            window.theWindow.labelDescription.Visible = false;
            window.theWindow.labelPercentage.Visible = false;
            window.theWindow.labelCycleText.Visible = false;
            window.theWindow.timerCycleText.Enabled = false;
            return window;
        }

        /// <summary>
        /// Builds the centred installer window, whose cycle text is kept visible and whose timer is
        /// running from the start.
        /// </summary>
        public static UpdaterMainForm GetInstallerWindow(IUpdateManagerUI ui, string windowTitle, Icon icon, Image image)
        {
            UpdaterMainForm window = new UpdaterMainForm(true, ui, windowTitle, UpdaterLocation.Center);
            if (icon != null)
            {
                window.theWindow.Icon = icon;
            }
            window.theWindow.BackgroundImage = image;
            // The image is set before the size, so a MainWindow that lays out its background
            // against ClientSize sees the final 401 by 264 area.
            window.theWindow.ClientSize = new Size(401, 264);
            // Change window caption to product name
            window.theWindow.windowCaption.Text = windowTitle;
            window.theWindow.labelDescription.Location = new Point(34, 90);
            window.theWindow.labelDescription.Height = 70;
            // Except overall Installer Process need not show Description Label Info
            window.theWindow.labelDescription.Visible = false;
            window.theWindow.labelDescription.Enabled = false;
            // Percentage, progress bar and cycle text are stacked 20 pixels apart, at y 170, 190
            // and 210, all 34 pixels from the left edge.
            window.theWindow.labelPercentage.Location = new Point(34, 170);
            window.theWindow.overallProgress.Location = new Point(34, 190);
            window.theWindow.labelCycleText.Location = new Point(34, 210);
            window.theWindow.labelCycleText.Visible = true;
            window.theWindow.labelCycleText.Enabled = true;
            window.theWindow.timerCycleText.Enabled = true;
            // The timer is started here, before the window is shown, so the cycle text may already
            // be changing when Show is first called.
            window.theWindow.timerCycleText.Start();
            return window;
        }

        // Private constructor that calls Initialize for consistency
        private UpdaterMainForm(bool ixtelinStyle, IUpdateManagerUI ui, string windowTitle, UpdaterLocation location)
        {
            Initialize(ixtelinStyle, ui, windowTitle, location);
        }

        // Constructor method
        private void Initialize(bool ixtelinStyle, IUpdateManagerUI ui, string windowTitle, UpdaterLocation location)
        {
            // The MainWindow must exist before any subscription below, since every handler and
            // every public method dereferences theWindow.
            theWindow = new MainWindow(ixtelinStyle);
            updateManager = ui;
            Location = location;
            // Nine handlers are attached, one for each interface event; the closing handler
            // removes the same nine.
            if (updateManager != null)
            {
                updateManager.ShowEventHandler += new EventHandler(doShowWindow);
                updateManager.HideEventHandler += new EventHandler(doHideWindow);
                updateManager.CloseEventHandler += new EventHandler(doCloseWindow);
                updateManager.SetStatusEventHandler += new EventHandler<StatusEventArgs>(doSetStatus);
                updateManager.SetProgressEventHandler += new EventHandler<ProgressEventArgs>(doSetProgress);
                updateManager.SetProgressInfoEventHandler += new EventHandler<ProgressInfoEventArgs>(doSetProgressInfo);
                updateManager.SetProgressWaitingEventHandler += new EventHandler<ProgressWaitingEventArgs>(doSetProgressWaiting);
                updateManager.SetDownloadProgressEventHandler += new EventHandler<ProgressEventArgs>(doSetDownloadProgress);
                updateManager.SetDownloadProgressWaitingEventHandler += new EventHandler<ProgressWaitingEventArgs>(doSetDownloadProgressWaiting);
            }
            // Hooking FormClosing lets the update manager's events stop reaching this object once
            // the user or Close shuts the form.
            theWindow.FormClosing += new FormClosingEventHandler(theWindow_FormClosing);
            theWindow.FormClosed += new FormClosedEventHandler(theWindow_FormClosed);
            // Sets the default icon; the factories may overwrite it afterwards. GetAssemblyIcon
            // can return null.
            theWindow.Icon = Utilities.GetAssemblyIcon();            
            // The window begins hidden whatever style was chosen; Show is the only path here that
            // makes it visible and brings it forward.
            theWindow.Hide();
            // A null title keeps whatever caption MainWindow sets itself; a non-null one goes to
            // both the custom title and the form's Text.
            if (windowTitle != null)
            {
                theWindow.WindowTitle = windowTitle;
                theWindow.Text = windowTitle;
            }
        }

        /// <summary>
        /// Adds the handler to the cancel button's Click event; calling this twice with the same
        /// handler makes it run twice per click.
        /// </summary>
        public void SetUserCancelledDelegate(EventHandler e)
        {
            theWindow.buttonCancel.Click += e;
        }

        private void theWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With no update manager there were no subscriptions, so there is nothing to remove.
            if (updateManager == null)
            {
                return;
            }
            // Removing with a new delegate works because delegates compare equal when their target
            // and method match. Every handler subscribed in Initialize is detached when the form closes.
            updateManager.ShowEventHandler -= new EventHandler(doShowWindow);
            updateManager.HideEventHandler -= new EventHandler(doHideWindow);
            updateManager.CloseEventHandler -= new EventHandler(doCloseWindow);
            updateManager.SetStatusEventHandler -= new EventHandler<StatusEventArgs>(doSetStatus);
            updateManager.SetProgressEventHandler -= new EventHandler<ProgressEventArgs>(doSetProgress);
            updateManager.SetProgressInfoEventHandler -= new EventHandler<ProgressInfoEventArgs>(doSetProgressInfo);
            updateManager.SetProgressWaitingEventHandler -= new EventHandler<ProgressWaitingEventArgs>(doSetProgressWaiting);
            updateManager.SetDownloadProgressEventHandler -= new EventHandler<ProgressEventArgs>(doSetDownloadProgress);
            updateManager.SetDownloadProgressWaitingEventHandler -= new EventHandler<ProgressWaitingEventArgs>(doSetDownloadProgressWaiting);
        }

        private void theWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Gives callers the MainWindow directly; changes made through it skip the thread
        /// marshalling that the methods here perform.
        /// </summary>
        public MainWindow window
        {
            get { return theWindow; }
        }

        /// <summary>
        /// Each do* handler only unpacks its event and calls the matching public member, so the
        /// thread check happens there and an event raised on a worker thread is still safe to
        /// handle.
        /// </summary>
        protected void doShowWindow(object sender, EventArgs e)
        {
            Show();
        }

        protected void doHideWindow(object sender, EventArgs e)
        {
            Hide();
        }

        protected void doCloseWindow(object sender, EventArgs e)
        {
            Close();
        }

        protected string doGetStatus(object sender, EventArgs e)
        {
            return(Status);
        }

        protected void doSetStatus(object sender, StatusEventArgs e)
        {
            Status = e.Status;
        }

        protected void doSetProgress(object sender, ProgressEventArgs e)
        {
            SetProgress(e.Progress);
        }

        protected void doSetProgressInfo(object sender, ProgressInfoEventArgs e)
        {
            SetProgressInfo(e.ProgressInfo);
        }

        protected void doSetProgressWaiting(object sender, ProgressWaitingEventArgs e)
        {
            SetProgressWaiting(e.ProgressWaiting);
        }

        protected void doSetDownloadProgress(object sender, ProgressEventArgs e)
        {
            SetDownloadProgress(e.Progress);
        }

        protected void doSetDownloadProgressWaiting(object sender, ProgressWaitingEventArgs e)
        {
            SetDownloadProgressWaiting(e.ProgressWaiting);
        }

        // Public methods that can be used to manipulate the window
        public void Show()
        {
            // Control.Invoke runs the delegate on the thread that owns the window and blocks until
            // it returns. The re-entered call then sees InvokeRequired as false and takes the else
            // branch. Every method below follows this same pattern.
            if (theWindow.InvokeRequired)
            {
                doShowDelegate show = new doShowDelegate(Show);
                theWindow.Invoke(show);
            }
            else
            {
                // Position and Size for installer
                switch (Location)
                {
                    // Only BottomRight moves the window, and it does so before each Show, so it
                    // stays in the corner even if the screen's working area changed since the last
                    // Show; Center leaves the position to MainWindow.
                    case UpdaterLocation.BottomRight:
                        PositionAndSizeWindow();
                        break;
                    case UpdaterLocation.Center:
                        break;
                }
                // Show, Activate and BringToFront run in that order, so the window is visible
                // before it is given focus and raised above other windows.
                theWindow.Show();
                theWindow.Activate();
                theWindow.BringToFront();
            }
        }

        private void PositionAndSizeWindow()
        {
            // WorkingArea leaves out the taskbar. With a working area of 0,0 to 1920,1040 and a
            // 300 by 150 window, the location becomes 1920 - 300 - 0 = 1620 and 1040 - 150 - 0 =
            // 890, so the window's lower-right corner touches the working area's lower-right
            // corner.
            Rectangle screenDimensions = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            theWindow.DesktopLocation = new Point(screenDimensions.Right - theWindow.Size.Width - screenDimensions.Left,
                                                  screenDimensions.Bottom - theWindow.Size.Height - screenDimensions.Top);
        }

        public void Hide()
        {
            if (theWindow.InvokeRequired)
            {
                doHideDelegate h = new doHideDelegate(Hide);
                theWindow.Invoke(h);
            }
            else
            {
                theWindow.Hide();
            }
        }

        public void Close()
        {
            if (theWindow.InvokeRequired)
            {
                doCloseDelegate close = new doCloseDelegate(Close);
                theWindow.Invoke(close);
            }
            else
            {
                theWindow.Close();
            }
        }

        public string Status
        {
            get
            {
                return "";
            }
            // Setting Status goes through SetStatus, so it may be assigned from any thread.
            set
            {
                SetStatus(value);
            }
        }

        public int Progress
        {
            get { return (theWindow.Progress); }
            set
            {
                SetProgress(value);
            }
        }

        /// <summary>
        /// Write-only: setting true or false is passed to MainWindow's ProgressWaiting method on
        /// the UI thread.
        /// </summary>
        public bool ProgressWaiting
        {
            set { SetProgressWaiting(value); }
        }

        // New Progress Info messages - for Resource Installer
        public string ProgressInfo
        {
            set { SetProgressInfo(value); }
        }


        // The pointer delegates to the methods to call when invoking on main
        // window form
        public delegate void doHideDelegate();
        public delegate void doCloseDelegate();
        /// <summary>
        /// These two delegates return a string, so Invoke hands the getter's result back as an
        /// object that the caller casts to string.
        /// </summary>
        public delegate string doGetStatusDelegate();
        public delegate string doGetWindowTitleDelegate();
        public delegate void doSetProgressInfoDelegate(string s);
        public delegate void doSetStatusDelegate(string s);
        public delegate void doSetWindowTitleDelegate(string s);
        public delegate void doSetProgressDelegate(int v);
        public delegate void doSetProgressWaitingDelegate(bool v);
        public delegate void doSetDownloadProgressDelegate(int v);
        public delegate void doSetDownloadProgressWaitingDelegate(bool v);
        public delegate void doShowDelegate();

        // The methods called from the pointer delegates
        string GetWindowTitle()
        {
            string s;
            // On another thread the title is read on the UI thread and returned through Invoke; on
            // the UI thread it is read directly.
            if (theWindow.InvokeRequired)
            {
                doGetWindowTitleDelegate d = new doGetWindowTitleDelegate(GetWindowTitle);
                s =(string) theWindow.Invoke(d);
            }
            else
            {
                s = theWindow.WindowTitle;
            }
            return(s);
        }

        string GetStatus()
        {
            string s;
            if (theWindow.InvokeRequired)
            {
                doGetStatusDelegate d = new doGetStatusDelegate(GetStatus);
                s = (string)theWindow.Invoke(d);
            }
            else
            {
                s = theWindow.Status;
            }
            return(s);
        }

        /// <summary>
        /// The string rides in Invoke's argument array and arrives as the parameter of the
        /// re-entered call.
        /// </summary>
        void SetProgressInfo(string s)
        {
            if (theWindow.InvokeRequired)
            {
                doSetProgressInfoDelegate d = new doSetProgressInfoDelegate(SetProgressInfo);
                theWindow.Invoke(d, s);
            }
            else
            {
                theWindow.ProgressInfo = s;
            }
        }
        void SetWindowTitle(string s)
        {
            if (theWindow.InvokeRequired)
            {
                doSetWindowTitleDelegate d = new doSetWindowTitleDelegate(SetWindowTitle);
                theWindow.Invoke(d, s);
            }
            else
            {
                theWindow.WindowTitle = s;
            }
        }

        void SetStatus(string s)
        {
            if (theWindow.InvokeRequired)
            {
                doSetStatusDelegate d = new doSetStatusDelegate(SetStatus);
                theWindow.Invoke(d, s);
            }
            else
            {
                theWindow.Status = s;
            }
        }

        void SetProgress(int v)
        {
            if (theWindow.InvokeRequired)
            {
                doSetProgressDelegate d = new doSetProgressDelegate(SetProgress);
                theWindow.Invoke(d, v);
            }
            else
            {
                theWindow.Progress = v;
            }
        }
        void SetProgressWaiting(bool v)
        {
            if (theWindow.InvokeRequired)
            {
                doSetProgressWaitingDelegate d = new doSetProgressWaitingDelegate(SetProgressWaiting);
                theWindow.Invoke(d, v);
            }
            else
            {
                // Unlike Progress, the waiting state is passed to a MainWindow method rather than
                // assigned to a property.
                theWindow.ProgressWaiting(v);
            }
        }

        void SetDownloadProgress(int v)
        {
            if (theWindow.InvokeRequired)
            {
                doSetDownloadProgressDelegate d = new doSetDownloadProgressDelegate(SetDownloadProgress);
                theWindow.Invoke(d, v);
            }
            else
            {
                // Download progress is a separate value from Progress, so one window can show the
                // overall and the download figures side by side.
                theWindow.DownloadProgress = v;
            }
        }

        void SetDownloadProgressWaiting(bool v)
        {
            if (theWindow.InvokeRequired)
            {
                doSetDownloadProgressWaitingDelegate d = new doSetDownloadProgressWaitingDelegate(SetDownloadProgressWaiting);
                theWindow.Invoke(d, v);
            }
            else
            {
                theWindow.DownloadProgressWaiting(v);
            }
        }
    }

    // New EventHandler pass new waiting state being set
    public class ProgressWaitingEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the on/off waiting state for both the overall and the download waiting events.
        /// </summary>
        private bool progressWaiting;
        // Other classes can create new args with the new value
        public ProgressWaitingEventArgs(bool newValue)
        {
            progressWaiting = newValue;
        }
        // Expose the one value via the getter/setter properties
        public bool ProgressWaiting
        {
            get { return (progressWaiting); }
            set { progressWaiting = value; }
        }
    }

    // New EventHandler pass new percentage being set
    public class ProgressEventArgs : EventArgs
    {
        private int progress;
        // Other classes can create new args with the new value
        public ProgressEventArgs(int newValue)
        {
            progress = newValue;
        }
        // Expose the one value via the getter/setter properties
        public int Progress
        {
            get { return (progress); }
            // Because the setter is public, a handler can change the value, and later subscribers
            // to the same event that receive the same args object then see the changed number.
            set { progress = value; }
        }
    }

    // New EventHandler to pass the information needed to update the status value
    public class StatusEventArgs : EventArgs
    {
        private string status;
        // Other classes can create new args with the new status
        public StatusEventArgs(string s)
        {
            status = s;
        }
        // Expose the one value via the getter/setter properties
        public string Status
        {
            get { return (status); }
            set { status = value; }
        }
    }

    // New EventHandler to pass the progress info value - for installer
    public class ProgressInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the text that SetProgressInfo places in MainWindow's ProgressInfo.
        /// </summary>
        private string _progressInfo;
        // Other classes can create new args with the new status
        public ProgressInfoEventArgs(string s)
        {
            _progressInfo = s;
        }
        // Expose the one value via the getter/setter properties
        public string ProgressInfo
        {
            get { return (_progressInfo); }
            set { _progressInfo = value; }
        }
    }

    /// <summary>
    /// Helpers shared by the window code; the constructor uses GetAssemblyIcon for its default
    /// icon.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns an Icon with the embedded .ico of the process assembly
        /// </summary>
        /// <returns>Icon or null</returns>
        public static Icon GetAssemblyIcon()
        {
            try
            {
                // The resource name must match the embedded .ico exactly, namespace and folder
                // included; otherwise no stream is found and no icon is built from it.
                using (Stream iconStream = 
                    Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixtelin.UpdateManagerUI.Resources.Ixtelin_Application.ico"))
                {
                    // Returning from inside the using block still disposes the stream once the
                    // Icon has been constructed.
                    return new Icon(iconStream);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while opening the resource or building the icon is logged
                // at debug level only, and null is returned, so callers must accept a null icon.
                _logger.Debug(ex);
                return null;
            }
        }

        /// <summary>
        /// In this static initializer, GetCurrentMethod refers to the class's own static
        /// initialization, so DeclaringType is Utilities and log entries are tagged with it.
        /// </summary>
        private static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
