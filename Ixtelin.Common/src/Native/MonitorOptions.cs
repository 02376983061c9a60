namespace Ixtelin.Common.Native
{
    /// <summary>
    /// What MonitorFromPoint returns when the point is on no monitor.
    /// </summary>
    public enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTOPRIMARY = 0x00000001,
        MONITOR_DEFAULTTONEAREST = 0x00000002
    }
}
