// Stand-in for the host's Ixtelin.Synapse3.CommonResources assembly: the tab item the
// device plug-in (Ixtelin.Device.UI) puts in its tab control. A plain TabItem.
using System.Windows.Controls;

namespace Ixtelin.Synapse3.CommonResources.Common
{
    public class RzTabItem : TabItem
    {
    }
}
