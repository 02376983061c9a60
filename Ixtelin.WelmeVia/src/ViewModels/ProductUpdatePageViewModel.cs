using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The update choice: the installed modules for which the server has a newer version, all
    /// selected; update hands them to the installation page like the product page's install.
    /// </summary>
    public class ProductUpdatePageViewModel : ProductPageViewModel, IProductUpdatePageViewModel
    {
        public ProductUpdatePageViewModel(SoftwareModulesList softwareModulesList, InstallerSession session, IEventAggregator eventAggregator)
            : base(softwareModulesList, session, eventAggregator)
        {
            CommandGoBack = new DelegateCommand(() => Navigate(NavigationDirection.Backward));
            foreach (var module in SoftwareModules)
            {
                module.HighlightUpdateVersion = true;
            }
        }

        public ICommand CommandGoBack { get; private set; }

        public DelegateCommand CommandUpdate => CommandInstall;

        protected override bool Offers(ISoftwareModule module)
        {
            return module.IsModuleInstalled() && module.IsServerVersionNewer();
        }

        protected override bool Preselects(ISoftwareModuleViewModel module)
        {
            return true;
        }
    }
}
