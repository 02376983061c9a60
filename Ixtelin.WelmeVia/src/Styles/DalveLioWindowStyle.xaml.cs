/*
 * Lets the user drag a window by pressing the left mouse button on a styled element whose Tag
 * holds that Window; DragMove runs only while that button is down.
 */
using System.Windows;
using System.Windows.Input;

namespace Ixtelin.WelmeVia
{
    public partial class DalveLioWindowStyle : ResourceDictionary
    {
        private void IxtelinWindowOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var elem = sender as FrameworkElement;
            if (elem != null)
            {
                var window = elem.Tag as Window;
                if (window != null && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    window.DragMove();
                }
            }
        }
    }
}
