// Stand-in for the host's Ixtelin.Synapse3.CommonViews assembly: the stream-mix and input
// views the device plug-in (Ixtelin.Device.UI) shows. Plain empty controls; there is no audio device here.
using System.Windows.Controls;

namespace Ixtelin.Synapse3.CommonViews.Broadcaster.StreamMixer
{
    public class StreamMix : UserControl
    {
    }

    public class PlaybackMix : UserControl
    {
    }
}

namespace Ixtelin.Synapse3.CommonViews.Broadcaster.Input
{
    public class InputChannels : UserControl
    {
    }
}
