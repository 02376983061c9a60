/*
 * Shows the network-error screen, bound to its view model, and handles no interaction requests.
 */
namespace Ixtelin.WelmeVia
{
    public partial class NetworkErrorView : IxtelinWindowControlBase, IView
    {
        public NetworkErrorView(INetworkErrorViewModel vm)
        {
            this.InitializeComponent();

            this.DataContext = vm;

            ViewModel = vm;
        }

        public IViewModel ViewModel { get; private set; }
    }
}
