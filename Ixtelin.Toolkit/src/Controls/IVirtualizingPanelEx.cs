/*
 * Scroll-info panel that can be linked to a parent panel of the same kind.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System.Windows.Controls.Primitives;

    public interface IVirtualizingPanelEx : IScrollInfo
    {
        IVirtualizingPanelEx ParentVirtualizingPanel { get; set; }
    }
}
