namespace Ixtelin.Common.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 MINMAXINFO, the data behind WM_GETMINMAXINFO's lParam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }
}
