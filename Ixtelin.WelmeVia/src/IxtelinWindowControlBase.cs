using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Base of the installer's pages, which the main window shows one at a time.
    /// </summary>
    public class IxtelinWindowControlBase : UserControl
    {
    }
}
