/*
 * Shows a window for an uninstall-selection view model and turns its error prompt requests into
 * modal message boxes. The constructor binds the model and subscribes to its prompt request, and
 * the handler shows each prompt on the UI thread.
 */
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using System;
using System.Windows;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Interaction logic for UninstallSelectionView.xaml
    /// </summary>
    public partial class UninstallSelectionView : IxtelinWindowControlBase, IView
    {
        public IViewModel ViewModel { get; private set; }

        public UninstallSelectionView(IUninstallSelectionViewModel vm) : base()
        {
            InitializeComponent();

            DataContext = vm;
            ViewModel = vm;

            // Only error prompts are routed here; the handler reads the title, content and
            // callback from each raised request.
            vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
        }

        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // BeginInvoke queues the dialog on the application dispatcher, so the raising code is
            // not blocked.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, args.Context.Content.ToString(),
                                args.Context.Title, MessageBoxButton.OK);
                // Runs after MessageBox.Show returns, once the user presses OK, so the callback
                // follows the dismissal.
                args.Callback.BeginInvoke(null, null);
            }));
        }
    }
}
