using System;
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// What ProductPageView reads from its concrete view model (it casts to this class): the modules
    /// to show although not selected, and the selection change it follows.
    /// </summary>
    public partial class ProductPageViewModel
    {
        public HashSet<string> PreselectModules { get; set; }

        public event EventHandler<List<ISoftwareModuleViewModel>> SelectionChanged;
    }

    /// <summary>
    /// One installed app that the finished page offers to launch.
    /// </summary>
    public partial class LaunchAppsViewModel : IViewModel
    {
    }

    /// <summary>
    /// The placeholder page's view model: the page shows nothing.
    /// </summary>
    public class DummyViewModel : IDummyViewModel
    {
    }
}
