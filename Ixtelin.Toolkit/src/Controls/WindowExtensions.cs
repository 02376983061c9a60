using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Ixtelin.Common.Native;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// Attached properties for windows.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Identifies the WindowStyleNonePatch attached property.
        /// </summary>
        public static readonly DependencyProperty WindowStyleNonePatchProperty = DependencyProperty.RegisterAttached(
            "WindowStyleNonePatch",
            typeof(object),
            typeof(WindowExtensions),
            new PropertyMetadata(null, WindowStyleNonePatchChanged));

        /// <summary>
        /// WindowStyleNonePatchs the changed.
        /// </summary>
        /// <param name="obj">Dependency object win window</param>
        /// <param name="e">dependecy property args</param>
        private static void WindowStyleNonePatchChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Window window = obj as Window;
            if (window != null)
            {
                // Detaching before attaching keeps the hook from being added twice when the
                // property is set again on the same window.
                window.SourceInitialized -= new EventHandler(Window_SourceInitialized);
                // Any value change wires the hook, including setting it back to null; the value
                // itself is never read.
                window.SourceInitialized += new EventHandler(Window_SourceInitialized);
            }
        }

        /// <summary>
        /// Gets the window style none patch.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns>The patch value.</returns>
        public static object GetWindowStyleNonePatch(Window window)
        {
            return window.GetValue(WindowStyleNonePatchProperty);
        }

        /// <summary>
        /// Sets the window style none patch.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="value">The value.</param>
        public static void SetWindowStyleNonePatch(Window window, object value)
        {
            window.SetValue(WindowStyleNonePatchProperty, value);
        }

        /// <summary>
        /// Windows the source initialized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        static void Window_SourceInitialized(object sender, EventArgs e)
        {
            // This runs at SourceInitialized, when the native handle first exists, so it must be
            // wired before the window is shown.
            IntPtr hwnd = new WindowInteropHelper(sender as Window).Handle;
            // The hook lets the window adjust its maximized bounds before Windows applies them.
            HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WindowProc));
        }

        /// <summary>
        /// Windows the proc.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="msg">The MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <returns>Always zero.</returns>
        static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // Only the min/max query is altered; every other message passes through.
                case 0x0024:/* WM_GETMINMAXINFO */
                    WmGetMinMaxInfo(hwnd, lParam);
                    break;
            }

            // handled is never set, so WPF and the default window procedure still process the
            // message after this hook.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Windows the max min information.
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        /// <param name="lParam">The l param.</param>
        static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            POINT lMousePosition;
            // The cursor position picks the monitor; the return value is not checked.
            User32.GetCursorPos(out lMousePosition);

            // MonitorFromPoint at (0, 0) with DEFAULTTOPRIMARY always yields the primary monitor,
            // whose work area excludes the taskbar.
            IntPtr lPrimaryScreen = User32.MonitorFromPoint(new POINT(0, 0), MonitorOptions.MONITOR_DEFAULTTOPRIMARY);
            MONITORINFO lPrimaryScreenInfo = new MONITORINFO();
            // If the monitor query fails, the structure stays untouched and Windows uses its
            // default maximized bounds.
            if (User32.GetMonitorInfo(lPrimaryScreen, lPrimaryScreenInfo) == false)
            {
                return;
            }

            IntPtr lCurrentScreen = User32.MonitorFromPoint(lMousePosition, MonitorOptions.MONITOR_DEFAULTTONEAREST);
            // The struct is copied out, changed, and written back below; changes to the copy alone
            // would have no effect.
            MINMAXINFO lMmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));

            // The bounds are the work area of the monitor under the cursor, placed relative to that
            // monitor's origin (the primary monitor's origin is 0, 0).
            if (lPrimaryScreen.Equals(lCurrentScreen) == true)
            {
                lMmi.ptMaxPosition.x = lPrimaryScreenInfo.rcWork.left;
                lMmi.ptMaxPosition.y = lPrimaryScreenInfo.rcWork.top;
                // Size is the work-area width; for a work area from 0 to 1920 with a taskbar
                // taking 40 of 1080 pixels, the result is 1920 by 1040.
                lMmi.ptMaxSize.x = lPrimaryScreenInfo.rcWork.right - lPrimaryScreenInfo.rcWork.left;
                lMmi.ptMaxSize.y = lPrimaryScreenInfo.rcWork.bottom - lPrimaryScreenInfo.rcWork.top;
            }
            else
            {
                MONITORINFO lCurrentScreenInfo = new MONITORINFO();
                if (User32.GetMonitorInfo(lCurrentScreen, lCurrentScreenInfo) == false)
                {
                    return;
                }
                lMmi.ptMaxPosition.x = lCurrentScreenInfo.rcWork.left - lCurrentScreenInfo.rcMonitor.left;
                lMmi.ptMaxPosition.y = lCurrentScreenInfo.rcWork.top - lCurrentScreenInfo.rcMonitor.top;
                lMmi.ptMaxSize.x = lCurrentScreenInfo.rcWork.right - lCurrentScreenInfo.rcWork.left;
                lMmi.ptMaxSize.y = lCurrentScreenInfo.rcWork.bottom - lCurrentScreenInfo.rcWork.top;
            }

            // The final argument frees the old data at lParam before copying; MINMAXINFO holds
            // only POINT values, so nothing is released.
            Marshal.StructureToPtr(lMmi, lParam, true);
        }
    }
}
