/*
 * Contract for the uninstall-everything flow. It offers commands to start, cancel, restart and
 * exit, a link the user can follow, the list of installed modules and an overall progress value.
 * Because it implements Prism's INavigationAware, the region manager calls it when the view is
 * navigated to or away from.
 */
using System;
using System.Windows.Input;
using System.Windows;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;
using Unity;

using System.Xml.Serialization;
using System.Xml.XPath;
using Ixtelin.WelmeVia.Annotations;

namespace Ixtelin.WelmeVia
{
    public interface IUninstallAllViewModel : IViewModel, INavigationAware
    {
        ICommand CommandCancelUninstallation { get; }
        ICommand CommandExit { get; }
        DelegateCommand<string> CommandLaunchUrl { get; }
        ICommand CommandStartProcessAgain { get; }
        ICommand CommandUninstallAll { get; }
        string DownloadLinkText { get; set; }
        /// <summary>
        /// DownloadLinkTextUri is read-only while DownloadLinkText can be set.
        /// </summary>
        Uri DownloadLinkTextUri { get; }
        string DownloadLinkUrl { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        SoftwareModulesList InstalledModulesList { get; }
        /// <summary>
        /// The awaiting, uninstalling and finished flags name the stages of the flow, and the view
        /// binds its panels to them.
        /// </summary>
        bool IsAwaitingDecision { get; }
        bool IsFinishedUninstalling { get; }
        bool IsUninstalling { get; }
        bool StackPanelFinishingUninstalling { get; }
        bool StackPanelFinishingUninstalling2 { get; }
        double UninstallProgress { get; }
    }
}
