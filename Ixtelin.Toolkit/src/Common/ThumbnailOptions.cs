/*
 * Flags combined for thumbnail requests; ResizeToFit is zero, meaning no flag is set.
 */
namespace Ixtelin.Toolkit.Common
{
    using System;

    [Flags]
    public enum ThumbnailOptions
    {
        ResizeToFit = 0,
        BiggerSizeOk = 1,
        InMemoryOnly = 2,
        IconOnly = 4,
        ThumbnailOnly = 8,
        InCacheOnly = 0x10
    }
}
