using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Content of RestartPromptWindow: reports which of its two buttons was pressed.
    /// </summary>
    public partial class RestartPromptControl : UserControl
    {
        /// <summary>
        /// Each button only raises its event. Closing the window or restarting is left to whoever
        /// subscribes.
        /// </summary>
        public RestartPromptControl()
        {
            InitializeComponent();
        }

        public event EventHandler LaterButtonClicked;
        public event EventHandler RestartButtonClicked;

        private void ButtonLaterOnClick(object sender, RoutedEventArgs e)
        {
            LaterButtonClicked?.Invoke(this, EventArgs.Empty);
        }

        private void ButtonRestartOnClick(object sender, RoutedEventArgs e)
        {
            RestartButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
