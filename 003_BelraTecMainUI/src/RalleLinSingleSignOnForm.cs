using System;
using System.Windows.Forms;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Single sign-on window: the browser opens the sign-on page; the redirect to the logged-in
    /// address carries the ticket ("ticket" query value), the one to the error address the reason
    /// ("error" query value). Closing the window before either counts as canceled.
    /// </summary>
    public class RalleLinSingleSignOnForm : SSOPopupForm
    {
        public enum SSOErrorCode
        {
            NoError,
            NotSSOUser,
            SignOnCanceled,
            UnauthorizedDevice,
            ExceededDeviceLimit,
            GeneralFailure
        }

        private string m_strErrorRedirectUrl;
        private string m_strLoggedInRedirectUrl;

        public SSOErrorCode ErrorCode { get; private set; }
        public string TicketID { get; private set; }

        public RalleLinSingleSignOnForm()
        {
            this.ErrorCode = SSOErrorCode.SignOnCanceled;
            this.Text = MessageStr.SYNC_RALLELIN_APP_NAME;
            this.BrowserControl.Navigating += new WebBrowserNavigatingEventHandler(BrowserControl_Navigating);
        }

        /// <summary>
        /// Opens the sign-on page. Returns false, leaving a general failure, when the sign-on or
        /// logged-in address is missing.
        /// </summary>
        public bool Initialize(string ssoUrl, string errorRedirectUrl, string loggedInRedirectUrl)
        {
            m_strErrorRedirectUrl = errorRedirectUrl;
            m_strLoggedInRedirectUrl = loggedInRedirectUrl;
            if (String.IsNullOrEmpty(ssoUrl) || String.IsNullOrEmpty(loggedInRedirectUrl))
            {
                this.ErrorCode = SSOErrorCode.GeneralFailure;
                return false;
            }
            this.BrowserControl.Navigate(ssoUrl);
            return true;
        }

        private void BrowserControl_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (OnRedirect(e.Url.ToString()))
            {
                e.Cancel = true;
                this.Close();
            }
        }

        /// <summary>
        /// Returns true when url is one of the two redirects, after taking the result from it.
        /// </summary>
        internal bool OnRedirect(string url)
        {
            if (url.StartsWith(m_strLoggedInRedirectUrl, StringComparison.OrdinalIgnoreCase))
            {
                this.TicketID = GetQueryValue(url, "ticket");
                this.ErrorCode = String.IsNullOrEmpty(this.TicketID) ? SSOErrorCode.GeneralFailure : SSOErrorCode.NoError;
                return true;
            }
            if (!String.IsNullOrEmpty(m_strErrorRedirectUrl) && url.StartsWith(m_strErrorRedirectUrl, StringComparison.OrdinalIgnoreCase))
            {
                switch (GetQueryValue(url, "error"))
                {
                    case "not_sso_user": this.ErrorCode = SSOErrorCode.NotSSOUser; break;
                    case "unauthorized_device": this.ErrorCode = SSOErrorCode.UnauthorizedDevice; break;
                    case "exceeded_device_limit": this.ErrorCode = SSOErrorCode.ExceededDeviceLimit; break;
                    default: this.ErrorCode = SSOErrorCode.GeneralFailure; break;
                }
                return true;
            }
            return false;
        }

        private static string GetQueryValue(string url, string name)
        {
            foreach (string pair in new Uri(url).Query.TrimStart('?').Split('&'))
            {
                string[] nameAndValue = pair.Split(new char[] { '=' }, 2);
                if (nameAndValue.Length == 2 && nameAndValue[0] == name)
                {
                    return Uri.UnescapeDataString(nameAndValue[1]);
                }
            }
            return null;
        }
    }
}
