/*
 * Contract for the screen that chooses between modify, repair and uninstall-all. It exposes
 * whether updates are available and whether any module is installed, and it takes part in Prism
 * navigation through INavigationAware.
 */
using System.Windows.Input;
using System.Windows;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Microsoft.WindowsAPICodePack.Dialogs;
using Ixtelin.WelmeVia.Annotations;


namespace Ixtelin.WelmeVia
{
    public interface IUninstallSelectionViewModel : IViewModel, INavigationAware
    {
        bool AreUpdatesAvailable { get; }
        ICommand CommandCancelUninstallation { get; }
        ICommand CommandModify { get; }
        DelegateCommand CommandRepair { get; }
        DelegateCommand CommandUninstallAll { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        bool IsAnySoftwareModuleInstalled { get; }
    }
}
