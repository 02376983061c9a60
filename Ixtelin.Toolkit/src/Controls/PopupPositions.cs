/*
 * Popup placement choices: Left, Top, Right or Bottom.
 */
namespace Ixtelin.Toolkit.Controls
{
    public enum PopupPositions
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
