/*
 * A fixed dialog with Copy link (OK) and Cancel. The caller sets SharedLinkText to place the link
 * on the clipboard.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Asks whether to copy an item's share link; the link set after OK goes to the clipboard.
    /// </summary>
    public class ShareLinkForm : Form
    {
        private Label messageLabel;
        private Button okButton;
        private Button cancelButton;

        public ShareLinkForm()
        {
            InitializeComponent();
        }

        public string SharedLinkText
        {
            // Copies to the clipboard as soon as the property is set, and nothing can read it
            // back. Clipboard.SetText throws on a null or empty value.
            set { Clipboard.SetText(value); }
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(12, 12);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(330, 40);
            this.messageLabel.Text = "A link to this item will be copied to the clipboard, ready to paste and share.";
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(186, 60);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "Copy link";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(267, 60);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";
            // 
            // ShareLinkForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(354, 95);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ShareLinkForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.ResumeLayout(false);
        }
    }
}
