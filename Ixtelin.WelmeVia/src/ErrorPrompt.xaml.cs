using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Error overlay with Retry and Cancel; it takes the page's DataContext.
    /// </summary>
    public partial class ErrorPrompt : UserControl
    {
        public ErrorPrompt()
        {
            InitializeComponent();
        }
    }
}
