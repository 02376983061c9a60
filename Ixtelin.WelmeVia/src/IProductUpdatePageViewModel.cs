/*
 * Contract for the update page. It keeps modules both as a top-level collection and as a flattened
 * list, and offers select-all and update commands along with disk-space figures and a total
 * download size.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Ixtelin.WelmeVia.Annotations;

namespace Ixtelin.WelmeVia
{
    public interface IProductUpdatePageViewModel : IViewModel, ICancellationPromptViewModel
    {
        bool AllowInstallation { get; }
        long AvailableSpace { get; }
        ICommand CommandGoBack { get; }
        DelegateCommand CommandSelectAll { get; }
        DelegateCommand CommandUpdate { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        /// <summary>
        /// Read-only here; the implementation decides when every module counts as selected.
        /// </summary>
        bool IsAllSelected { get; }
        long RequiredSpace { get; }
        ISoftwareModuleViewModel SelectedSoftwareModule { get; set; }
        ObservableCollection<ISoftwareModuleViewModel> SoftwareModules { get; set; }
        ObservableCollection<ISoftwareModuleViewModel> SoftwareModulesFlattened { get; set; }
        int TotalDownloadSize { get; set; }

        /// <summary>
        /// A plain EventHandler carries no data, so handlers must read the collections again to see
        /// what changed.
        /// </summary>
        event EventHandler SoftwareModulesChanged;
    }
}
