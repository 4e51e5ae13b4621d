/*
 * Shows an html string in a web browser control that fills a resizable window; SetSyncReport
 * supplies the page.
 */
using System.Drawing;
using System.Windows.Forms;
using BelraTec.CSharpPyUtils;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Shows the sync engine's html report, such as the conflicts a sync found.
    /// </summary>
    public class RalleLinReport : Form
    {
        private ExtendedWebBrowser reportBrowser;

        public RalleLinReport()
        {
            InitializeComponent();
        }

        public void SetSyncReport(string html)
        {
            // DocumentText renders the string directly, so no file or address is needed.
            this.reportBrowser.DocumentText = html;
        }

        private void InitializeComponent()
        {
            this.reportBrowser = new ExtendedWebBrowser();
            this.SuspendLayout();
            // 
            // reportBrowser
            // 
            this.reportBrowser.Dock = DockStyle.Fill;
            this.reportBrowser.Name = "reportBrowser";
            // 
            // RalleLinReport
            // 
            this.ClientSize = new Size(600, 400);
            this.Controls.Add(this.reportBrowser);
            this.Name = "RalleLinReport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "RalleLin";
            this.ResumeLayout(false);
        }
    }
}
