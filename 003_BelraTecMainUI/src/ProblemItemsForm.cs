/*
 * Shows every file and folder at any depth below a given problem items folder, as paths relative
 * to that folder, in a fixed dialog that OK closes. Initialize must be called after construction
 * to fill the message and the list.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Lists the items the sync engine set aside in a problem items folder during a two-way merge.
    /// </summary>
    public class ProblemItemsForm : Form
    {
        private Label messageLabel;
        private ListBox itemsListBox;
        private Button okButton;

        public ProblemItemsForm()
        {
            InitializeComponent();
        }

        public void Initialize(string problemItemsPath)
        {
            this.messageLabel.Text = "These items could not be merged with the server and were kept in:\n" + problemItemsPath;
            // AllDirectories lists files and folders at every depth, folders included. A folder
            // that does not exist makes this throw, so Initialize needs an existing path.
            foreach (string itemPath in Directory.GetFileSystemEntries(problemItemsPath, "*", SearchOption.AllDirectories))
            {
                // Cuts the folder prefix and any leading separator: with problemItemsPath "C:\P",
                // the entry "C:\P\a\b.txt" is listed as "a\b.txt".
                this.itemsListBox.Items.Add(itemPath.Substring(problemItemsPath.Length).TrimStart(Path.DirectorySeparatorChar, '\\'));
            }
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.itemsListBox = new ListBox();
            this.okButton = new Button();
            this.SuspendLayout();
            // 
            // messageLabel
            // 
            this.messageLabel.Location = new Point(12, 9);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(460, 40);
            // 
            // itemsListBox
            // 
            this.itemsListBox.HorizontalScrollbar = true;
            this.itemsListBox.Location = new Point(12, 52);
            this.itemsListBox.Name = "itemsListBox";
            this.itemsListBox.Size = new Size(460, 210);
            // 
            // okButton
            // 
            this.okButton.Location = new Point(397, 272);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";
            this.okButton.Click += delegate { this.Close(); };
            // 
            // ProblemItemsForm
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new Size(484, 307);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.itemsListBox);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "ProblemItemsForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.ResumeLayout(false);
        }
    }
}
