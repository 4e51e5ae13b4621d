/*
 * Shows a topmost, screen-centred dialog saying an upgrade failed, with a link to download the
 * program by hand. Before showing it, callers may replace the label text, the link text and the
 * download URL through write-only properties. Null or empty values are ignored, so the designer
 * text and the constructor's URL stay. Clicking the link opens the URL, and OK closes the form.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using BelraTec.GalsaZo;


namespace BelraTec.MainUI
{
    public partial class AutoUpdateFailureForm : System.Windows.Forms.Form
    {
        private string _strRalleLinDownloadURL;
    
        public AutoUpdateFailureForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _strRalleLinDownloadURL = "https://sync-downloads.example/settings/sync"; 
        }

        public string RalleLinDownloadURL
        {
            // A null or empty value keeps the current URL, so the constructor default always
            // leaves a usable target.
            set { if (!String.IsNullOrEmpty(value)) _strRalleLinDownloadURL = value; }
            // The getter is private, so only the link handler below reads the URL.
            private get { return _strRalleLinDownloadURL; }
        }

        public string FormMainLabel
        {
            set { if (!String.IsNullOrEmpty(value)) this.AutoUpdateFailureLabel.Text = value; }
        }

        public string FormLinkLable
        {
            set { if (!String.IsNullOrEmpty(value)) this.AutoUpdateFailureUpdateLink.Text = value; }
        }


        private void AutoUpdateFailureButtonOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AutoUpdateFailureUpdateLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Process.Start hands the URL to the shell's default handler. Any failure is
                // swallowed, so a click that opens nothing leaves the dialog open with no message.
                System.Diagnostics.Process.Start(RalleLinDownloadURL);
            }
            catch (Exception)
            {
            }
        }

        private void AutoUpdateFailureLabel_Click(object sender, EventArgs e)
        {

        }
    }//class AutoUpdateFailureForm...
}//namespace BelraTec.MainUI...
