using System;
using System.Diagnostics;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Ixtelin.WelmeVia.Resources;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The "cancel the installation?" overlay that several pages share: show and hide it, cancel (which
    /// ends the program unless a page does more), and the download link it offers.
    /// </summary>
    public abstract class CancellationPromptViewModel : ViewModelBase, ICancellationPromptViewModel
    {
        private bool isCancellationPromptVisible;

        protected CancellationPromptViewModel(InstallerSession session, IEventAggregator eventAggregator)
        {
            Session = session;
            EventAggregator = eventAggregator;
            CommandCancel = new DelegateCommand(Cancel);
            CommandShowCancelPrompt = new DelegateCommand(() => IsCancellationPromptVisible = true);
            CommandHideCancelPrompt = new DelegateCommand(() => IsCancellationPromptVisible = false);
            CommandLaunchUrl = new DelegateCommand<string>(LaunchUrl);
            DownloadLinkText = Strings.ResourceManager.GetString("IxtelinSoftwareUrl");
        }

        public DelegateCommand CommandCancel { get; private set; }
        public DelegateCommand CommandHideCancelPrompt { get; private set; }
        public DelegateCommand<string> CommandLaunchUrl { get; private set; }
        public DelegateCommand CommandShowCancelPrompt { get; private set; }
        public string DownloadLinkText { get; set; }
        public Uri DownloadLinkTextUri => new Uri(DownloadLinkUrl);
        public string DownloadLinkUrl => $"http://www.{DownloadLinkText}";
        public bool HasProduct => !string.IsNullOrEmpty(Session.ProductName);

        public bool IsCancellationPromptVisible
        {
            get { return isCancellationPromptVisible; }
            private set { SetProperty(ref isCancellationPromptVisible, value, "IsCancellationPromptVisible"); }
        }

        public string ProductMessage => HasProduct ? string.Format(Strings.CancelPromptProductMessageFormat, Session.ProductName) : string.Empty;

        protected IEventAggregator EventAggregator { get; private set; }
        protected InstallerSession Session { get; private set; }

        /// <summary>
        /// The prompt's "yes": the pages before the installation just end the program.
        /// </summary>
        protected virtual void Cancel()
        {
            IsCancellationPromptVisible = false;
            Session.RequestExit();
        }

        protected void Navigate(NavigationDirection direction)
        {
            EventAggregator.GetEvent<NavigatePageEvent>().Publish(new NavigatePageEventArgs(direction));
        }

        internal static void LaunchUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }
    }
}
