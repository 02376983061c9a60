/*
 * Code-behind for the uninstall-all view, which binds the given view model as DataContext and
 * shows its error prompts as modal message boxes.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Ixtelin.WelmeVia
{
    public partial class UninstallAllView : IxtelinWindowControlBase, IView
    {
        public UninstallAllView(IUninstallAllViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            ViewModel = vm;
            vm.ErrorMessagePromptRequest.Raised += ErrorMessagePromptRequestOnRaised;
        }

        public IViewModel ViewModel { get; private set; }
        
        /// <summary>
        /// Show popup message
        /// </summary>
        private void ErrorMessagePromptRequestOnRaised(object sender, InteractionRequestedEventArgs args)
        {
            // The prompt is queued to the UI thread's dispatcher, and the callback is started
            // asynchronously only after the box is dismissed.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MessageBox.Show(Application.Current.MainWindow, args.Context.Content.ToString(), args.Context.Title, MessageBoxButton.OK);
                args.Callback.BeginInvoke(null, null);
            }));
        }
    }
}
