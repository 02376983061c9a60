/*
 * Contract for the page that runs downloads and installs. Besides the base view model, it takes on
 * cancellation-prompt behaviour and the network-error cancel and retry commands. It holds one
 * IModuleInstallViewModel per module, plus marketing material stepped through with next and
 * previous commands. Progress reaches the view as header and button text, a remaining-time
 * estimate and visibility flags that decide which controls show.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Timers;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Unity;
using Microsoft.WindowsAPICodePack.Dialogs;
using Ixtelin.WelmeVia.Annotations;

namespace Ixtelin.WelmeVia
{
    public interface IInstallationPageViewModel : IViewModel, ICancellationPromptViewModel, INetworkErrorViewModel
    {
        DelegateCommand CommandGoBack { get; }
        DelegateCommand CommandGoToNextMarketingMaterial { get; }
        DelegateCommand CommandGoToPreviousMarketingMaterial { get; }
        DelegateCommand CommandStartDownloads { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
        string ErrorPromptHeader { get; }
        string ErrorPromptMessage { get; }
        TimeSpan InstallationTimeLeft { get; }
        bool IsCancelVisible { get; }
        bool IsErrorVisible { get; }
        bool IsGoBackVisible { get; }
        bool IsStartDownloadsVisible { get; }
        /// <summary>
        /// The position number and SelectedMarketingMaterial both describe the current entry in
        /// MarketingMaterials, which the next and previous commands move through.
        /// </summary>
        int MarketingMaterialItemNumber { get; }
        ObservableCollection<MarketingMaterial> MarketingMaterials { get; set; }
        ObservableCollection<IModuleInstallViewModel> Modules { get; set; }
        string ProgressHeader { get; }
        string ProgressButton { get; }
        string ProgressionButtonToolTip { get; }
        MarketingMaterial SelectedMarketingMaterial { get; set; }
        string Status { get; set; }
    }
}
