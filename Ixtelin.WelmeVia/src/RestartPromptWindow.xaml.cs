using System.Windows;
using System.Windows.Input;

namespace Ixtelin.WelmeVia {
    /// <summary>
    /// The installer prompt that displays when the client requires a restart
    /// after an installation
    /// </summary>
    public partial class RestartPromptWindow : Window {
        public RestartPromptWindow() {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.RestartPromptControl.LaterButtonClicked += RestartPromptControlOnLaterButtonClicked;
            this.RestartPromptControl.RestartButtonClicked += RestartPromptControlOnRestartButtonClicked;
        }

        /// <summary>
        /// Stays false unless Restart was clicked, so closing the window any other way reads the
        /// same as choosing Later.
        /// </summary>
        public bool RestartClicked { get; private set; }

        private void RestartPromptControlOnLaterButtonClicked(object sender, System.EventArgs eventArgs) {
            this.RestartClicked = false;
            this.Close();
        }

        private void RestartPromptControlOnRestartButtonClicked(object sender, System.EventArgs eventArgs) {
            this.RestartClicked = true;
            this.Close();
        }

        /// <summary>
        /// DragMove lets the window be moved by pressing anywhere on it that does not handle the
        /// mouse itself; it must only be called while the left button is down.
        /// </summary>
        private void WindowMouseLeftButtonDown (object sender, MouseButtonEventArgs e) {
            this.DragMove();
        }
    }
}
