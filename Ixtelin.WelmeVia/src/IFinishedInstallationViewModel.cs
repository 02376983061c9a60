/*
 * Contract for the view model shown after installation: a command to exit, a command that takes
 * the URL to open as its string parameter, two Confirmation interaction requests the view raises
 * as prompts, and a collection of launchable apps whose visibility is exposed as a separate flag.
 */
using System.Windows;
using System.Security.Principal;
using System.Collections.ObjectModel;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Unity;
using Ixtelin.WelmeVia.Annotations;

namespace Ixtelin.WelmeVia
{
    public interface IFinishedInstallationViewModel : IViewModel
    {
        DelegateCommand CommandExitApplication { get; }
        DelegateCommand<string> CommandLaunchUrl { get; }
        InteractionRequest<Confirmation> ConfirmationPromptRequest { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        bool IsLaunchAppsVisible { get; }
        ObservableCollection<LaunchAppsViewModel> LaunchAppsViewModels { get; }
    }
}
