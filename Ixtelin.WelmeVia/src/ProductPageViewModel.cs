/*
 * Contract for the product selection page and for its view. The view model keeps modules as a tree
 * and as a flattened list, tracks the install location with a reset command, and exposes available
 * and required disk space that bear on whether installation is allowed. The view interface passes
 * mouse-down and mouse-enter on a module's ListBoxItem back to the view's own code.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using Microsoft.Practices.Prism.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Annotations;

namespace Ixtelin.WelmeVia
{
    public interface IProductPageViewModel : IViewModel, ICancellationPromptViewModel
    {
        bool AllowInstallation { get; }
        long AvailableSpace { get; }
        /// <summary>
        /// CanSetInstallLocation and IsResetInstallFolderVisible govern whether the folder can be
        /// changed and reset from the view.
        /// </summary>
        bool CanSetInstallLocation { get; }
        DelegateCommand CommandInstall { get; }
        ICommand CommandResetInstallFolder { get; }
        DelegateCommand CommandSelectAll { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        string InstallLocation { get; set; }
        bool IsAllSelected { get; }
        bool IsResetInstallFolderVisible { get; }
        /// <summary>
        /// Both space figures are long, unlike the int TotalDownloadSize.
        /// </summary>
        long RequiredSpace { get; }
        ISoftwareModuleViewModel SelectedSoftwareModule { get; set; }
        ObservableCollection<ISoftwareModuleViewModel> SoftwareModules { get; set; }
        ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }
        int TotalDownloadSize { get; set; }

        /// <summary>
        /// A plain EventHandler with no payload tells the view to hide the location customisation
        /// controls.
        /// </summary>
        event EventHandler CustomizeLocationShouldInvisible;
        event EventHandler SoftwareModulesChanged;
    }

    public interface IProductPageView : IView
    {
        /// <summary>
        /// Takes the WPF ListBoxItem itself, so the view works from the item that raised the mouse
        /// event.
        /// </summary>
        void OnSoftwareModuleMouseDown(ListBoxItem item);
        void OnSoftwareModuleMouseEnter(ListBoxItem item);
    }
}
