using System;
using Microsoft.Practices.Prism.Commands;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Members the CancellationPrompt binds to: the "cancel the installation?" overlay of a page.
    /// </summary>
    public interface ICancellationPromptViewModel : IViewModel
    {
        DelegateCommand CommandCancel { get; }
        DelegateCommand CommandHideCancelPrompt { get; }
        DelegateCommand<string> CommandLaunchUrl { get; }
        DelegateCommand CommandShowCancelPrompt { get; }
        string DownloadLinkText { get; set; }
        Uri DownloadLinkTextUri { get; }
        string DownloadLinkUrl { get; }
        bool HasProduct { get; }
        bool IsCancellationPromptVisible { get; }
        string ProductMessage { get; }
    }
}
