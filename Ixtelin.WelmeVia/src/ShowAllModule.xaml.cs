/*
 * A toggle control that shows Text while collapsed and Text1 while expanded. A button click and a
 * Return or Space key release both go through ExpandedToggle, which flips IsExpanded and then
 * raises Click. The IsExpanded setter is the only place the displayed label is written, so
 * changing Text or Text1 alone does not change what is shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Ixtelin.WelmeVia {
    /// <summary>
    /// Interaction logic for ShowAllModule.xaml
    /// </summary>
    public partial class ShowAllModule : UserControl {
        bool _IsExpanded = false;
        string _Text;
        string _Text1;

        public ShowAllModule () {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.KeyUp += new KeyEventHandler( this.ctlInstallModuleShowAll_KeyUp );
        }

        public delegate void ClickEventHandler ( object sender, EventArgs e );
        public event ClickEventHandler Click;

        public bool IsExpanded {
            get {
                return (_IsExpanded);
            }
            set {
                _IsExpanded = value;

                string label;
                if (_IsExpanded == true) {
                    label = _Text1;
                }
                else
                    label = _Text;

                // A null or empty label leaves the current text in place; with Text1 unset,
                // expanding keeps showing the collapsed label.
                if ( !string.IsNullOrEmpty( label ) )
                    ControlText.Text = label;
            }
        }

        void ExpandedToggle () {
            IsExpanded = !IsExpanded;

            // Raised after the flip so handlers read the new IsExpanded; nothing happens when no
            // handler is attached.
            Click?.Invoke( this, new EventArgs() );
        }

        public string Text {
            get {
                return (_Text);
            }
            set {
                _Text = value;
            }
        }

        public string Text1 {
            get {
                return (_Text1);
            }
            set {
                _Text1 = value;
            }
        }

        void ctlInstallModuleShowAll_MouseUp ( object sender, MouseButtonEventArgs e ) {
        }

        void ctlInstallModuleShowAll_KeyUp ( object sender, KeyEventArgs e ) {
            switch (e.Key) {
                case Key.Return:
                case Key.Space:
                    // Marking the key handled stops the routed KeyUp from reaching handlers
                    // further up the element tree.
                    e.Handled = true;
                    ExpandedToggle();
                    break;
            }
        }

        private void Button_Click ( object sender, RoutedEventArgs e ) {
            e.Handled = true;
            ExpandedToggle();
        }
    }
}
