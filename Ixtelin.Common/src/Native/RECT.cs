namespace Ixtelin.Common.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 RECT; right and bottom are exclusive.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
