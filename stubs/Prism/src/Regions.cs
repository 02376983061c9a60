// Stand-in for Prism 4's Microsoft.Practices.Prism.Regions (navigation contracts only), which no package source serves.
using System;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Where navigation goes: the target page's name as a relative URI.
    /// </summary>
    public class NavigationContext
    {
        public NavigationContext(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    /// <summary>
    /// A page's view model that wants to hear when it is shown or left.
    /// </summary>
    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
    }
}
