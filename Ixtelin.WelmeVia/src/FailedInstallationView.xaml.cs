/*
 * Hosts the failed-installation screen, binds it to its view model and answers the model's two
 * interaction requests with standard message boxes. It writes the user's yes/no answer back into
 * the request's Confirmation and then starts the request's callback.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Ixtelin.WelmeVia
{
    public partial class FailedInstallationView : IxtelinWindowControlBase, IView
    {
        public FailedInstallationView(IFailedInstallationViewModel viewModel)
        {
            this.InitializeComponent();

            // Set after InitializeComponent so the bindings declared in XAML resolve against the
            // view model.
            this.DataContext = viewModel;

            ViewModel = viewModel;

            // Each handler starts args.Callback only after the box is dismissed, so the view
            // model's continuation waits for the user's answer.
            viewModel.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
            viewModel.ConfirmationPromptRequest.Raised += ConfirmationPromptRequestOnRaised;
        }

        public IViewModel ViewModel { get; }

        private void ConfirmationPromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // Shown synchronously on the raising thread, so this call blocks until the user
            // answers; Content must not be null because ToString is called on it.
            var result = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, args.Context.Content.ToString(), args.Context.Title, System.Windows.MessageBoxButton.YesNo);

            ((Confirmation) args.Context).Confirmed = result == System.Windows.MessageBoxResult.Yes;

            // Confirmed is true only for Yes, and the cast requires the context to be a
            // Confirmation; BeginInvoke then runs the callback asynchronously.
            args.Callback.BeginInvoke(null, null);
        }

        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {            
            // Posted to the application dispatcher, so the box appears on the UI thread and the
            // raiser returns before the user dismisses it.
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
