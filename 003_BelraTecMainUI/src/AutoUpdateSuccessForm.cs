/*
 * Shows a fixed-size dialog that stays on top and is centred on screen, reporting that an update
 * finished. It offers a link that opens the release notes with the system's default handler, and
 * an OK button that closes the dialog. Before showing it, callers can replace the message through
 * FormMainLabel and the link target through ReleaseNotesURL.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    public class AutoUpdateSuccessForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Target that the release-notes link opens. It is read at click time, so a value assigned
        /// while the dialog is already open still applies.
        /// </summary>
        string _strReleaseNotesURL;

        private System.Windows.Forms.Button AutoUpdateSuccessButtonOK;
        private System.Windows.Forms.Label AutoUpdateSuccessLabel;
        private System.Windows.Forms.LinkLabel AutoUpdateSuccessReleaseNotesLink;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public AutoUpdateSuccessForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Set after InitializeComponent as the default target; a later assignment to
            // ReleaseNotesURL replaces it.
            _strReleaseNotesURL = "https://www.sync-vendor.example/desktop";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on explicit disposal, not when called from a
            // finalizer.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdateSuccessForm));
            this.AutoUpdateSuccessButtonOK = new System.Windows.Forms.Button();
            this.AutoUpdateSuccessLabel = new System.Windows.Forms.Label();
            this.AutoUpdateSuccessReleaseNotesLink = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // AutoUpdateSuccessButtonOK
            // 
            this.AutoUpdateSuccessButtonOK.Location = new System.Drawing.Point(163, 81);
            this.AutoUpdateSuccessButtonOK.Name = "AutoUpdateSuccessButtonOK";
            this.AutoUpdateSuccessButtonOK.Size = new System.Drawing.Size(75, 23);
            this.AutoUpdateSuccessButtonOK.TabIndex = 6;
            this.AutoUpdateSuccessButtonOK.Text = "OK";
            this.AutoUpdateSuccessButtonOK.UseVisualStyleBackColor = true;
            this.AutoUpdateSuccessButtonOK.Click += new System.EventHandler(this.AutoUpdateSuccessButtonOK_Click);
            // 
            // AutoUpdateSuccessLabel
            // 
            this.AutoUpdateSuccessLabel.AutoSize = true;
            this.AutoUpdateSuccessLabel.Location = new System.Drawing.Point(53, 24);
            this.AutoUpdateSuccessLabel.Name = "AutoUpdateSuccessLabel";
            this.AutoUpdateSuccessLabel.Size = new System.Drawing.Size(294, 13);
            this.AutoUpdateSuccessLabel.TabIndex = 5;
            this.AutoUpdateSuccessLabel.Text = "RalleLin has been updated to the new version successfully.";
            // 
            // AutoUpdateSuccessReleaseNotesLink
            // 
            this.AutoUpdateSuccessReleaseNotesLink.AutoSize = true;
            this.AutoUpdateSuccessReleaseNotesLink.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.AutoUpdateSuccessReleaseNotesLink.Location = new System.Drawing.Point(112, 50);
            this.AutoUpdateSuccessReleaseNotesLink.Name = "AutoUpdateSuccessReleaseNotesLink";
            this.AutoUpdateSuccessReleaseNotesLink.Size = new System.Drawing.Size(170, 13);
            this.AutoUpdateSuccessReleaseNotesLink.TabIndex = 4;
            this.AutoUpdateSuccessReleaseNotesLink.TabStop = true;
            this.AutoUpdateSuccessReleaseNotesLink.Text = "Click here to see the release notes";
            this.AutoUpdateSuccessReleaseNotesLink.VisitedLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(35)))), ((int)(((byte)(137)))), ((int)(((byte)(199)))));
            this.AutoUpdateSuccessReleaseNotesLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AutoUpdateSuccessReleaseNotesLink_LinkClicked);
            // 
            // AutoUpdateSuccessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(400, 129);
            this.Controls.Add(this.AutoUpdateSuccessButtonOK);
            this.Controls.Add(this.AutoUpdateSuccessLabel);
            this.Controls.Add(this.AutoUpdateSuccessReleaseNotesLink);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoUpdateSuccessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Private Methods

        private void AutoUpdateSuccessButtonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AutoUpdateSuccessReleaseNotesLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Process.Start passes the string to the shell. Any exception, such as for a null
                // or unopenable target, is swallowed so the click handler never throws into the UI
                // loop.
                System.Diagnostics.Process.Start(ReleaseNotesURL);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Public Methods

        public string ReleaseNotesURL
        {
            // The private getter makes the property write-only to other classes.
            private get { return _strReleaseNotesURL; }
            set { _strReleaseNotesURL = value; }
        }

        public string FormMainLabel
        {
            set
            {
                // The label is AutoSize, so longer text widens it from its fixed left position and
                // it is not re-centred.
                AutoUpdateSuccessLabel.Text = value;
            }
        }

        #endregion
    }
}
