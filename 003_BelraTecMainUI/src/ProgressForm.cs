/*
 * A fixed dialog with a label, a bar and an optional percent label. With the control box removed,
 * the user has no close button, so only the caller can hide it. The caller sets the bar through
 * CurrentProgressPercentage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Modal window showing the progress of a long operation; the caller hides it when the work is
    /// done, so the user cannot close it.
    /// </summary>
    public class ProgressForm : Form
    {
        private Label whoLabel;
        private ProgressBar progressBar;
        private Label percentLabel;

        public ProgressForm(string title, string who, bool bShowPercentage)
        {
            InitializeComponent();
            this.Text = title;
            this.whoLabel.Text = who;
            // When hidden, the percent label is still updated by CurrentProgressPercentage but is
            // not shown.
            this.percentLabel.Visible = bShowPercentage;
        }

        /// <summary>
        /// The amount of work in all.
        /// </summary>
        public long TotalProgress { get; set; }

        /// <summary>
        /// Done so far, in percent (0 to 100).
        /// </summary>
        public int CurrentProgressPercentage
        {
            set
            {
                // Values outside the bar's 0 to 100 range are clamped instead of making the
                // ProgressBar throw: 150 shows 100% and -5 shows 0%.
                this.progressBar.Value = Math.Max(0, Math.Min(100, value));
                this.percentLabel.Text = this.progressBar.Value + "%";
            }
        }

        private void InitializeComponent()
        {
            this.whoLabel = new Label();
            this.progressBar = new ProgressBar();
            this.percentLabel = new Label();
            this.SuspendLayout();
            // 
            // whoLabel
            // 
            this.whoLabel.AutoSize = true;
            this.whoLabel.Location = new Point(12, 15);
            this.whoLabel.Name = "whoLabel";
            // 
            // progressBar
            // 
            this.progressBar.Location = new Point(15, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(330, 20);
            // 
            // percentLabel
            // 
            this.percentLabel.AutoSize = true;
            this.percentLabel.Location = new Point(350, 43);
            this.percentLabel.Name = "percentLabel";
            this.percentLabel.Text = "0%";
            // 
            // ProgressForm
            // 
            this.ClientSize = new Size(400, 80);
            this.Controls.Add(this.whoLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.percentLabel);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
