/*
 * Small view and view-model contracts. They cover network-error retry and cancel, product info
 * with a next command, a product initialization page that raises events when navigation to or away
 * from it begins, and a failed-installation screen with two prompts. IView links any view to its
 * IViewModel.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Interactivity.InteractionRequest;
using Microsoft.Practices.Prism.Regions;

namespace Ixtelin.WelmeVia
{
    public interface INetworkErrorViewModel : IViewModel
    {
        ICommand CommandCancelInstallation { get; }
        ICommand CommandRetry { get; }
    }

    public interface IProductInfoViewModel : IViewModel, ICancellationPromptViewModel
    {
        ICommand CommandGoToNext { get; }
        ProductInfo ProductInfo { get; set; }
    }

    public interface IProductInitializationViewModel : INavigationAware, IViewModel
    {
        /// <summary>
        /// Raised when navigation starts, so listeners can react before the page changes.
        /// </summary>
        event EventHandler NavigateAwayStartingEvent;
        event EventHandler NavigateToStartingEvent;

        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
    }

    public interface IView
    {
        IViewModel ViewModel { get; }
    }

    /// <summary>
    /// Adds no members; it only gives a distinct interface type that is still an IViewModel.
    /// </summary>
    public interface IDummyViewModel : IViewModel
    {
    }

    public interface IFailedInstallationViewModel : IViewModel
    {
        InteractionRequest<Confirmation> ConfirmationPromptRequest { get; }
        InteractionRequest<Confirmation> ErrorMessagePromptRequest { get; }
    }
}
