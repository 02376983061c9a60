/*
 * Popup alignment choices: Left, Top, Right, Bottom or Center.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System.Windows;

    public enum PopupAlignments
    {
        Left,
        Top,
        Right,
        Bottom,
        Center
    }
}
