/*
 * Hosts the installation-progress page and binds it to its view model. Only error requests are
 * handled: each shows an OK message box over the main window, then starts the request's callback.
 */
using System;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Ixtelin.WelmeVia
{
    public partial class InstallationPageView : IxtelinWindowControlBase, IView
    {
        public InstallationPageView(IInstallationPageViewModel vm)
        {
            this.InitializeComponent();

            this.DataContext = vm;

            ViewModel = vm;

            vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
        }

        public IViewModel ViewModel { get; private set; }

        /// <summary>
        /// Dispatched asynchronously, so the raiser returns at once; Content must not be null
        /// because ToString is called on it.
        /// </summary>
        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {            
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, 
                        args.Context.Content.ToString(),
                        args.Context.Title, System.Windows.MessageBoxButton.OK);

                    args.Callback.BeginInvoke(null, null);
                }));
        }
    }
}
