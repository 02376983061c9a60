using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// Asks whether a failed download is retried. ShowDialog returns Retry for the retry button and
    /// Cancel for the cancel and close buttons. AdaptToShowError turns it into a one-button error box.
    /// </summary>
    public class RetryForm : Form
    {
        public Label lblTitle1 = new Label { Location = new Point(20, 15), Size = new Size(360, 24), Font = new Font(FontFamily.GenericSansSerif, 11f), BackColor = Color.Transparent };
        public Label lblTitle2 = new Label { Location = new Point(20, 42), Size = new Size(360, 22), BackColor = Color.Transparent };
        public Label lblReason = new Label { Location = new Point(20, 70), Size = new Size(360, 60), BackColor = Color.Transparent };
        public Button btnRetry = new Button { Location = new Point(200, 140), Size = new Size(85, 26) };
        public Button btnCancel = new Button { Location = new Point(295, 140), Size = new Size(85, 26) };
        public Button btnClose = new Button { Location = new Point(372, 4), Size = new Size(24, 22), Text = "X", FlatStyle = FlatStyle.Flat };

        public RetryForm()
        {
            ClientSize = new Size(400, 180);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            BackgroundImage = Properties.Resources.retryForm_bgd;

            btnRetry.Click += (s, e) => DialogResult = DialogResult.Retry;
            btnCancel.Click += (s, e) => DialogResult = DialogResult.Cancel;
            btnClose.Click += (s, e) => DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { lblTitle1, lblTitle2, lblReason, btnRetry, btnCancel, btnClose });
        }

        /// <summary>Keeps a single button (btnRetry, placed on the right) to acknowledge an error.</summary>
        public void AdaptToShowError()
        {
            btnCancel.Visible = false;
            btnRetry.Location = btnCancel.Location;
            btnRetry.Click += (s, e) => DialogResult = DialogResult.OK;
        }
    }
}
