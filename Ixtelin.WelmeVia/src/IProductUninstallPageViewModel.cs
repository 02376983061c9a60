/*
 * Contract for the uninstall page: a flattened list of module view models, the selected entry, and
 * commands to go back, select all and uninstall. CommandGoBack has a setter, so the owner can
 * replace the back action after construction.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Ixtelin.WelmeVia.Annotations;
using System.Collections.ObjectModel;
using System.Windows;

namespace Ixtelin.WelmeVia
{
    public interface IProductUninstallPageViewModel : IViewModel, ICancellationPromptViewModel
    {
        DelegateCommand CommandGoBack { get; set; }
        DelegateCommand CommandSelectAll { get; }
        DelegateCommand CommandUninstall { get; }
        ISoftwareModuleViewModel SelectedSoftwareModule { get; set; }
        ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }
    }
}
