using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Ixtelin.WelmeVia;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// Shows one page at a time in the main window's content area. The page's view model publishes
    /// NavigatePageEvent: Forward goes to the page PageFlow names, Backward to the page shown before.
    /// Each page is created by the container (which hands it its view model) and kept for when it is
    /// shown again; a view model that is INavigationAware hears OnNavigatedFrom/OnNavigatedTo.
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
        private readonly Stack<InstallerPage> history = new Stack<InstallerPage>();
        private readonly ContentControl host;
        private readonly Dictionary<InstallerPage, object> views = new Dictionary<InstallerPage, object>();
        private readonly Window window;
        private InstallerPage current;

        public PageNavigator(IUnityContainer container, Window window, ContentControl host)
        {
            this.container = container;
            this.window = window;
            this.host = host;

            var events = container.Resolve<IEventAggregator>();
            // Publishers may be on any thread; pages change on the window's.
            events.GetEvent<NavigatePageEvent>().Subscribe(args => OnUiThread(() => Navigate(args.Direction)));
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
            Show(PageFlow.FirstPage);
        }

        private void Navigate(NavigationDirection direction)
        {
            if (direction == NavigationDirection.Backward)
            {
                if (history.Count > 0)
                {
                    Show(history.Pop());
                }

                return;
            }

            var next = PageFlow.Forward(current, PageFlow.GetState(container, (host.Content as IView)?.ViewModel));
            if (next != current)
            {
                history.Push(current);
                Show(next);
            }
        }

        private void Show(InstallerPage page)
        {
            var context = new NavigationContext(new Uri(PageViews[page].Name, UriKind.Relative));
            ((host.Content as IView)?.ViewModel as INavigationAware)?.OnNavigatedFrom(context);

            // As in region navigation, a page shown before is shown again unless its view model
            // declines (IsNavigationTarget); then a new one is created.
            object view;
            if (!views.TryGetValue(page, out view) ||
                (((view as IView)?.ViewModel as INavigationAware)?.IsNavigationTarget(context) == false))
            {
                view = container.Resolve(PageViews[page]);
                views[page] = view;
            }

            current = page;
            host.Content = view;
            ((view as IView)?.ViewModel as INavigationAware)?.OnNavigatedTo(context);
        }

        private void OnUiThread(Action action)
        {
            window.Dispatcher.BeginInvoke(action);
        }
    }
}
