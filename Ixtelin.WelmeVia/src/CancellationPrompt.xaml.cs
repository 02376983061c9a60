using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Overlay asking whether to cancel; it takes the page's DataContext.
    /// </summary>
    public partial class CancellationPrompt : UserControl
    {
        public CancellationPrompt()
        {
            InitializeComponent();
        }
    }
}
