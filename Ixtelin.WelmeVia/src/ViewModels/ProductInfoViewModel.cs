using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The product's introduction, taken from the manifest by the splash page; next goes to the
    /// module choice.
    /// </summary>
    public class ProductInfoViewModel : CancellationPromptViewModel, IProductInfoViewModel
    {
        public ProductInfoViewModel(InstallerSession session, IEventAggregator eventAggregator) : base(session, eventAggregator)
        {
            CommandGoToNext = new DelegateCommand(() => Navigate(NavigationDirection.Forward));
        }

        public ICommand CommandGoToNext { get; private set; }

        public ProductInfo ProductInfo
        {
            get { return Session.ProductInfo; }
            set
            {
                Session.ProductInfo = value;
                NotifyPropertyChanged("ProductInfo");
            }
        }
    }
}
