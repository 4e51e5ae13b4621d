/*
 * A fixed message dialog with only an OK button, which closes it with OK. The text is set in
 * InitializeComponent, so the dialog takes no input.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Tells the user that files found at the top level of the sync folder are moved into a
    /// folder, since only folders are synced there.
    /// </summary>
    public class RootLevelFilesForm2 : Form
    {
        private Label messageLabel;
        private Button okButton;

        public RootLevelFilesForm2()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(380, 60);
            this.messageLabel.Text = "Files at the top level of your sync folder cannot be synced there. " +
                "They will be moved into the folder \"Default Sync Folder\" inside your sync folder.";
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(317, 80);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            // 
            // RootLevelFilesForm2
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(404, 115);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "RootLevelFilesForm2";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.ResumeLayout(false);
        }
    }
}
