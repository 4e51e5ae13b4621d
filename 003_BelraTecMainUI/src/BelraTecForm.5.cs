/*
 * Handles the main window's and tray icon's events: switching between the Sync, Settings and Help
 * tabs, starting and stopping sync, logging in and out, and moving or opening the root sync
 * folder. Sync, login, settings and folder-path requests go through PyBoxInvoke and related calls.
 * Their JSON replies carry a "status" field that is compared with "success" and, on failure, a
 * "code" that picks how the error is shown. Shared form state ties the handlers together:
 * tabSelected records the shown tab (1 sync, 2 settings, 3 help), _isSyncing decides whether the
 * sync button starts or stops, and loggedin decides whether the submit button logs in or out.
 * Login failures flow from doLogin into loginErrorHandler, which for single sign-on can call
 * doLogin again with a ticket.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using BelraTec.GalsaZo;
using AppLimit.NetSparkle;
using System.IO;
using Newtonsoft.Json.Linq;
using Python.Runtime;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : Form
    {
        #region "Event Handlers"

        /// <summary>
        /// Runs ReportBugForm_DoWork on a BackgroundWorker thread so the tray menu click returns at
        /// once instead of blocking the UI thread. The worker is not kept in a field, and no
        /// completion handler is attached.
        /// </summary>
        private void ReportABugTrayBarMenu_Click(object sender, EventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(ReportBugForm_DoWork);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Passes true to CloseForm; the tray menu's Exit item is one of the paths that closes the
        /// form.
        /// </summary>
        private void ExitTrayBarMenu_Click(object sender, EventArgs e)
        {
            CloseForm(true);
        }
        #endregion

        #region "evt NotifyIcon MouseDoubleClick"
        /// <summary>
        /// Only a left-button double-click brings the window back; any other button is ignored.
        /// Show makes a hidden window visible, and Activate and Focus then bring it to the front
        /// with input focus.
        /// </summary>
        private void notifyIconBelraTec_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Show();
                Activate();
                Focus();
            }
        }
        #endregion

        #region "evt NotifyIcon BalloonTipClicked"
        private void notifyIconBelraTec_BalloonTipClicked(object sender, EventArgs e)
        {
        }
        #endregion

        #region "evt SyncTabPanel"
        /// <summary>
        /// Clicking the tab that is already shown (tabSelected == 1) does nothing, so the panel is
        /// not hidden and shown again. The panel, picture and label of a tab each have their own
        /// handlers with the same logic, so a click anywhere on the tab acts the same.
        /// </summary>
        private void SyncTabPanel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 1)
            {
                return;
            }

            // HideMenuTabs runs before this tab's background and panel are set, so anything it
            // resets cannot undo the new selection.
            HideMenuTabs();

            SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            SyncPanel.Visible = true;
            // tabSelected is what the hover handlers check, so it must be set here for the
            // highlight to stick on this tab.
            tabSelected = 1;
        }

        /// <summary>
        /// Hovering over a tab that is not selected shows the highlight background as a hover cue.
        /// </summary>
        private void SyncTabPanel_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            }
        }

        /// <summary>
        /// Clearing the background only when the tab is not selected keeps the highlight on the
        /// selected tab after the mouse leaves it.
        /// </summary>
        private void SyncTabPanel_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt SyncTabPicture"
        /// <summary>
        /// Same switch to the Sync tab as SyncTabPanel_Click, for clicks that land on the tab's
        /// picture.
        /// </summary>
        private void SyncTabPicture_Click(object sender, EventArgs e)
        {
            if (tabSelected == 1)
            {
                return;
            }

            HideMenuTabs();

            SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            SyncPanel.Visible = true;
            tabSelected = 1;
        }

        /// <summary>
        /// Hovering over the picture highlights the Sync tab's panel, so the tab looks the same
        /// whichever part the pointer is on.
        /// </summary>
        private void SyncTabPicture_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            }
        }

        /// <summary>
        /// Leaving the picture clears the highlight unless Sync is the selected tab.
        /// </summary>
        private void SyncTabPicture_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt SyncTablLabel"
        /// <summary>
        /// Same switch to the Sync tab as SyncTabPanel_Click, for clicks that land on the tab's
        /// label.
        /// </summary>
        private void SyncTabLabel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 1)
            {
                return;
            }

            HideMenuTabs();

            SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            SyncPanel.Visible = true;
            tabSelected = 1;
        }

        /// <summary>
        /// Hovering over the label highlights the Sync tab's panel unless it is already selected.
        /// </summary>
        private void SyncTabLabel_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_sync_bg;
            }
        }

        /// <summary>
        /// Leaving the label clears the highlight unless Sync is the selected tab.
        /// </summary>
        private void SyncTabLabel_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 1)
            {
                SyncTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "Sync Controls"
        /// <summary>
        /// Starts syncing through the "StartSync" call. _isSyncing becomes true only when the
        /// reply's status is "success". Any other status is turned into an exception carrying the
        /// reply's "code". That exception, like any other, is caught here: the start button is
        /// restored with SetSyncStartButton(kStart) and the error is logged, so nothing is thrown
        /// to the caller.
        /// </summary>
        private void StartSync()
        {
            try
            {
                //Reset UI so that we don't show the old sync progress
                SyncPauseResumeButton.Text = MessageStr.SYNC_STARTING;
                // The button and tray item stay disabled with the "starting" text while the
                // request runs. Nothing in this method re-enables them on success.
                SyncPauseResumeButton.Enabled = false;
                SyncTrayBarMenu.Text = MessageStr.SYNC_STARTING_SYNC;
                SyncTrayBarMenu.Enabled = false;
                SyncProgressPercentLabel.Text = MessageStr.SYNC_STARTING_SYNC;
                SyncPanel_SyncAction_SyncItem.Text = "";
                // Marquee style shows ongoing activity without a percentage, since no progress is
                // known yet.
                SyncProgressBar.Style = ProgressBarStyle.Marquee;
                SyncProgressBar.MarqueeAnimationSpeed = 10;

                //Start the syncing process
                JContainer result = PyBoxInvoke("StartSync");
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status == "success")
                {
                    _isSyncing = true;
                }
                else
                {
                    string errorCode = (string)GetValueFromJSONContainer(result, "code");
                    throw new Exception(errorCode);
                }
            }
            catch (Exception ex)
            {
                SetSyncStartButton(StartButtonState.kStart);
                LogException(ex, "StartSync()", "Unable to start sync");
            }
        }

        /// <summary>
        /// Stops syncing. waitUntilStopped is sent to the Python side as 1 or 0. _isSyncing becomes
        /// false only on a "success" status. A failure or exception is caught here and logged, and
        /// the button and tray item are re-enabled so the user can try again.
        /// </summary>
        private void StopSync(Boolean waitUntilStopped)
        {
            try
            {
                //Reset UI so that we don't show the old sync progress
                SyncPauseResumeButton.Text = MessageStr.SYNC_STOPPING;
                SyncPauseResumeButton.Enabled = false;
                SyncTrayBarMenu.Text = MessageStr.SYNC_STOPPING_SYNC;
                SyncTrayBarMenu.Enabled = false;
                SyncProgressPercentLabel.Text = MessageStr.SYNC_STOPPING_SYNC;
                SyncPanel_SyncAction_SyncItem.Text = "";
                SyncProgressBar.Style = ProgressBarStyle.Marquee;
                SyncProgressBar.MarqueeAnimationSpeed = 10;

                //Stop the syncing process
                JContainer result;
                // The PyInt argument is created inside the GIL block, since Python.NET objects
                // must be created and used while the interpreter lock is held.
                using (Py.GIL())
                {
                    result = PyBoxInvoke("StopSync", waitUntilStopped ? new PyInt(1) : new PyInt(0));
                }
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status == "success")
                {
                    _isSyncing = false;
                }
                else
                {
                    string errorCode = (string)GetValueFromJSONContainer(result, "code");
                    throw new Exception(errorCode);
                }
            }
            catch (Exception ex)
            {
                // The button and tray item get the same text in one chained assignment.
                SyncPauseResumeButton.Text = SyncTrayBarMenu.Text = MessageStr.SYNC_STOP_SYNC;
                SyncPauseResumeButton.Enabled = true;
                SyncTrayBarMenu.Enabled = true;
                LogException(ex, "StopSync()", "Unable to stop sync");
            }
        }

        /// <summary>
        /// One button toggles sync: _isSyncing, which only StartSync and StopSync change on
        /// success, decides which one runs. StopSync(false) is passed false, so the call is not
        /// asked to wait until syncing has stopped.
        /// </summary>
        private void SyncPauseResumeButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (_isSyncing)
                {
                    StopSync(false);
                }
                else
                {
                    StartSync();
                }
            }
            catch (Exception)
            {
                // If either call throws out of this handler, the progress display is reset to 0%
                // with a block-style bar at its minimum.
                SyncProgressPercentLabel.Text = "0%";
                SyncProgressBar.Style = ProgressBarStyle.Blocks;
                SyncProgressBar.Value = SyncProgressBar.Minimum;
            }
        }
        #endregion

        #region "evt SettingsTabPanel"
        /// <summary>
        /// Switches to the Settings tab (tabSelected == 2), in the same way the Sync tab handlers
        /// switch to tab 1; a click on the tab already shown does nothing.
        /// </summary>
        private void SettingsTabPanel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 2)
            {
                return;
            }

            HideMenuTabs();
            SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            SettingsPanel.Visible = true;
            tabSelected = 2;
        }

        /// <summary>
        /// Hovering over the Settings tab shows its highlight unless it is already selected.
        /// </summary>
        private void SettingsTabPanel_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            }
        }

        /// <summary>
        /// Leaving the Settings tab clears the highlight unless Settings is the selected tab.
        /// </summary>
        private void SettingsTabPanel_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt SettingsTabPicture"
        /// <summary>
        /// Same switch to Settings as SettingsTabPanel_Click, for clicks on the tab's picture.
        /// </summary>
        private void SettingsTabPicture_Click(object sender, EventArgs e)
        {
            if (tabSelected == 2)
            {
                return;
            }

            HideMenuTabs();
            SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            SettingsPanel.Visible = true;
            tabSelected = 2;
        }

        /// <summary>
        /// Hovering over the picture highlights the Settings tab's panel, so the whole tab reacts
        /// alike.
        /// </summary>
        private void SettingsTabPicture_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            }
        }

        /// <summary>
        /// Leaving the picture clears the highlight unless Settings is the selected tab.
        /// </summary>
        private void SettingsTabPicture_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt SettingsTabLabel"
        /// <summary>
        /// Same switch to Settings as SettingsTabPanel_Click, for clicks on the tab's label.
        /// </summary>
        private void SettingsTabLabel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 2)
            {
                return;
            }

            HideMenuTabs();
            SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            SettingsPanel.Visible = true;
            tabSelected = 2;
        }

        /// <summary>
        /// Hovering over the label highlights the Settings tab's panel unless it is already
        /// selected.
        /// </summary>
        private void SettingsTabLabel_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_settings_bg;
            }
        }

        /// <summary>
        /// Leaving the label clears the highlight unless Settings is the selected tab.
        /// </summary>
        private void SettingsTabLabel_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 2)
            {
                SettingsTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt EmailTextBox"
        /// <summary>
        /// Pressing Enter, which arrives as character 13 (Keys.Return), submits the form as if the
        /// button were clicked. Null sender and args are passed because the click handler does not
        /// read them.
        /// </summary>
        private void EmailTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)(int)Keys.Return)
            {
                SubmitAndLogoutButton_Click(null, null);
            }
        }
        #endregion

        #region "evt PasswordTextBox"
        private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter submits only while the password box is editable, so a read-only password box
            // does not trigger a submit.
            if (e.KeyChar == (char)(int)Keys.Return && !PasswordTextBox.ReadOnly)
            {
                SubmitAndLogoutButton_Click(null, null);
            }
        }
        #endregion
        #region "helper funcs for 'Set Location' TextBox"
        /// <summary>
        /// Searches depth-first for any file that BoxUtilObj.IsFileLockedStrict reports as locked.
        /// It checks the folder's own files first, then recurses into each subfolder, and returns
        /// true on the first hit. A null folder gives false. An exception from the lock check on
        /// one file is swallowed, so that file counts as not locked, but exceptions from GetFiles
        /// or GetDirectories reach the caller.
        /// </summary>
        private Boolean IsAnyFileLockedInFolder(DirectoryInfo folderInfo)
        {
            Boolean isLocked = false;
            if (folderInfo == null)
                return isLocked;

            //1. check all files in current folder
            FileInfo[] fileInfos = folderInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
            foreach(FileInfo fileInfo in fileInfos)
            {
                try
                {
                    if (BoxUtilObj.IsFileLockedStrict(fileInfo.FullName))
                    {
                        isLocked = true;
                        return isLocked;
                    }
                }
                catch { }
            }

            //2. then check all files in subfolder
            DirectoryInfo[] folderInfos = folderInfo.GetDirectories("*", SearchOption.TopDirectoryOnly);
            foreach (DirectoryInfo subFolderInfo in folderInfos)
            {
                // Each subfolder's result overwrites isLocked, but the loop returns as soon as one
                // is true, so a later false cannot hide an earlier hit.
                isLocked = IsAnyFileLockedInFolder(subFolderInfo);
                if (isLocked)
                    return isLocked;
            }

            return isLocked;
        }
        #endregion
        #region "evt SetRootSyncFolderLocation"
        /// <summary>
        /// Lets the user pick a parent folder and moves the current root sync folder into it,
        /// keeping its folder name. The chosen path must first pass CheckNewRootSyncFolderPath. If
        /// a folder with the same name already exists there, the user must agree to merge.
        /// Cancelling the dialog does nothing.
        /// </summary>
        private void SetRootSyncFolderLocation_Click(object sender, EventArgs e)
        {
            try
            {
                LogInfoEntry("BoxDeskopForm::SetRootSyncFolderLocation_Click: entering...");
                
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = MessageStr.SYNC_SELECT_WHERE_TO_MOVE_SYNCPOINT;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The chosen path is checked and used as the move destination as it is, since
                    // the file system may tell letter case apart.
                    string path = dialog.SelectedPath;
                    LogInfoEntry("BelraTecForm::SetRootSyncFolderLocation_Click: User Selected folder: " + path);

                    //Check if the new path is acceptable
                    string error = CheckNewRootSyncFolderPath(path);
                    // CheckNewRootSyncFolderPath returns an empty string when the path is
                    // acceptable; any other value is shown to the user as the error text.
                    if (error != "")
                    {
                        ShowMessageBox(error, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return;
                    }

                    DirectoryInfo currSyncPointDirInfo = new DirectoryInfo(m_strSyncRootFolderPath);
                    string currSyncPointName = currSyncPointDirInfo.Name;
                    // The destination keeps the current folder's name. For example, a root at
                    // C:\Users\a\Sync and a chosen D:\Data give D:\Data\Sync.
                    string nextSyncPointPath = Path.Combine(path, currSyncPointName);
                    if (Directory.Exists(nextSyncPointPath))
                    {
                        // Only an existing destination triggers the merge question. Answering No
                        // cancels the move; Yes goes on into the existing folder.
                        if (ShowMessageBox(string.Format(MessageStr.SYNC_NEW_LOCATION_MERGE, currSyncPointName)
                            , s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1)
                            == DialogResult.No)
                        {
                            return;
                        }
                    }

                    //To change sync point's path, here we use a folder move strategy
                    try
                    {
                        // A failure inside the move is only logged here and no message box is
                        // shown. Errors before the move, such as building DirectoryInfo from the
                        // current root path, reach the outer catch, which also warns the user.
                        MoveFolderShowProgress(m_strSyncRootFolderPath, path);
                    }
                    catch (Exception eMove)
                    {
                        LogException(eMove, "BelraTecForm::SetRootSyncFolderLocation: ", "Error when calling MoveFolderShowProgress");
                    }
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::SetRootSyncFolderLocation_Click: ", "Unable to change Root Folder location.");
                ShowMessageBox(string.Format(MessageStr.SYNC_IS_UNABLE_TO_MOVE_MY_BOX, s_strBelraTecAppName),
                    s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            }
        }
        #endregion
        #region "evt OpenRootSyncFolder"
        /// <summary>
        /// Starting a process with a folder path opens it in the Windows shell. A missing folder is
        /// silently ignored, and any exception is logged and reported instead of shown.
        /// </summary>
        private void OpenRootSyncFolder_Click(object sender, EventArgs e)
        {
            try
            {
                if (Directory.Exists(m_strSyncRootFolderPath))
                    System.Diagnostics.Process.Start(m_strSyncRootFolderPath);
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::OpenRootSyncFolder_Click: ", "");
            }
        }
        #endregion
        #region "evt SubmitAndLogoutButton"
        /// <summary>
        /// Turns a failed login reply into a message for the user and a logged-out UI. On a
        /// "success" status it does nothing. The tray icon is switched to the offline image before
        /// the error code is examined.
        /// </summary>
        private void loginErrorHandler(JContainer result, String login = null) {
            string status = (string)GetValueFromJSONContainer(result, "status");
            if (status != "success") {
                notifyIconBelraTec.Icon = global::BelraTec.MainUI.Properties.Resources.toolbar_offline;

                // A login passed in by doLogin is used as is; only when the caller gives none is
                // it read from the reply. The value is needed later if single sign-on calls
                // doLogin again.
                if (login == null)
                    login = (string)GetValueFromJSONContainer(result, "login");

                string errorCode = ((string)GetValueFromJSONContainer(result, "code"));
                // The code is lower-cased so matches are case-insensitive. A missing code becomes
                // "" rather than null, so StartsWith below cannot throw, and an empty code falls
                // through to the generic branch.
                errorCode = errorCode != null ? errorCode.ToLower() : "";

                // The server's description is preferred; the built-in "could not login" text is
                // used only when the reply has none.
                string errorDesc = ((string)GetValueFromJSONContainer(result, "description")) ?? MessageStr.SYNC_RALLELIN_COULD_NOT_LOGIN;

                // A network failure shows a fixed message rather than the server description,
                // clears the password, resets the UI to logged-out and puts the cursor back in the
                // password box for another try.
                if (errorCode == "no_network") {
                    ShowMessageBox(MessageStr.SYNC_INTERNET_CONNECTION_IS_DOWN,
                        s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }

                else if (errorCode == "wrong_certificate") {
                    ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }

                else if (errorCode == "invalid_login") {
                    ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }
                else if (errorCode == "login_limit" || errorCode == "auth_attempts_for_ip_limit_reached")
                {
                    ShowMessageBox(errorDesc
                        , s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }
                else if (errorCode == "not_logged_id" || errorCode == "not_logged_in") {
                    ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }
                else if (errorCode == "unauthorized_device" || errorCode == "exceeded_device_limit")
                {
                    ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                    return;
                }
                else if (errorCode.StartsWith("application_restricted"))
                {
                    if (errorCode == "application_restricted")
                    {
                        ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    else if (errorCode == "application_restricted_sync_enterprise_disabled")
                    {
                        ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    else if (errorCode == "application_restricted_sync_enterprise_user_is_not_sync_user")
                    {
                        ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    else if (errorCode == "application_restricted_sync_non_enterprise_user_is_not_sync_user")
                    {
                        ShowMessageBox(errorDesc, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    }
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                }
                else if (errorCode == "need_ticket")
                {
                    // Each key chain walks nested JSON: first into "sso_urls", then to the named
                    // URL inside it.
                    object[] key = { "sso_urls", "ssoUrl" };
                    string sso_url = (string)GetValueFromJSONContainerUsingKeyChain(result, key);
                    object[] key2 = { "sso_urls", "errorRedirectUrl" };
                    string sso_error_url = (string)GetValueFromJSONContainerUsingKeyChain(result, key2);
                    object[] key3 = { "sso_urls", "loggedInRedirectUrl" };
                    string sso_loggedin_url = (string)GetValueFromJSONContainerUsingKeyChain(result, key3);

                    RalleLinSingleSignOnForm SSOForm = new RalleLinSingleSignOnForm();
                    // The sign-on dialog is shown only when Initialize succeeds. ErrorCode is read
                    // in either case, so a failed Initialize is handled by whatever code the form
                    // reports.
                    if (SSOForm.Initialize(sso_url, sso_error_url, sso_loggedin_url))
                    {
                        SSOForm.ShowDialog();
                    }
                    switch (SSOForm.ErrorCode)
                    {
                        case RalleLinSingleSignOnForm.SSOErrorCode.NoError:
                            LogInfoEntry("RalleLinSingleSignOnForm.ErrorCode = NoError");
                            // A successful sign-on logs in again with the same login, an empty
                            // password and the ticket from the form. If that login fails, control
                            // comes back into this handler through doLogin.
                            doLogin(login, "", SSOForm.TicketID);
                            break;
                        case RalleLinSingleSignOnForm.SSOErrorCode.NotSSOUser:
                            LogInfoEntry("RalleLinSingleSignOnForm.ErrorCode = NotSSOUser");
                            ShowMessageBox(MessageStr.SYNC_SSO_IS_NOT_ENABLED_ON
                                , s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            SetLoggedOutUIState();
                            // For a user without single sign-on, the SSO checkbox is unticked so
                            // the next attempt uses email and password, and the email box is
                            // selected for editing.
                            UseSingleSignOnCheckBox.Checked = false;
                            EmailTextBox.Focus();
                            EmailTextBox.SelectAll();
                            break;
                        case RalleLinSingleSignOnForm.SSOErrorCode.SignOnCanceled:
                            LogInfoEntry("RalleLinSingleSignOnForm.ErrorCode = SignOnCanceled");
                            // A cancelled sign-on leaves the SSO checkbox ticked, so the user can
                            // simply try again.
                            ShowMessageBox(MessageStr.SYNC_NO_SSO, s_strBelraTecAppName
                                , MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            SetLoggedOutUIState();
                            EmailTextBox.Focus();
                            EmailTextBox.SelectAll();
                            break;
                        case RalleLinSingleSignOnForm.SSOErrorCode.UnauthorizedDevice:
                            LogInfoEntry("RalleLinSingleSignOnForm.ErrorCode = UnauthorizedDevice");
                            ShowMessageBox(MessageStr.SYNC_SSO_UNAUTHORIZED_DEVICE, s_strBelraTecAppName
                                , MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            SetLoggedOutUIState();
                            UseSingleSignOnCheckBox.Checked = false;
                            EmailTextBox.Focus();
                            EmailTextBox.SelectAll();
                            break;
                        case RalleLinSingleSignOnForm.SSOErrorCode.ExceededDeviceLimit:
                            LogInfoEntry("RalleLinSingleSignOnForm.ErrorCode = ExceededDeviceLimit");
                            ShowMessageBox(MessageStr.SYNC_SSO_EXCEEDED_DEVICE_LIMIT, s_strBelraTecAppName
                                , MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            SetLoggedOutUIState();
                            UseSingleSignOnCheckBox.Checked = false;
                            EmailTextBox.Focus();
                            EmailTextBox.SelectAll();
                            break;
                        default:
                            ShowMessageBox(MessageStr.SYNC_GENERAL_SSO_FAILURE, s_strBelraTecAppName
                                , MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            SetLoggedOutUIState();
                            EmailTextBox.Focus();
                            EmailTextBox.SelectAll();
                            break;
                    }
                }
                else //any other kind of login error
                {
                    // Unknown codes are logged with their code and description before the
                    // description is shown, so unexpected server replies can be traced in the log.
                    LogInfoEntry("SubmitAndLogoutButton_click: Unknown Login Error");
                    LogInfoEntry(" Error Code: " + errorCode);
                    LogInfoEntry(" Error Description: " + errorDesc);
                    ShowMessageBox(errorDesc,
                        s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    PasswordTextBox.Text = string.Empty;
                    SetLoggedOutUIState();
                    PasswordTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Logs in through LogIn with the trimmed login, the password as given and an optional
        /// ticket (empty for ordinary logins). A "success" status goes to OnSuccessfulLogin. Any
        /// other status goes to loginErrorHandler along with the login.
        /// </summary>
        private void doLogin(string login, string password, string ticket) {
            LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Non empty email address or password. Check if UserData folder and file exists for this email: " + login);

            JContainer result = LogIn(login.Trim(), password, ticket);
            
            // A null reply from LogIn means no response came back; this case takes a separate path
            // that ends in the same logged-out UI as a failed login.
            if (result != null)
            {
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status != "success")
                {
                    LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: login failed");
                    loginErrorHandler(result, login);
                }
                else
                {
                    OnSuccessfulLogin();
                }
            }
            else
            {
                // With no reply there is no description to read, so the built-in "could not login"
                // message is the expected fallback.
                string errorDesc = ((string)GetValueFromJSONContainer(result, "description")) ?? MessageStr.SYNC_RALLELIN_COULD_NOT_LOGIN;
                LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: no result from login command Error Description: " + errorDesc);
                ShowMessageBox(errorDesc,
                    s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                PasswordTextBox.Text = string.Empty;
                SetLoggedOutUIState();
                PasswordTextBox.Focus();
            }
        }

        /// <summary>
        /// One button handles both actions: while loggedin is true it logs out, otherwise it
        /// validates the fields and logs in.
        /// </summary>
        private void SubmitAndLogoutButton_Click(object sender, EventArgs e)
        {
            LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Entering...");
            if (loggedin)
            {
                LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Already logged in. So we try to logout. First disable timers.");
                // The button is disabled first so a second click cannot start another logout while
                // this one runs. Re-enabling it is left to the logged-out UI state, or to a failure.
                SubmitAndLogoutButton.Enabled = false;
                try
                {
                    // The logout work and its completion step run synchronously on the UI thread,
                    // with null arguments, instead of on a BackgroundWorker. Both finish before
                    // SetLoggedOutUIState runs.
                    LogOut_DoWork(null, null);
                    LogOut_RunWorkerCompleted(null, null);

                    LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Calling SetLoggedOutUIState to do the actual logout");
                    SetLoggedOutUIState();
                }
                catch (Exception ex)
                {
                    LogAndReportException(ex, "BelraTecForm::SubmitAndLogoutButton_Click: "
                        , "");
                    // The button comes back so the user can try the logout again.
                    SubmitAndLogoutButton.Enabled = true;
                }
            }
            else
            {
                LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Not logged in yet. So we will try to login.");

                // The typed email and password are captured before MigrateLegacyUser and written
                // back after it. Whatever the migration does to the fields, the login then uses
                // what the user typed.
                string tempEmail = EmailTextBox.Text;
                string tempPwd = PasswordTextBox.Text;

                JContainer migrateResult = MigrateLegacyUser();
                if (migrateResult != null)
                {
                    String status = (string)GetValueFromJSONContainer(migrateResult, "status");
                    if (status != "success")
                    {
                        String errorCode = ((string)GetValueFromJSONContainer(migrateResult, "code"));
                        // A migration that fails for lack of network ends the click silently, with
                        // no message and no login attempt. Other migration failures, and a null
                        // result, go on to the login.
                        if (errorCode == "no_network")
                        {
                            return;
                        }
                    }
                }
                EmailTextBox.Text = tempEmail;
                PasswordTextBox.Text = tempPwd;

                // Ordinary login needs both email and password. Single sign-on needs only the
                // email, since the password is replaced by a ticket later.
                if (!UseSingleSignOnCheckBox.Checked)
                {
                    if (String.IsNullOrEmpty(EmailTextBox.Text) || String.IsNullOrEmpty(PasswordTextBox.Text))
                    {
                        LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Email or Password entered is empty");
                        ShowMessageBox(MessageStr.SYNC_REQUIRE_EMAIL_ADDRESS_AND_PWD,
                            s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(EmailTextBox.Text))
                    {
                        LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: UseSingle Signon enable and Email entered is empty");
                        ShowMessageBox(MessageStr.SYNC_REQUIRE_EMAIL_ADDRESS,
                            s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        return;
                    }
                }

                // The password passes through untrimmed; only the login is trimmed inside doLogin.
                doLogin(EmailTextBox.Text, PasswordTextBox.Text, "");
            }
            LogInfoEntry("BelraTecForm::SubmitAndLogoutButton_Click: Exiting...");
        }
        #endregion

        /// <summary>
        /// Returns the root sync folder path reported by the Python side. On a non-success status
        /// or an exception it returns the empty starting value, so callers get "" rather than an
        /// exception.
        /// </summary>
        private string GetRootSyncFolderPathOfCurrentUser()
        {
            string rootFolderPath = "";
            try
            {
                JContainer result = PyBoxInvoke("GetCurrentUserRootSyncFolderPath");
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status == "success")
                {
                    rootFolderPath = (string)GetValueFromJSONContainer(result, "root_folder_path");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "GetRootSyncFolderPathOfCurrentUser()", "Failed to get current root folder path.");
            }

            return rootFolderPath;
        }

        /// <summary>
        /// Asks the Python side whether newPath can become the root sync folder. It returns "" when
        /// acceptable, the reply's status text when not, and "internal error" if the call throws,
        /// so the caller only needs to compare with "".
        /// </summary>
        private string CheckNewRootSyncFolderPath(string newPath)
        {
            string error = "internal error";

            try
            {
                JContainer result;
                using (Py.GIL())
                {
                    // The PyString argument is created inside the GIL block, as Python.NET objects
                    // require the interpreter lock to be held.
                    result = PyBoxInvoke("CheckNewRootSyncFolderPath", new PyString(newPath));
                }
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status == "success")
                {
                    error = "";
                }
                else
                {
                    error = status;
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "CheckNewRootSyncFolderPath()", "Failed to check new root folder path.");
            }

            return error;
        }

        /// <summary>
        /// Reads the current sync settings into a name-to-string dictionary from the reply's
        /// "settings" object. A failure status or exception is logged and swallowed. The caller
        /// then gets an empty dictionary, or the entries added before an exception partway through.
        /// </summary>
        private Dictionary<string, string> GetSyncSettings()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();

            try
            {
                JContainer result = PyBoxInvoke("GetCurrentSyncSettings");
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status == "success")
                {
                    foreach (JProperty currSetting in ((JContainer)result["settings"]))
                    {
                        // Each JSON property becomes one entry: its name as the key and its value
                        // cast to string as the value.
                        settings.Add(currSetting.Name, (string)currSetting.Value);
                    }
                }
                else
                {
                    string errorCode = (string)GetValueFromJSONContainer(result, "code");
                    throw new Exception(errorCode);
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "GetCurrentUserSettings()", "Failed to get user settings.");
            }

            return settings;
        }

        /// <summary>
        /// Passes the settings straight to PyBoxSetSyncSettings. Errors are logged only, so the
        /// caller is not told whether the settings were saved.
        /// </summary>
        private void SetSyncSettings(Dictionary<string, string> settings)
        {
            try
            {
                PyBoxSetSyncSettings(settings);
            }
            catch (Exception ex)
            {
                LogException(ex, "SetSyncSettings()", "Failed to set user settings.");
            }
        }

        #region "evt HelpTabPanel"
        /// <summary>
        /// Switches to the Help tab (tabSelected == 3), in the same way the Sync and Settings
        /// handlers switch tabs; a click on the tab already shown does nothing.
        /// </summary>
        private void HelpTabPanel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 3)
            {
                return;
            }
            HideMenuTabs();

            HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            HelpPanel.Visible = true;
            tabSelected = 3;
        }

        /// <summary>
        /// Hovering over the Help tab shows its highlight unless it is already selected.
        /// </summary>
        private void HelpTabPanel_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 3)
            {
                HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            }
        }

        /// <summary>
        /// Leaving the Help tab clears the highlight unless Help is the selected tab.
        /// </summary>
        private void HelpTabPanel_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 3)
            {
                HelpTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt HelpTabPicture"
        /// <summary>
        /// Same switch to Help as HelpTabPanel_Click, for clicks on the tab's picture.
        /// </summary>
        private void HelpTabPicture_Click(object sender, EventArgs e)
        {
            if (tabSelected == 3)
            {
                return;
            }

            HideMenuTabs();

            HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            HelpPanel.Visible = true;
            tabSelected = 3;
        }

        /// <summary>
        /// Hovering over the picture highlights the Help tab's panel unless it is already selected.
        /// </summary>
        private void HelpTabPicture_MouseEnter(object sender, EventArgs e)
        {
            if (tabSelected != 3)
            {
                HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            }
        }

        /// <summary>
        /// Leaving the picture clears the highlight unless Help is the selected tab.
        /// </summary>
        private void HelpTabPicture_MouseLeave(object sender, EventArgs e)
        {
            if (tabSelected != 3)
            {
                HelpTabPanel.BackgroundImage = null;
            }
        }
        #endregion

        #region "evt HelpTabLabel"
        /// <summary>
        /// Same switch to Help as HelpTabPanel_Click, for clicks on the tab's label.
        /// </summary>
        private void HelpTabLabel_Click(object sender, EventArgs e)
        {
            if (tabSelected == 3)
            {
                return;
            }

            HideMenuTabs();
            HelpTabPanel.BackgroundImage = global::BelraTec.MainUI.Properties.Resources.btn_help_bg;
            HelpPanel.Visible = true;
            tabSelected = 3;
        }
        #endregion
    }
}
