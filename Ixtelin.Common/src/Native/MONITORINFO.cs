namespace Ixtelin.Common.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 MONITORINFO. A class, so GetMonitorInfo fills the instance it is handed; cbSize is
    /// preset to the structure's size, as the API requires.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor = new RECT();
        public RECT rcWork = new RECT();
        public int dwFlags = 0;
    }
}
