/*
 * How a popup opens: on mouse hover, on mouse click, or manually.
 */
namespace Ixtelin.Toolkit.Controls
{
    public enum PopupOpenModes
    {
        MouseOver,
        MouseClick,
        Manual
    }
}
