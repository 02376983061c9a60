/*
 * Code-behind for a WPF uninstall page whose view model is set once as both DataContext and
 * ViewModel; list item handlers toggle a module's selection on click and report the hovered
 * module, and the wheel handler scrolls by the raw wheel delta.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixtelin.WelmeVia.Views
{
	public partial class ProductUninstallPageView : IxtelinWindowControlBase, IProductPageView
	{
		private IProductUninstallPageViewModel viewModel;

		public ProductUninstallPageView(IProductUninstallPageViewModel vm)
		{
			InitializeComponent();
			// DataContext receives vm as given, while the setter stores null when vm is not an
			// IProductUninstallPageViewModel.
			this.DataContext = this.ViewModel = vm;
		}

		public IViewModel ViewModel
		{
			get
			{
				return this.viewModel;
			}
			private set
			{
				this.viewModel = value as IProductUninstallPageViewModel;
			}
		}

		public void OnSoftwareModuleMouseDown(ListBoxItem item)
		{
			var vm = item.Content as ISoftwareModuleViewModel;
			if (vm != null && vm.AllowSelect)
			{
				vm.IsSelected = !vm.IsSelected;
			}
		}

		public void OnSoftwareModuleMouseEnter(ListBoxItem item)
		{
			var vm = item.Content as ISoftwareModuleViewModel;
			// Items whose content is not a module view model set SelectedSoftwareModule to null.
			this.viewModel.SelectedSoftwareModule = vm;
		}

		private void PanelNoSpaceOnMouseEnter(object sender, MouseEventArgs e)
		{
			if (this.PopupNoSpace.IsOpen)
			{
				// Closing first makes the popup open again even when it is already showing.
				this.PopupNoSpace.IsOpen = false;
			}

			this.PopupNoSpace.IsOpen = true;
		}

		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			// inverse the delta and then apply to the vertical change of the scroll viewer
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			// Marking the event handled stops the default wheel scrolling, so one notch with delta
			// 120 moves the offset up by exactly 120.
			e.Handled = true;
		}
	}
}
