/*
 * Adds Children and Parents collections of the same view-model type, so the uninstall page can
 * follow module relations in both directions.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;
using Unity;
using System.Collections.ObjectModel;
using Ixtelin.WelmeVia.Annotations;
using System.Windows;

namespace Ixtelin.WelmeVia
{
    public interface IUninstallSwModViewModel : ISoftwareModuleViewModel
    {
        ObservableCollection<ISoftwareModuleViewModel> Children { get; }
        ObservableCollection<ISoftwareModuleViewModel> Parents { get; }
    }
}
