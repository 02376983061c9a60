using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Shown when the server's manifest can't be had: retry goes back to the splash, which downloads
    /// it again; cancel ends the program.
    /// </summary>
    public class NetworkErrorViewModel : ViewModelBase, INetworkErrorViewModel
    {
        public NetworkErrorViewModel(InstallerSession session, IEventAggregator eventAggregator)
        {
            CommandRetry = new DelegateCommand(() => eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(NavigationDirection.Forward)));
            CommandCancelInstallation = new DelegateCommand(session.RequestExit);
        }

        public ICommand CommandCancelInstallation { get; private set; }
        public ICommand CommandRetry { get; private set; }
    }
}
