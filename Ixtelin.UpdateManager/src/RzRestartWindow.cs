using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// The dialog of the installer manifest (and of the restart prompt): a title, a description,
    /// an optional EULA acceptance (check box and link), a Yes and a No button. The No button
    /// closes the dialog; the Yes button raises OnYesClick.
    /// </summary>
    public class RzRestartWindow : Form
    {
        public delegate void YesClick(object sender, EventArgs e);
        public delegate void EULAClick(object sender, EventArgs e);

        public event YesClick OnYesClick;
        public event EULAClick OnEULAClick;

        public Label lblTitle = new Label { Location = new Point(20, 15), Size = new Size(380, 30), Font = new Font(FontFamily.GenericSansSerif, 12f), BackColor = Color.Transparent };
        public Label lblDescription = new Label { Location = new Point(20, 50), Size = new Size(380, 110), BackColor = Color.Transparent };
        public CheckBox chkAccepted = new CheckBox { Location = new Point(20, 165), Size = new Size(200, 22), BackColor = Color.Transparent };
        public LinkLabel lnkEULA = new LinkLabel { Location = new Point(225, 168), Size = new Size(175, 20), BackColor = Color.Transparent };
        public ComboBox cmbLanguage = new ComboBox { Location = new Point(20, 200), Size = new Size(150, 22), DropDownStyle = ComboBoxStyle.DropDownList };
        public Button btnYes = new Button { Location = new Point(220, 200), Size = new Size(85, 26) };
        /// <summary>
        /// Cancel makes No close the dialog when it is shown modally; CancelButton below lets
        /// Escape do the same.
        /// </summary>
        public Button btnNo = new Button { Location = new Point(315, 200), Size = new Size(85, 26), DialogResult = DialogResult.Cancel };

        public RzRestartWindow(string title, string description, string yesText, string noText, Icon icon)
        {
            ClientSize = new Size(420, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            BackgroundImage = Properties.Resources.updatemgr_restart_bgd;
            if (icon != null)
            {
                Icon = icon;
            }
            Text = title;
            TitleText = title;
            DescriptionText = description;
            btnYes.Text = yesText;
            btnNo.Text = noText;
            // The list only ever holds the current UI language, so it offers no other choice.
            cmbLanguage.Items.Add(CultureInfo.CurrentUICulture.NativeName);
            cmbLanguage.SelectedIndex = 0;
            // Starts without the EULA, so Yes is enabled.
            Hide_EULA();

            // Yes does not close the dialog unless btnYes.DialogResult is set; RebootSystem does
            // set it.
            btnYes.Click += (s, e) => OnYesClick?.Invoke(this, e);
            lnkEULA.LinkClicked += (s, e) => OnEULAClick?.Invoke(this, e);
            // While the box is visible, checking it enables Yes and unchecking disables it.
            chkAccepted.CheckedChanged += (s, e) => btnYes.Enabled = chkAccepted.Checked;
            Controls.AddRange(new Control[] { lblTitle, lblDescription, chkAccepted, lnkEULA, cmbLanguage, btnYes, btnNo });
            CancelButton = btnNo;
        }

        public string TitleText
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        public string DescriptionText
        {
            get { return lblDescription.Text; }
            set
            {
                lblDescription.Text = value;
                // Setting the text resets the alignment to top-left, undoing DescriptionCentered
                // or AlignDescription.
                lblDescription.TextAlign = ContentAlignment.TopLeft;
            }
        }

        /// <summary>Shows the text centred in the description.</summary>
        public string DescriptionCentered
        {
            set
            {
                lblDescription.Text = value;
                lblDescription.TextAlign = ContentAlignment.MiddleCenter;
            }
        }

        public string ButtonYes_Text
        {
            get { return btnYes.Text; }
            set { btnYes.Text = value; }
        }

        public void AlignDescription(ContentAlignment alignment)
        {
            lblDescription.TextAlign = alignment;
        }

        public void Hide_EULA()
        {
            chkAccepted.Visible = false;
            lnkEULA.Visible = false;
            btnYes.Enabled = true;
        }

        /// <summary>
        /// Shows the acceptance check box and the EULA link; Yes is enabled once the box is checked.
        /// </summary>
        public void Enable_EULA(string acceptedText, string linkText)
        {
            chkAccepted.Text = acceptedText;
            // CheckedChanged fires here only if the box was checked, so Yes is disabled explicitly
            // below.
            chkAccepted.Checked = false;
            lnkEULA.Text = linkText;
            chkAccepted.Visible = true;
            lnkEULA.Visible = true;
            btnYes.Enabled = false;
        }

        public void HideLanguage()
        {
            cmbLanguage.Visible = false;
        }

        /// <summary>
        /// A later change of the EULA check box overrides the enabled state set here.
        /// </summary>
        public void Set_Yes_Status(bool enabled, bool visible)
        {
            btnYes.Enabled = enabled;
            btnYes.Visible = visible;
        }

        /// <summary>Shows only a message and the No button, with the given text.</summary>
        public void PromptWithNoButton(string text, string buttonText)
        {
            // Goes through DescriptionText, so the alignment returns to top-left. Yes stays hidden
            // until Set_Yes_Status shows it.
            DescriptionText = text;
            btnYes.Visible = false;
            btnNo.Text = buttonText;
            btnNo.Visible = true;
        }
    }
}
