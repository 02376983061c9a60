using System;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Cross-promotion material a module carries in its manifest.
    /// </summary>
    [Serializable]
    public class Promotion
    {
    }
}
