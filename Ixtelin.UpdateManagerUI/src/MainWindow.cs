using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Ixtelin.UpdateManagerUI
{
    /// <summary>
    /// The update manager's window: caption, status text, progress bar with its percentage, the
    /// cycle text that timerCycleText steps through, and a cancel button.
    /// </summary>
    public class MainWindow : Form
    {
        public Label windowCaption = new Label { Location = new Point(34, 20), AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 12f) };
        public Label labelDescription = new Label { Location = new Point(34, 50), Size = new Size(330, 40) };
        public Label labelPercentage = new Label { Location = new Point(34, 100), AutoSize = true };
        public Label labelCycleText = new Label { Location = new Point(34, 150), Size = new Size(330, 40) };
        public ProgressBar overallProgress = new ProgressBar { Location = new Point(34, 120), Size = new Size(330, 20) };
        /// <summary>
        /// Interval of 3000 ms. Timer Enabled is false by default and is never set here, so lines
        /// advance only once the timer is started.
        /// </summary>
        public Timer timerCycleText = new Timer { Interval = 3000 };
        public Button buttonCancel = new Button { Text = "Cancel", Location = new Point(290, 165), Size = new Size(75, 25) };
        private string[] cycleLines = new string[0];
        private int cycleIndex;

        public MainWindow(bool ixtelinStyle)
        {
            ClientSize = new Size(400, 200);
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            // Ixtelin style is a black background with green text; otherwise system colours are
            // used.
            FormBorderStyle = ixtelinStyle ? FormBorderStyle.FixedSingle : FormBorderStyle.FixedDialog;
            BackColor = ixtelinStyle ? Color.Black : SystemColors.Control;
            ForeColor = ixtelinStyle ? Color.FromArgb(68, 214, 44) : SystemColors.ControlText;
            // CycleFile fills this label but never makes it visible.
            labelCycleText.Visible = false;
            Controls.AddRange(new Control[] { windowCaption, labelDescription, labelPercentage, labelCycleText, overallProgress, buttonCancel });
            timerCycleText.Tick += (s, e) => ShowNextCycleLine();
        }

        public string WindowTitle
        {
            get { return windowCaption.Text; }
            set { windowCaption.Text = value; }
        }

        public string Status
        {
            get { return labelDescription.Text; }
            set { labelDescription.Text = value; }
        }

        /// <summary>
        /// Writes the same label as Status.
        /// </summary>
        public string ProgressInfo
        {
            set { labelDescription.Text = value; }
        }

        public int Progress
        {
            get { return overallProgress.Value; }
            set
            {
                // Clamped to the bar's range: with the default 0–100, a value of 150 shows 100 and
                // "100%". The percentage text assumes that range.
                overallProgress.Value = Math.Max(overallProgress.Minimum, Math.Min(overallProgress.Maximum, value));
                labelPercentage.Text = overallProgress.Value + "%";
            }
        }

        public int DownloadProgress
        {
            set { Progress = value; }
        }

        /// <summary>Names a text file whose lines the cycle timer shows in turn.</summary>
        public string CycleFile
        {
            set
            {
                // A missing file, or null, empties the list and leaves the label's last text in
                // place. Each assignment restarts from the first line.
                cycleLines = File.Exists(value) ? File.ReadAllLines(value) : new string[0];
                cycleIndex = 0;
                ShowNextCycleLine();
            }
        }

        public void ProgressWaiting(bool waiting)
        {
            overallProgress.Style = waiting ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
        }

        public void DownloadProgressWaiting(bool waiting)
        {
            ProgressWaiting(waiting);
        }

        private void ShowNextCycleLine()
        {
            if (cycleLines.Length > 0)
            {
                // Wraps around: with 3 lines the shown indexes are 0, 1, 2, 0, 1…
                labelCycleText.Text = cycleLines[cycleIndex++ % cycleLines.Length];
            }
        }
    }
}
