// Stand-in for the host's Ixtelin.Synapse3.ProfileControl assembly: the profile drop-down of
// the device plug-in (Ixtelin.Device.UI). A plain control; the host's drop-down raises ReloadProfiles.
using System;
using System.Windows.Controls;

namespace Ixtelin.Synapse3.ProfileControl
{
    public class ProfileDetails : UserControl
    {
        public event Action ReloadProfiles;
    }
}
