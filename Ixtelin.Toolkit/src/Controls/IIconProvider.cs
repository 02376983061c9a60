/*
 * Supplies an image source for an integer icon ID and reports which IDs it supports.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System.Windows.Media;

    public interface IIconProvider
    {
        ImageSource GetIcon(int iconID);
        bool IsSupportID(int iconID);
    }
}
