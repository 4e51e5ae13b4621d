/*
 * Exposes the running main form to other processes through .NET remoting; MarshalByRefObject makes
 * calls run in this process. Each method acts on the static BelraTecForm.IPCBelraTecForm instance.
 * Show and Close run through Invoke on the form's UI thread, while the file and link methods call
 * the form directly on the remoting thread and return its result.
 */
using System;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    public class ServerMethods : MarshalByRefObject
    {
        /// <summary>
        /// Replaced with a new lambda on each ShowBelraTec call.
        /// </summary>
        private static RunDelegate showDelegate = null;
        public void ShowBelraTec()
        {
            // Skips Invoke once the form has closed, because Invoke on a form whose handle is gone
            // throws.
            if (!BelraTecForm.IPCBelraTecForm._isFormClosed)
            {
                // Invoke blocks the remote caller until Show, Activate and Focus have all run on
                // the UI thread.
                BelraTecForm.IPCBelraTecForm.Invoke(showDelegate = () =>
                {
                    BelraTecForm.IPCBelraTecForm.Show();
                    BelraTecForm.IPCBelraTecForm.Activate();
                    BelraTecForm.IPCBelraTecForm.Focus();
                });
            }
        }

        public void CloseBelraTec()
        {
            // Like ShowBelraTec, the form is closed on its UI thread.
            BelraTecForm.IPCBelraTecForm.Invoke(new RunDelegate(() => BelraTecForm.IPCBelraTecForm.CloseForm(false)));
        }

        /// <summary>
        /// This runs on the remoting thread, not through Invoke, and returns the form's result
        /// unchanged.
        /// </summary>
        public bool GetShareLink(string itemPath, IntPtr parentWnd)
        {
            return BelraTecForm.IPCBelraTecForm.GetShareLink(itemPath, parentWnd);
        }

        public void UploadFile(string fullFilePath)
        {
            BelraTecForm.IPCBelraTecForm.UploadFile(fullFilePath);
        }

        public bool LockFile(string filePath, IntPtr parentWnd)
        {
            return BelraTecForm.IPCBelraTecForm.LockFile(filePath, parentWnd);
        }

        public bool GetLockInfo(string filePath, IntPtr parentWnd)
        {
            return BelraTecForm.IPCBelraTecForm.GetLockInfo(filePath, parentWnd);
        }

        public bool UnlockFile(string filePath)
        {
            return BelraTecForm.IPCBelraTecForm.UnlockFile(filePath);
        }
    }
}
