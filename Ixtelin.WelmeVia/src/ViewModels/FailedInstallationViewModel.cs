using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Shown when a module failed to download or install: retry runs the installation page again for
    /// the modules that aren't installed yet; exit asks first, then ends the program.
    /// </summary>
    public class FailedInstallationViewModel : ViewModelBase, IFailedInstallationViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly InstallerSession session;

        public FailedInstallationViewModel(InstallerSession session, IEventAggregator eventAggregator)
        {
            this.session = session;
            this.eventAggregator = eventAggregator;
            ConfirmationPromptRequest = new InteractionRequest<Confirmation>();
            ErrorMessagePromptRequest = new InteractionRequest<Confirmation>();
            CommandRetry = new DelegateCommand(Retry);
            CommandExit = new DelegateCommand(Exit);
        }

        public ICommand CommandExit { get; private set; }
        public ICommand CommandRetry { get; private set; }
        public InteractionRequest<Confirmation> ConfirmationPromptRequest { get; private set; }
        public InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; private set; }

        private void Retry()
        {
            eventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(NavigationDirection.Forward));
        }

        private void Exit()
        {
            string product = session.ProductName;
            var confirmation = new Confirmation
            {
                Title = product,
                Content = string.IsNullOrEmpty(product) ? Strings.UserCanceledMessage : string.Format(Strings.CancelPromptProductMessageFormat, product)
            };
            ConfirmationPromptRequest.Raise(confirmation, c =>
            {
                if (c.Confirmed)
                {
                    session.RequestExit();
                }
            });
        }
    }
}
