/*
 * Shows product information by binding its XAML to the supplied view model, which it also exposes
 * through IView.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
	public partial class ProductInfoView : IxtelinWindowControlBase, IView
	{
		public ProductInfoView(IProductInfoViewModel vm)
		{
			InitializeComponent();

			DataContext = vm;
			ViewModel = vm;
		}

		public IViewModel ViewModel { get; private set; }
	}
}
