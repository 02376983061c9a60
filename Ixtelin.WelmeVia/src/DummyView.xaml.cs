/*
 * Hosts an injected dummy view model, using it both as the XAML binding source and as the IView
 * view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Interaction logic for DummyView.xaml
    /// </summary>
    public partial class DummyView : IxtelinWindowControlBase, IView
    {
        public DummyView(IDummyViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            this.ViewModel = viewModel;
        }
        /// <summary>
        /// Get-only, so it stays fixed after construction.
        /// </summary>
        public IViewModel ViewModel { get; }
    }
}
