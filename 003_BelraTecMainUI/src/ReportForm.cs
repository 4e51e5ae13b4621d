/*
 * A fixed dialog showing text in a read-only box with both scroll bars and no word wrap. SetReport
 * fills it, and OK closes the dialog with OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Shows a text report, such as the items a folder move left behind.
    /// </summary>
    public class ReportForm : Form
    {
        private TextBox reportTextBox;
        private Button okButton;

        public ReportForm()
        {
            InitializeComponent();
        }

        public void SetReport(string report)
        {
            this.reportTextBox.Text = report;
        }

        private void InitializeComponent()
        {
            this.reportTextBox = new TextBox();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // reportTextBox
            // 
            this.reportTextBox.Location = new Point(12, 12);
            this.reportTextBox.Multiline = true;
            this.reportTextBox.Name = "reportTextBox";
            this.reportTextBox.ReadOnly = true;
            this.reportTextBox.ScrollBars = ScrollBars.Both;
            this.reportTextBox.Size = new Size(460, 250);
            this.reportTextBox.WordWrap = false;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(397, 272);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            // 
            // ReportForm
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(484, 307);
            this.Controls.Add(this.reportTextBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ReportForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
