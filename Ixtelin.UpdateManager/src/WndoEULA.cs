using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// Shows the licence agreement file (rich text or plain text) with a close button.
    /// </summary>
    public class WndoEULA : Form
    {
        public RichTextBox txtEULA = new RichTextBox { Location = new Point(12, 12), Size = new Size(496, 360), ReadOnly = true };
        public Button btnClose = new Button { Location = new Point(418, 382), Size = new Size(90, 26), DialogResult = DialogResult.OK };

        public WndoEULA(string file, string title, string closeText)
        {
            ClientSize = new Size(520, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            BackgroundImage = Properties.Resources.EULA_background;
            Text = title;
            btnClose.Text = closeText;

            // Only a .rtf extension, in any case, loads as rich text; any other file is read as
            // plain text. A missing or unreadable file throws from the constructor.
            if (".rtf".Equals(Path.GetExtension(file), StringComparison.OrdinalIgnoreCase))
            {
                txtEULA.LoadFile(file, RichTextBoxStreamType.RichText);
            }
            else
            {
                txtEULA.Text = File.ReadAllText(file);
            }

            Controls.AddRange(new Control[] { txtEULA, btnClose });
            // Enter closes the window with DialogResult.OK.
            AcceptButton = btnClose;
        }
    }
}
