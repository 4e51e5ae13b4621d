/*
 * Window that holds one ExtendedWebBrowser filling its whole client area. Through BrowserControl,
 * other code in the assembly can drive the browser; the form adds no logic of its own.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelraTec.MainUI;
using BelraTec.CSharpPyUtils;

namespace BelraTec.MainUI
{
    public class SSOPopupForm : Form
    {
        private IContainer components;
        private ExtendedWebBrowser browserCtrl;

        public SSOPopupForm()
        {
            InitializeComponent();
        }

        internal ExtendedWebBrowser BrowserControl { get { return this.browserCtrl; } }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SSOPopupForm));
            this.browserCtrl = new ExtendedWebBrowser();
            this.SuspendLayout();
            // 
            // browserCtrl
            // 
            this.browserCtrl.Dock = DockStyle.Fill;
            this.browserCtrl.Location = new Point(0, 0);
            this.browserCtrl.MinimumSize = new Size(20, 20);
            this.browserCtrl.Name = "browserCtrl";
            this.browserCtrl.Size = new Size(484, 388);
            this.browserCtrl.TabIndex = 0;
            // 
            // SSOPopupForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 388);
            this.Controls.Add(this.browserCtrl);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SSOPopupForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    
    }
}
