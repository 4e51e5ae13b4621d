/*
 * A fixed dialog with a multi-line text box. Cancel and Esc close it with Cancel. Send closes it
 * with OK only when the text has something other than whitespace, and GetReport then returns the
 * text as typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Collects the user's description of a problem; Send closes it with OK unless the text is
    /// empty.
    /// </summary>
    public class ReportBugForm : Form
    {
        private Label promptLabel;
        private TextBox reportTextBox;
        private Button sendButton;
        private Button cancelButton;

        public ReportBugForm()
        {
            InitializeComponent();
        }

        public string GetReport()
        {
            return this.reportTextBox.Text;
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty. The message box leaves the dialog open so the
            // user can keep typing.
            if (String.IsNullOrEmpty(this.reportTextBox.Text.Trim()))
            {
                MessageBox.Show(this, MessageStr.SYNC_EMPTY_ERROR_REPORT, MessageStr.SYNC_RALLELIN_APP_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Setting DialogResult on a modal form closes it and becomes the result that
            // ShowDialog returns.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.promptLabel = new Label();
            this.reportTextBox = new TextBox();
            this.sendButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // promptLabel
            // 
            this.promptLabel.AutoSize = true;
            this.promptLabel.Location = new Point(12, 9);
            this.promptLabel.Name = "promptLabel";
            this.promptLabel.Text = "Please describe the problem:";
            // 
            // reportTextBox
            // 
            this.reportTextBox.Location = new Point(12, 30);
            this.reportTextBox.Multiline = true;
            this.reportTextBox.Name = "reportTextBox";
            this.reportTextBox.ScrollBars = ScrollBars.Vertical;
            this.reportTextBox.Size = new Size(400, 180);
            // 
            // sendButton
            // 
            this.sendButton.Location = new Point(256, 220);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new Size(75, 23);
            this.sendButton.Text = "Send";
            this.sendButton.Click += new EventHandler(this.sendButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(337, 220);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // ReportBugForm
            // 
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(424, 255);
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.reportTextBox);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ReportBugForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Report a problem";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
