using System.Collections;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Ixtelin.Toolkit.Controls
{
    /// <summary>
    /// One page of an OnboardingSection. The page takes no room in the layout: Show puts its
    /// Content in a popup centred over the section, and Close takes it away. The popup is the
    /// page's logical child, so OnboardingCommands raised in the content reach the section.
    /// </summary>
    [ContentProperty("Content")]
    public class OnboardingPage : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(UIElement), typeof(OnboardingPage), new PropertyMetadata(null, ContentChanged));

        private readonly System.Windows.Controls.Primitives.Popup _popup;

        public OnboardingPage()
        {
            _popup = new System.Windows.Controls.Primitives.Popup
            {
                AllowsTransparency = true,
                Placement = PlacementMode.Center,
                StaysOpen = true,
            };
            AddLogicalChild(_popup);
        }

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new object[] { _popup }.GetEnumerator(); }
        }

        private static void ContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((OnboardingPage)obj)._popup.Child = e.NewValue as UIElement;
        }

        public void Show()
        {
            _popup.PlacementTarget = VisualParent as UIElement;
            _popup.IsOpen = true;
        }

        public void Close()
        {
            _popup.IsOpen = false;
        }
    }
}
