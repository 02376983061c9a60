namespace Ixtelin.Common.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Win32 POINT, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;

        public POINT(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
