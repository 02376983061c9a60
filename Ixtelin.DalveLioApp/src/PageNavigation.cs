using System;
using System.Collections.Generic;
using Ixtelin.WelmeVia;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace Ixtelin.DalveLioApp
{
    /// <summary>
    /// The shell's page history, apart from the window: Forward goes to the page PageFlow names,
    /// Backward to the page shown before. As in region navigation, a page shown before is shown again
    /// unless its view model declines (IsNavigationTarget); a view model that is INavigationAware hears
    /// OnNavigatedFrom/OnNavigatedTo. The caller says what a page is: createPage makes one, viewModelOf
    /// gives its view model, show puts it on screen.
    /// </summary>
    public class PageNavigation
    {
        private readonly IUnityContainer container;
        private readonly Func<InstallerPage, object> createPage;
        private readonly Stack<InstallerPage> history = new Stack<InstallerPage>();
        private readonly Dictionary<InstallerPage, object> pages = new Dictionary<InstallerPage, object>();
        private readonly Action<object> show;
        private readonly Func<object, object> viewModelOf;

        public PageNavigation(IUnityContainer container, Func<InstallerPage, object> createPage, Func<object, object> viewModelOf, Action<object> show)
        {
            this.container = container;
            this.createPage = createPage;
            this.viewModelOf = viewModelOf;
            this.show = show;
        }

        public InstallerPage Current { get; private set; }

        /// <summary>
        /// The view model of the page shown; null before the first.
        /// </summary>
        public object CurrentViewModel { get; private set; }

        public void Navigate(NavigationDirection direction)
        {
            if (direction == NavigationDirection.Backward)
            {
                if (history.Count > 0)
                {
                    Show(history.Pop());
                }

                return;
            }

            var next = PageFlow.Forward(Current, PageFlow.GetState(container, CurrentViewModel));
            if (next != Current)
            {
                history.Push(Current);
                Show(next);
            }
        }

        public void Show(InstallerPage page)
        {
            var context = new NavigationContext(new Uri(page.ToString(), UriKind.Relative));
            (CurrentViewModel as INavigationAware)?.OnNavigatedFrom(context);

            object shown;
            if (!pages.TryGetValue(page, out shown) || (viewModelOf(shown) as INavigationAware)?.IsNavigationTarget(context) == false)
            {
                shown = createPage(page);
                pages[page] = shown;
            }

            Current = page;
            CurrentViewModel = viewModelOf(shown);
            show(shown);
            (CurrentViewModel as INavigationAware)?.OnNavigatedTo(context);
        }
    }
}
