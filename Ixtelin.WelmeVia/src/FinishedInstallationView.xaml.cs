/*
 * Hosts the finished-installation screen and binds it to its view model. A confirmation request
 * opens a modal restart prompt and records whether restart was chosen. An error request shows an
 * OK message box on the UI thread, and each handler starts the request's callback once the user is
 * done.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Ixtelin.WelmeVia
{
    public partial class FinishedInstallationView : IxtelinWindowControlBase, IView
    {
        public FinishedInstallationView(IFinishedInstallationViewModel viewModel)
        {
            this.InitializeComponent();

            this.DataContext = viewModel;

            ViewModel = viewModel;

            viewModel.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
            viewModel.ConfirmationPromptRequest.Raised += ConfirmationPromptRequestOnRaised;
        }

        public IViewModel ViewModel { get; }
        
        private void ConfirmationPromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // Owned by the main window and shown with ShowDialog, so RestartClicked is read only
            // after the prompt has closed.
            var restartPromptWindow = new RestartPromptWindow();
            restartPromptWindow.Owner = System.Windows.Application.Current.MainWindow;
            restartPromptWindow.ShowDialog();

            ((Confirmation)args.Context).Confirmed = restartPromptWindow.RestartClicked;
			
            // Confirmed is whatever RestartClicked reports; a context that is not a Confirmation
            // makes the cast throw.
            args.Callback.BeginInvoke(null, null);
        }

        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {            
            // Queued on the dispatcher, so the raiser does not wait, and the callback starts only
            // after OK is pressed.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, args.Context.Content.ToString(),
                        args.Context.Title, System.Windows.MessageBoxButton.OK);

                    args.Callback.BeginInvoke(null, null);
                }));
        }
    }
}
