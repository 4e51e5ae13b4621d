using System;
using System.Drawing;

namespace BelraTec.MainUI
{
    public partial class AutoUpdateFailureForm : System.Windows.Forms.Form
    {
        #region Windows Form Designer generated code

        /// <System.summary>
        /// Clean up any resources being used.
        /// </System.summary>
        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <System.summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </System.summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoUpdateFailureForm));
            this.AutoUpdateFailureLabel = new System.Windows.Forms.Label();
            this.AutoUpdateFailureUpdateLink = new System.Windows.Forms.LinkLabel();
            this.AutoUpdateFailureButtonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.AutoUpdateFailureLabel.AutoSize = true;
            this.AutoUpdateFailureLabel.Location = new System.Drawing.Point(0x1d, 0x25);
            this.AutoUpdateFailureLabel.Name = "AutoUpdateFailureLabel";
            this.AutoUpdateFailureLabel.Size = new System.Drawing.Size(0x1ac, 13);
            this.AutoUpdateFailureLabel.TabIndex = 7;
            this.AutoUpdateFailureLabel.Text = "RalleLin upgrade failed. To upgrade to the newest version, download RalleLin from the";
            this.AutoUpdateFailureLabel.Click += new System.EventHandler(this.AutoUpdateFailureLabel_Click);

            this.AutoUpdateFailureUpdateLink.AutoSize = true;
            this.AutoUpdateFailureUpdateLink.LinkColor = System.Drawing.Color.FromArgb(35, 137, 199); 
            this.AutoUpdateFailureUpdateLink.Location = new System.Drawing.Point(0x1c6, 0x25);
            this.AutoUpdateFailureUpdateLink.Name = "AutoUpdateFailureUpdateLink";
            this.AutoUpdateFailureUpdateLink.Size = new System.Drawing.Size(70, 13);
            this.AutoUpdateFailureUpdateLink.TabIndex = 6;
            this.AutoUpdateFailureUpdateLink.TabStop = true;
            this.AutoUpdateFailureUpdateLink.Text = "Box web site.";
            this.AutoUpdateFailureUpdateLink.VisitedLinkColor = System.Drawing.Color.FromArgb(35, 137, 199); 
            this.AutoUpdateFailureUpdateLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AutoUpdateFailureUpdateLink_LinkClicked);

            this.AutoUpdateFailureButtonOK.Location = new System.Drawing.Point(0xdd, 0x55);
            this.AutoUpdateFailureButtonOK.Name = "AutoUpdateFailureButtonOK";
            this.AutoUpdateFailureButtonOK.Size = new System.Drawing.Size(0x4b, 0x17);
            this.AutoUpdateFailureButtonOK.TabIndex = 8;
            this.AutoUpdateFailureButtonOK.Text = "OK";
            this.AutoUpdateFailureButtonOK.UseVisualStyleBackColor = true;
            this.AutoUpdateFailureButtonOK.Click += new System.EventHandler(this.AutoUpdateFailureButtonOK_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0x225, 0x87);
            this.Controls.Add(this.AutoUpdateFailureButtonOK);
            this.Controls.Add(this.AutoUpdateFailureLabel);
            this.Controls.Add(this.AutoUpdateFailureUpdateLink);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AutoUpdateFailureForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label AutoUpdateFailureLabel;
        public System.Windows.Forms.LinkLabel AutoUpdateFailureUpdateLink;
        private System.Windows.Forms.Button AutoUpdateFailureButtonOK;

        #endregion
    }
}
