using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Ixtelin.WelmeVia;
using Microsoft.Practices.Prism.Events;
using Unity;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// Shows one page at a time in the main window's content area: the page's view model publishes
    /// NavigatePageEvent, PageNavigation picks the page. The task bar follows the progress events.
    /// </summary>
    public class PageNavigator
    {
        private static readonly Dictionary<InstallerPage, Type> PageViews = new Dictionary<InstallerPage, Type>
        {
            { InstallerPage.Initialization, typeof(ProductInitializationView) },
            { InstallerPage.NetworkError, typeof(NetworkErrorView) },
            { InstallerPage.ProductInfo, typeof(ProductInfoView) },
            { InstallerPage.ProductPage, typeof(ProductPageView) },
            { InstallerPage.ProductUpdatePage, typeof(ProductUpdatePageView) },
            { InstallerPage.Installation, typeof(InstallationPageView) },
            { InstallerPage.FinishedInstallation, typeof(FinishedInstallationView) },
            { InstallerPage.FailedInstallation, typeof(FailedInstallationView) },
            { InstallerPage.UninstallSelection, typeof(UninstallSelectionView) },
            { InstallerPage.ProductUninstallPage, typeof(WelmeVia.Views.ProductUninstallPageView) },
            { InstallerPage.UninstallAll, typeof(UninstallAllView) },
        };

        private readonly IUnityContainer container;
        private readonly ContentControl host;
        private readonly PageNavigation navigation;
        private readonly Window window;

        public PageNavigator(IUnityContainer container, Window window, ContentControl host)
        {
            this.container = container;
            this.window = window;
            this.host = host;
            // Each page is created by the container, which hands it its view model.
            navigation = new PageNavigation(container, page => container.Resolve(PageViews[page]), view => (view as IView)?.ViewModel, view => host.Content = view);

            var events = container.Resolve<IEventAggregator>();
            // Publishers may be on any thread; pages change on the window's.
            events.GetEvent<NavigatePageEvent>().Subscribe(args => OnUiThread(() => navigation.Navigate(args.Direction)));
            events.GetEvent<TaskbarProgressEvent>().Subscribe(args => OnUiThread(() =>
            {
                window.TaskbarItemInfo.ProgressState = args.State;
                window.TaskbarItemInfo.ProgressValue = args.Progress;
            }));
            events.GetEvent<ManifestDownloadEvent>().Subscribe(args => OnUiThread(() =>
                window.TaskbarItemInfo.ProgressState = args.IsBeginning ? TaskbarItemProgressState.Indeterminate : TaskbarItemProgressState.None));
        }

        /// <summary>
        /// Shows the placeholder page, then the splash.
        /// </summary>
        public void Start()
        {
            host.Content = container.Resolve<DummyView>();
            navigation.Show(PageFlow.FirstPage);
        }

        private void OnUiThread(Action action)
        {
            window.Dispatcher.BeginInvoke(action);
        }
    }
}
