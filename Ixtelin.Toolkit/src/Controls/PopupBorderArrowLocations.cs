/*
 * Side of a popup border that carries its arrow: Top, Left, Right or Bottom.
 */
namespace Ixtelin.Toolkit.Controls
{
    public enum PopupBorderArrowLocations
    {
        Top,
        Left,
        Right,
        Bottom
    }
}
