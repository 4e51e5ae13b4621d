/*
 * Handles the main window's help tab, its web links and login-page shortcuts, the logged-in and
 * logged-out UI states, form shutdown, background uploads and moving the synced root folder.
 * Moving the folder runs in a BackgroundWorker while a modal progress dialog blocks the UI thread.
 * The worker first waits until no file in the source folder is locked, then calls the Python
 * MoveSyncPoint function with managed callbacks that report progress and collect failed paths into
 * shared lists. The completion handler, back on the UI thread, closes the dialog, re-locks the new
 * root, reports any failures and creates or refreshes the Links, Favorites and Desktop shortcuts
 * that per-folder registry flags control. Every call into the Python module holds the GIL while it
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


//.net framework specific
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;


//Additional namespaces
using Python.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using BelraTec.GalsaZo;
using BelraTec.MainUI.Properties;
using BelraTec;
using Microsoft.Win32;
using AppLimit.NetSparkle;
using Threading = System.Threading;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : Form
    {
        private void HelpTabLabel_MouseEnter(object sender, EventArgs e)
        {
            // The hover highlight is applied only while tabSelected isn't 3, so the background
            // that the selected state sets is left alone.
            if (tabSelected != 3) 
            {
                HelpTabPanel.BackgroundImage = Resources.btn_help_bg;
            }
        }

        private void HelpTabLabel_MouseLeave(object sender, EventArgs e)
        {
            // Same guard as MouseEnter: leaving the label while tabSelected is 3 keeps the
            // background.
            if (tabSelected != 3)
            {
                HelpTabPanel.BackgroundImage = null;
            }
        }

        private void BrowseHelpArticulesLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
				// Process.Start with a URL opens it with the system's default handler. Any
				// exception, such as a missing handler or an empty URL field, is logged and
				// reported instead of leaving the event handler.
				Process.Start(m_urlBoxHelpNew);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::BrowseHelpArticulesLink_LinkClicked: ", "");
            }
        }

        private void SubmitATicketLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxHelpContact);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::SubmitATicketLink_LinkClicked: ", "");
            }
        }

        private void ProblemsSyncingLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxHelpProbSync);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::ProblemsSyncingLink_LinkClicked: ", "");
            }
        }

        private void DirectLinkingFilesLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxHelpDirectLink);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::DirectLinkingFilesLink_LinkClicked: ", "");
            }
        }

        private void SystemRequirementsLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxHelpSysReq);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::SystemRequirementsLink_LinkClicked: ", "");
            }
        }

        private void HowToSyncAFolderLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxHelpHowToSync);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::HowToSyncAFolderLink_LinkClicked: ", "");
            }
        }

        private void CreateBoxAccountLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxAccountCreate);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::CreateBoxAccountLink_LinkClicked: ", "");
            }
        }

        /// <summary>
        /// Uses the plain login URL when no token is held. Otherwise the current token is appended
        /// to the token-login URL, so the browser opens already signed in. For example, an empty
        /// _currentUserToken returns m_urlBoxLogin unchanged.
        /// </summary>
        private string GetBoxLoginURL()
        {
            string weblink = m_urlBoxLogin;
            if (!string.IsNullOrEmpty(_currentUserToken))
            {
                weblink = m_urlBoxLoginUsingAuthToken + _currentUserToken;
            }
            return weblink;
        }

        private void BoxTabPanel_Click(object sender, EventArgs e)
        {
            try
            {
                // The panel, picture and label of this tab share the same behaviour, so a click on
                // any of them opens the same URL.
                Process.Start(GetBoxLoginURL());
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::BoxTabPanel_Click: ", "");
            }
        }

        private void BoxTabPicture_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GetBoxLoginURL());
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::BoxTabPicture_Click: ", "");
            }
        }

        private void BoxTabLabel_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GetBoxLoginURL());
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::BoxTabLabel_Click: ", "");
            }
        }

        #region Private methods
        /// <summary>
        /// Static and internally settable, so other code in the assembly can reach the form
        /// instance through it.
        /// </summary>
        internal static BelraTecForm IPCBelraTecForm { get; set; }

        /// <summary>
        /// Deletes the matching shortcuts in the top level of one folder; subfolders aren't
        /// searched. A null or empty path returns at once.
        /// </summary>
        private void DeleteBoxLinksInFolder(string folderPath)
        {
            if (folderPath == null || folderPath == "")
            {
                return;
            }

            if (Directory.Exists(folderPath))
            {
                DirectoryInfo aDir = new DirectoryInfo(folderPath);
                if (aDir != null)
                {
                    FileInfo[] arruFi = aDir.GetFiles();
                    foreach (FileInfo fi in arruFi)
                    {
                        // EndsWith here is case-sensitive, so a file ending in ".LNK" is skipped.
                        // The name checks below ignore case.
                        if (fi.Name.EndsWith(".lnk"))
                        {
                            if (fi.Name.Equals("BelraTec.lnk", StringComparison.CurrentCultureIgnoreCase) ||
                                fi.Name.Equals("RalleLin Folder.lnk", StringComparison.CurrentCultureIgnoreCase) ||
                                fi.Name.StartsWith("My Box Files", StringComparison.CurrentCultureIgnoreCase))
                            {
                                string filepath = fi.FullName;
                                // Rechecked because the listing is a snapshot taken before the
                                // loop, and a file may already be gone by the time it is reached.
                                if (File.Exists(filepath))
                                {
                                    BoxUtilObj.DeleteFile(filepath);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the old shortcuts from the Desktop, Favorites and Links folders. The Links
        /// folder has no Environment.SpecialFolder entry, so its path comes from the shell's
        /// known-folder API.
        /// </summary>
        private void DeleteBoxShortcuts()
        {
            //Delete Shortcut in Desktop and Favorites
            string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DeleteBoxLinksInFolder(folderPath);

            folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            DeleteBoxLinksInFolder(folderPath);


            //Get Links folder
            string linksfolderpath = null;
            try
            {
                IntPtr pszPath;
                // A return of 0 (S_OK) means pszPath holds a COM-allocated string, which must be
                // copied and then freed with FreeCoTaskMem.
                if (SHGetKnownFolderPath(KnownFolder.Links, 0u, IntPtr.Zero, out pszPath) == 0)
                {
                    linksfolderpath = Marshal.PtrToStringUni(pszPath);
                    Marshal.FreeCoTaskMem(pszPath);
                }
            }
            catch
            {
            }

            if (linksfolderpath != null)
            {
                DeleteBoxLinksInFolder(linksfolderpath);
            }
        }

        /// <summary>
        /// Points a shortcut named after the sync root folder at that folder, in the Links and
        /// Favorites folders. With bUpdateOnlyNoCreate set, only shortcuts that already exist are
        /// touched, so one the user deleted isn't brought back.
        /// </summary>
        private void AddFavoriteLinks(bool bUpdateOnlyNoCreate)
        {
            try 
	        {	        
                LogInfoEntry("Adding BelraTec to Favorite Links");

                //Get Links folder
                string linksfolderpath = null;
                try
                {
                    IntPtr pszPath;
                    if (SHGetKnownFolderPath(KnownFolder.Links, 0u, IntPtr.Zero, out pszPath) == 0)
                    {
                        linksfolderpath = Marshal.PtrToStringUni(pszPath);
                        Marshal.FreeCoTaskMem(pszPath);
                    }
                }
                catch
                {
                }
                if (linksfolderpath != null)
                {
                    // The shortcut is named after the last part of the root path, so a root of
                    // "C:\Users\x\Sync" gives "Sync.lnk".
                    string shortcutPath = Path.Combine(linksfolderpath, new DirectoryInfo(m_strSyncRootFolderPath).Name + ".lnk");

                    //Check if path exists and does not want create new
                    if ((((bUpdateOnlyNoCreate == false) && (!File.Exists(shortcutPath))) ||
                        File.Exists(shortcutPath)))
                    {
                        using (ShellShortcut shortcut = new ShellShortcut(shortcutPath))
                        {
                            // An existing shortcut is rewritten only when its target differs from
                            // the root path, ignoring case, so an up-to-date one isn't saved
                            // again.
                            if ((!File.Exists(shortcutPath)) ||
                                    (shortcut.Path.ToLower() != m_strSyncRootFolderPath.ToLower()))
                            {
                                shortcut.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                                shortcut.Path = m_strSyncRootFolderPath;
                                // The icon is taken from foldersync.ico in the program folder, for
                                // every shortcut this file writes.
                                shortcut.IconPath = Path.Combine(m_strProgramFilesBelraTecFolderPath, "foldersync.ico");
                                shortcut.Save();
                            }
                        } 
                    }
                }

                //Get Favorites folder
                // (mono has none: its empty path would put the shortcut in the current folder)
                if (System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites) != "")
                {
                    string shortcutPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites), new DirectoryInfo(m_strSyncRootFolderPath).Name + ".lnk");

                    //Check if path exists and does not want create new
                    if ((((bUpdateOnlyNoCreate == false) && (!File.Exists(shortcutPath))) ||
                        File.Exists(shortcutPath)))
                    {
                        using (ShellShortcut shortcut = new ShellShortcut(shortcutPath))
                        {
                            if ((!File.Exists(shortcutPath)) ||
                                    (shortcut.Path.ToLower() != m_strSyncRootFolderPath.ToLower()))
                            {
                                shortcut.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                                shortcut.Path = m_strSyncRootFolderPath;
                                shortcut.IconPath = Path.Combine(m_strProgramFilesBelraTecFolderPath, "foldersync.ico");
                                shortcut.Save();
                            }
                        }
                    }
                }
	        }
	        catch
	        {
	        }
        }
        
        /// <summary>
        /// Same create-or-refresh rule as AddFavoriteLinks, applied to the Desktop folder.
        /// </summary>
        private void AddDesktopShortcut(bool bUpdateOnlyNoCreate)
        {
            try 
	        {	        
                LogInfoEntry("Adding BelraTec shortcut to Desktop");
                string shortcutPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), new DirectoryInfo(m_strSyncRootFolderPath).Name + ".lnk");
                // With bUpdateOnlyNoCreate false and no file, the shortcut is created; with it
                // true and no file, nothing is done.
                if ( (((bUpdateOnlyNoCreate == false) && (!File.Exists(shortcutPath))) ||
                    File.Exists(shortcutPath)))
                {
                    using (ShellShortcut shortcut = new ShellShortcut(shortcutPath))
                    {
                        if ((!File.Exists(shortcutPath)) ||
                                (shortcut.Path.ToLower() != m_strSyncRootFolderPath.ToLower()))
                        {
                            shortcut.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                            shortcut.Path = m_strSyncRootFolderPath;
                            shortcut.IconPath = Path.Combine(m_strProgramFilesBelraTecFolderPath, "foldersync.ico");
                            shortcut.Save();
                        }
                    }
                }
        	}    
            catch
	        {
	        }
        }

        /// <summary>
        /// Compares dotted version strings part by part as integers, not as text. For example,
        /// "1.10" against "1.9" compares 10 with 9 and returns false. Any part that fails
        /// int.Parse, or a null argument, ends in the catch and returns false.
        /// </summary>
        private bool IsVersionAOlderThanB(string a, string b)
        {
            try
            {
                //a Major.Minor.Build.Revision
                //b Major.Minor.Build.Revision
                string[] as_part = a.Split('.');
                string[] bs_part = b.Split('.');

                // The loop runs over the parts of the longer version, a missing part counting as
                // 0, so "4.0" is older than "4.0.5". The first part that differs decides the result.
                for (int i = 0; i < Math.Max(as_part.Length, bs_part.Length); i++)
                {
                    int avalue = (i < as_part.Length) ? int.Parse(as_part[i]) : 0;
                    int bvalue = (i < bs_part.Length) ? int.Parse(bs_part[i]) : 0;

                    if (avalue < bvalue) return true;
                    if (avalue > bvalue) return false;
                }
                
            }
            catch
            {

            }
            // Equal versions, such as "2.1" and "2.1.0", fall through the loop and are not older.
            return false;
        }

        /// <summary>
        /// Clears every tab highlight and hides all three panels. Callers then show the one tab
        /// they want.
        /// </summary>
        private void HideMenuTabs()
        {
            SyncTabPanel.BackgroundImage = null;
            SettingsTabPanel.BackgroundImage = null;
            HelpTabPanel.BackgroundImage = null;
            SyncPanel.Visible = false;
            SettingsPanel.Visible = false;
            HelpPanel.Visible = false;
        }

        private void ShowForm()
        {
            this.Show();
            this.BringWindowToFrontAndActivate();
        }

        /// <summary>
        /// Calls Activate, Focus, BringToFront and TopLevel together to raise the window and give
        /// it input focus, for example when it is shown from the tray.
        /// </summary>
        internal void BringWindowToFrontAndActivate()
        {
            this.Activate();
            this.Focus();
            this.BringToFront();
            this.SetTopLevel(true);
            this.TopLevel = true;
        }

        /// <summary>
        /// Close form by user request. The user request could be form close button or tray icon menutab close click event handler
        /// </summary>
        internal void CloseForm(bool bWarn)
        {
            // With bWarn, the user can cancel: answering No returns before any shutdown step runs.
            if (bWarn == true)
            {
                LogInfoEntry("BelraTecForm::CloseForm: Close Form with warning requested, user must have requested it.");
                if (ShowMessageBox(String.Format(MessageStr.SYNC_CLOSE_WARNING, s_strBelraTecAppName, s_strBelraTecAppName),
                                   s_strBelraTecAppName,
                                   MessageBoxButtons.YesNo,
                                   MessageBoxIcon.Question,
                                   MessageBoxDefaultButton.Button1) == DialogResult.No)
                {
                    return;
                }
                else
                {
                    LogInfoEntry("BelraTecForm::CloseForm: User acknowledged the warning.");
                }
            }
            else
            {
                LogInfoEntry("BelraTecForm::CloseForm: Close Form without warning requested, user must be upgrading or uninstalling the product, or form initialization failed.");
            }
            
            try
            {
                // Cleared before Close is called, so the form's closing logic doesn't cancel this
                // close.
                cancelClose = false;

                LogInfoEntry("BelraTecForm::CloseForm: Closing the form.");

                LogInfoEntry("BelraTecForm::CloseForm: Terminating the Logger.");
                if (m_threadedLogger != null)
                {
                    // The logger is stopped first. Python is shut down next, and only then are the
                    // tray icon and the form closed.
                    m_threadedLogger.Terminate(true);
                }

                LogDebugEntry("BelraTecForm::CloseForm: Shuttingdown python interpretor...");
                ShutdownPython();

                LogDebugEntry("BelraTecForm::CloseForm: Closing Sync.");
                // The tray icon goes with the form
                notifyIconBelraTec.Dispose();
                this.Close();
            }
            finally
            {
                // Set in finally so the form counts as closed even if a shutdown step throws.
                _isFormClosed = true;
            }
        }

        /// <summary>
        /// Shows the busy indicator and disables the credential inputs, then calls PyBoxLogin
        /// synchronously and returns its JSON reply unchanged. The inputs stay disabled here;
        /// SetLoggedInUIState or SetLoggedOutUIState enables them again.
        /// </summary>
        private JContainer LogIn(string login, string password, string ticket)
        {
            dontHaveAccountLabel.Visible = false;
            RegisterBoxAccountLink.Visible = false;
            loginLabel.Visible = true;
            loginPictureBox.Visible = true;

            this.EmailTextBox.Enabled = false;
            this.PasswordTextBox.Enabled = false;
            this.SubmitAndLogoutButton.Enabled = false;

            this.UpdateStatusBarText(MessageStr.SYNC_LOGGING_IN_TO_BOX, "");
            JContainer loginJsonObject = PyBoxLogin(login, password, ticket);

            return loginJsonObject;
        }

        /// <summary>
        /// Safe to call from worker threads: off the UI thread it re-invokes itself through
        /// Control.Invoke, which blocks the caller until the user closes the box, and the answer is
        /// returned.
        /// </summary>
        private DialogResult ShowMessageBox(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult r = DialogResult.None;
            if (this.InvokeRequired)
            {
                ShowMessageDelegate invoker = new ShowMessageDelegate(this.ShowMessageBox);
                r = (DialogResult)this.Invoke(invoker, message, title, buttons, icon, defaultButton);
            }
            else
            {
                r = MessageBox.Show(this, message, title, buttons, icon, defaultButton);
            }
            return r;
        }

        /// <summary>
        /// ShowDialog blocks here until MoveFolderShowProgress_RunWorkerCompleted closes the
        /// dialog. The worker's ProgressChanged and RunWorkerCompleted events are raised on this UI
        /// thread, because the worker is started from it.
        /// </summary>
        private void MoveFolderShowProgress(string sourceFolder, string destFolderLocation)
        {
            string title = MessageStr.SYNC_CHANGING_MY_BOX_FILES_LOCATION;
            string who = MessageStr.SYNC_MOVING_THE_MY_BOX_FILES_FOLDER;

            //显示进度条
            moveFolderProgressForm = new ProgressForm(title, who, true);
            moveFolderProgressForm.Owner = this;
            // Set to long.MaxValue as the form's total. The bar itself is driven by the
            // percentages that ProgressChanged assigns to CurrentProgressPercentage.
            moveFolderProgressForm.TotalProgress = long.MaxValue;

            BackgroundWorker worker = new BackgroundWorker();

            // Add "wireups" for the events.
            worker.ProgressChanged += new ProgressChangedEventHandler(MoveFolderShowProgress_ProgressChanged);
            worker.WorkerReportsProgress = true;

            worker.DoWork += new DoWorkEventHandler(MoveFolderShowProgress_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MoveFolderShowProgress_RunWorkerCompleted);

            // Begin the background operations and show the progress dialog.
            worker.RunWorkerAsync(new string[] { sourceFolder, destFolderLocation });

            moveFolderProgressForm.ShowDialog();
        }

        /// <summary>
        /// Called from Python during the move. It turns count out of total into a percentage capped
        /// at 100: 250 of 1000 reports 25, and a count above total reports 100. Calls made while
        /// _moveWorker is null are dropped.
        /// </summary>
        void OnProgressCallback(long count, long total)
        {
            if (_moveWorker != null)
                _moveWorker.ReportProgress((int)Math.Round(100 * Math.Min(1, (double)count / total)));
        }
        /// <summary>
        /// Failed names build up in the lists that PyMoveMyBoxFiles creates, and the completion
        /// handler lists them in its report.
        /// </summary>
        void OnFailedFolder(string name)
        {
            _failedFolders.Add(name);
        }
        void OnFailedFile(string name)
        {
            _failedFiles.Add(name);
        }

        /// <summary>
        /// Runs on the move worker's thread. It calls MoveSyncPoint with the old and new paths and
        /// three callbacks. Errors are logged and not thrown, so the completion handler still runs.
        /// </summary>
        void PyMoveMyBoxFiles(string oldPath, string newPath)
        {
            LogInfoEntry("BelraTecForm::PyMoveMyBoxFiles: Entering");

            try
            {
                //Reset the counters containing the lost of Folders & Files that could not be moved.
                _failedFolders = new List<string>();
                _failedFiles = new List<string>();

                //Assign the callbacks
                if (_progressCallback == null)
                    _progressCallback = OnProgressCallback;
                if (_failedFolderCallback == null)
                    _failedFolderCallback = OnFailedFolder;
                if (_failedFileCallback == null)
                    _failedFileCallback = OnFailedFile;

                Py.GILState pyLock = null;

                try
                {

                    LogInfoEntry("BelraTecForm::PyMoveMyBoxFiles: Calling MoveSyncPoint() method in python script.");

                    if (PythonEngine.IsInitialized && m_pyAppInitModule != null)
                    {

                        // The GIL is taken only when the engine and module are ready, and the
                        // finally below releases it on every path.
                        pyLock = Py.GIL();

                        string callback_args = "";

                        // Arguments are passed in the order MoveSyncPoint takes them: old path,
                        // new path, progress callback, failed-folder callback, failed-file
                        // callback.
                        using (PyTuple callbackTuple = new PyTuple(new PyObject[] { new PyString(oldPath), new PyString(newPath), PyObject.FromManagedObject(_progressCallback), PyObject.FromManagedObject(_failedFolderCallback), PyObject.FromManagedObject(_failedFileCallback) }))
                        {
                            using (PyObject ret = m_pyAppInitModule.InvokeMethod("MoveSyncPoint", callbackTuple))
                            {
                                if (ret == null)
                                {
                                    LogErrorEntry("BelraTecForm::PyMoveMyBoxFiles: MoveSyncPoint() returned null object");
                                }

                                callback_args = ret.ToString();

                                if (!String.IsNullOrEmpty(callback_args) && callback_args != "None")
                                {
                                    JContainer callbackUserObject = JsonConvert.DeserializeObject<JContainer>(callback_args);
                                }
                            }
                        }
                    }
                    else
                    {

                        if (!PythonEngine.IsInitialized)
                        {
                            LogErrorEntry("Python was not initialized properly.");
                        }

                        if (m_pyAppInitModule == null)
                        {
                            LogErrorEntry("Python module WinAppInit is not loaded.");
                        }
                    }
                }
                catch (System.Exception e)
                {
                    LogException(e, "BelraTecForm::PyMoveMyBoxFiles: ", "Error on Invoke method");
                }
                finally
                {
                    if (pyLock != null)
                    {
                        pyLock.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                LogException(ex, "PyMoveMyBoxFiles()", "Failed to move My Box Files.");
            }
        }

        /// <summary>
        /// Runs on a pool thread. It waits until no file in the source folder is locked, unlocks
        /// the sync folder, then moves it through Python.
        /// </summary>
        private void MoveFolderShowProgress_DoWork(object sender, DoWorkEventArgs e)
        {
            // Stored in a field so that OnProgressCallback, called from Python, can report
            // progress through this worker.
            _moveWorker = sender as BackgroundWorker;

            string sourceFolder = (e.Argument as string[])[0];
            string destFolderLocation = (e.Argument as string[])[1];

            DirectoryInfo aDirInfo = new DirectoryInfo(sourceFolder);
            try
            {
                // Held only while the folder is scanned for locked files; EndTempUnlock runs in
                // finally even if the scan or the message box throws.
                _fileLockManager.BeginTempUnlock();
                try
                {
                    if (Directory.Exists(aDirInfo.FullName))
                    {
                        //Check if there is any file locked in the folder
                        while (IsAnyFileLockedInFolder(aDirInfo))
                        {
                            ShowMessageBox(MessageStr.SYNC_FILES_LOCKED,
                                            s_strBelraTecAppName,
                                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                            MessageBoxDefaultButton.Button1);

                        }
                    }
                }
                finally
                {
                    _fileLockManager.EndTempUnlock();               
                }


                // Resets the bar to 0 before the move starts.
                _moveWorker.ReportProgress(0);

                UnlockSyncFolder();
            }

            catch (Exception exp)
            {
                LogException(exp, "BelraTecForm::MoveFolderShowProgress_DoWork: ", "Error on MoveFolderShowProgress_DoWork thread");
            }

            // Outside the try above, so the move is attempted even if the lock check or the unlock
            // threw.
            PyMoveMyBoxFiles(sourceFolder, destFolderLocation);

        }

        /// <summary>
        /// Runs on the UI thread, so the dialog's control can be set directly.
        /// </summary>
        private void MoveFolderShowProgress_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            moveFolderProgressForm.CurrentProgressPercentage = e.ProgressPercentage;
        }

        private void MoveFolderShowProgress_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                //handle report completed
                moveFolderProgressForm.CurrentProgressPercentage = 100;
                // Closing the dialog ends the modal ShowDialog loop in MoveFolderShowProgress (on
                // Mono a modal dialog that is only hidden leaves the main window disabled).
                moveFolderProgressForm.Close();

                // Cleared so that later progress callbacks from Python are ignored.
                _moveWorker = null;

                // The root path is read again after the move instead of being taken from the
                // destination argument, and the folder is locked at that path.
                m_strSyncRootFolderPath = GetRootSyncFolderPathOfCurrentUser();

                LockSyncFolder(m_strSyncRootFolderPath);

                // Any failed folder or file opens a modal report that lists each failed path under
                // its own heading.
                if (_failedFolders.Count > 0 || _failedFiles.Count > 0)
                {
                    ReportForm report = new ReportForm();
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine(string.Format(MessageStr.SYNC_WAS_UNABLE_TO_MOVE, s_strBelraTecAppName));
                    sb.AppendLine();

                    if (_failedFolders.Count > 0)
                    {
                        sb.AppendLine(string.Format(MessageStr.SYNC_WAS_UNABLE_TO_MOVE_FOLDERS, s_strBelraTecAppName));
                        foreach (string sFolder in _failedFolders)
                        {
                            sb.AppendLine(MessageStr.SYNC_PATH + sFolder);
                        }
                        sb.AppendLine();
                    }

                    if (_failedFiles.Count > 0)
                    {
                        sb.AppendLine(string.Format(MessageStr.SYNC_WAS_UNABLE_TO_MOVE_FILES, s_strBelraTecAppName));
                        foreach (string sFolder in _failedFiles)
                        {
                            sb.AppendLine(MessageStr.SYNC_PATH + sFolder);
                        }
                        sb.AppendLine();
                    }


                    report.SetReport(sb.ToString());
                    report.ShowDialog();

                }

                {
                    int iValue;
                    string sFolderName;
                    try
                    {
                        // runOnce is 0 only on the first run for this user. That run deletes the
                        // old shortcuts and sets the value to 1, so they are deleted only once.
                        iValue = BoxUtilObj.GetBoxUserRegistryDWORD("BelraTec", "", "runOnce", 0);
                        if (iValue == 0)
                        {
                            BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", "", "runOnce", 1);
                            DeleteBoxShortcuts();
                        }

                        sFolderName = new DirectoryInfo(m_strSyncRootFolderPath).Name;
                        // A per-folder flag: 0 the first time a root with this name is seen, so
                        // its shortcuts are created; after that it is 1, so shortcuts are only
                        // refreshed and not recreated. For example, a new root "Sync" reads 0,
                        // creates Sync.lnk, then stores 1.
                        int bStatusUpdateOnly = BoxUtilObj.GetBoxUserRegistryDWORD("BelraTec", "Shortcuts", sFolderName, 0);
                        AddFavoriteLinks(bStatusUpdateOnly != 0 ? true : false);
                        AddDesktopShortcut(bStatusUpdateOnly != 0 ? true : false);
                        BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", "Shortcuts", sFolderName, 1);
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // In finally, so the dialog field is cleared even when the report or registry
                // steps throw.
                moveFolderProgressForm = null;
            }
        }

        /// <summary>
        /// Switches the UI to the logged-in state: sync tab shown, credentials locked, logout
        /// button, tray items on and update checks started.
        /// </summary>
        private void SetLoggedInUIState()
        {
            LogInfoEntry("DesktopForm::Setting log-in UI state");

            // The loggedin flag is written under m_lockLoginLogout so that other threads taking
            // the same lock see a consistent value.
            lock (m_lockLoginLogout)
            {
                LogInfoEntry("DesktopForm::SetLoggedInUIState: Set Loggedin flag. Got the loginLogout lock.");
                loggedin = true;
            }

            logOutAfterSync = false;

            dontHaveAccountLabel.Visible = false;
            RegisterBoxAccountLink.Visible = false;
            UpdateStatusBarText(string.Empty, "");
            SetNotificationIconText(m_strBelraTecDefaultVersionString + "\n" + MessageStr.SYNC_MY_BOX_FILES_FOLDER_UP_TO_DATE);

            SyncProgressBar.Value = SyncProgressBar.Maximum;
            SyncProgressPercentLabel.Text = "100%";

            //Jump to the Sync tab
            this.SyncTabPanel_Click(null, null);

            //Set Tab button state
            SyncTabPanel.Enabled = true;
            this.EmailTextBox.Enabled = false;
            this.PasswordTextBox.Enabled = false;
            this.SubmitAndLogoutButton.Enabled = true;
            this.SubmitAndLogoutButton.Text = MessageStr.SYNC_LOGOUT;
            notifyIconBelraTec.Icon = Resources.toolbar_synced;
            RecentlyDeletedFilesTrayBarMenu.Enabled = true;
            loginLabel.Visible = false;
            loginPictureBox.Visible = false;

            //Show Quota
            var spaceUsed = BoxUtilObj.GetRegistrySubKeyValueString(Registry.CurrentUser, m_strUserDataRegistryPath, "StorageQuota", "");
            // The quota label shows the stored StorageQuota value. Without one, it shows the
            // updating text, or the start-sync hint when automaticSync isn't "true", compared
            // after trimming and ignoring case.
            if (spaceUsed != null && spaceUsed != "")
            {
                SyncPanel_Online_SpaceUsed.Text = spaceUsed;
            }
            else
            {
                SyncPanel_Online_SpaceUsed.Text = MessageStr.SYNC_UPDATING;
				// This indexer lookup reads the automaticSync entry from _userSettings, so that
				// entry has to be present at this point.
				if (_userSettings["automaticSync"].Trim().ToLower() != "true")
                {
                    SyncPanel_Online_SpaceUsed.Text = MessageStr.SYNC_START_SYNC_TO_SEE;
                }
            }

            var timeSynced = BoxUtilObj.GetRegistrySubKeyValueString(Registry.CurrentUser, m_strUserDataRegistryPath, "LastSyncedTime", "");
            // With no stored LastSyncedTime the label is hidden instead of showing an empty value.
            if (timeSynced != null && timeSynced != "")
            {
                LastSyncedTimeLabel.Text = timeSynced;
                LastSyncedTimeLabel.Show();
            }
            else
            {
                LastSyncedTimeLabel.Hide();
            }

            SyncPanel_SyncAction_SyncItem.Text = "";

            //Enable Tray bar
            SyncTrayBarMenu.Enabled = true;
            OpenRootSyncingFolderTrayBarMenu.Enabled = true;
            RecentlyUpdatedFilesTrayBarMenu.Enabled = true;

            //X4-83?Enable the force uploads and force downloads controls after login
            forceUploadsToolStripMenuItem.Enabled = true;
            forceDownloadsToolStripMenuItem.Enabled = true;

            //X4E-1321: adding back the "What's Sync Doing" in the main UI panel
            panel5.Visible = true;

            UseSingleSignOnCheckBox.Enabled = false;

            // The password is cleared from the box once login has succeeded.
            PasswordTextBox.Text = string.Empty;     

            // Enable software updates
            m_sparkleUpdater.StartLoop(true, true, TimeSpan.FromDays(1));
            CheckForUpdateTrayBarMenu.Enabled = true;
        }

        /// <summary>
        /// Runs on a worker thread. A reply whose status isn't "success" is turned into an
        /// exception carrying the reply's code, so it is logged and reported like any other error.
        /// In that case UnlockSyncFolder is skipped.
        /// </summary>
        private void LogOut_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                LogInfoEntry("Log-out");
                JContainer logoutResponseObj = PyBoxInvoke("Logout");
                string logoutStatus = (string)GetValueFromJSONContainer(logoutResponseObj, "status");
                if (logoutStatus != "success")
                {
                    string errorCode = (string)GetValueFromJSONContainer(logoutResponseObj, "code");
                    throw new System.Exception(errorCode);
                }

                UnlockSyncFolder();
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::LogOut_DoWork: ", "");
            }
        }

        private void LogOut_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                PasswordTextBox.Text = "";
                // Explorer is refreshed after logout so that it redraws the sync folder.
                BoxUtilObj.RefreshExplorer();
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::LogOut_RunWorkerCompleted: ", "");
            }
        }

        /// <summary>
        /// Switches the UI to the logged-out state: settings tab shown, credentials editable,
        /// submit button, tray and force-sync items off and update checks stopped.
        /// </summary>
        private void SetLoggedOutUIState()
        {
            LogInfoEntry(String.Format("Logged out UI state has been set."));

            loggedin = false;

            Cursor = Cursors.WaitCursor; // set wait cursor

            Cursor = Cursors.Default; // reset cursor hourglass

            LogInfoEntry("DesktopForm::SetLoggedOutUIState: Get Lock to set loggedin flag ...");
            lock (m_lockLoginLogout)
            {
                LogInfoEntry(String.Format("DesktopForm::LogOut_RunWorkerCompleted: set loggedin flag ..."));
                loggedin = false;
            }

            this.ResetStatusText();

            UpdateStatusBarText(MessageStr.SYNC_PLEASE_LOGIN_TO_BEGIN_SYNCING, "");
            SetNotificationIconText(s_strBelraTecAppName + "\n" + MessageStr.SYNC_NOT_LOGGED_IN);
            notifyIconBelraTec.Icon = Resources.toolbar_offline;

            //Jump to settings page
            this.SettingsTabPanel_Click(null, null);
            
            this.SyncTabPanel.Enabled = false;
            this.EmailTextBox.Enabled = true;
            // The password box is enabled only when single sign-on is unchecked.
            this.PasswordTextBox.Enabled = (UseSingleSignOnCheckBox.Checked == false);
            this.SubmitAndLogoutButton.Enabled = true;
            this.SubmitAndLogoutButton.Text = MessageStr.SYNC_SUBMIT;            
            RecentlyDeletedFilesTrayBarMenu.Enabled = false;
            loginLabel.Visible = false;
            loginPictureBox.Visible = false;

            dontHaveAccountLabel.Visible = true;
            dontHaveAccountLabel.Refresh();
            RegisterBoxAccountLink.Visible = true;
            RegisterBoxAccountLink.Refresh();

            //Disable Tray bar
            SyncTrayBarMenu.Enabled = false;
            OpenRootSyncingFolderTrayBarMenu.Enabled = false;
            RecentlyUpdatedFilesTrayBarMenu.Enabled = false;

            //X4-83?Disable the force uploads and force downloads controls after login
            forceUploadsToolStripMenuItem.Enabled = false;
            forceDownloadsToolStripMenuItem.Enabled = false;

            //X4E-1321: adding back the "What's Sync Doing" in the main UI panel
            panel5.Visible = false;

            UseSingleSignOnCheckBox.Enabled = true;

            UpdateStatusBarText("", "");

            // Ensure software updates are unchecked
            m_sparkleUpdater.StopLoop();
            CheckForUpdateTrayBarMenu.Enabled = false;
        }
        /// <summary>
        /// Restarts the helper application when no main window is found for ctBoxSynAppName.
        /// </summary>
        private void CheckOnRalleLinHelperProcess()
        {
            bool isAppRunning = false;
            try
            {
                IntPtr mainWindowHandle = IntPtr.Zero;
                RalleLinAppUtils.GetAppMainWindowHandle(ctBoxSynAppName, ref mainWindowHandle);
                // If the lookup throws, isAppRunning stays false, so a failed check also causes a
                // restart.
                isAppRunning = (mainWindowHandle != IntPtr.Zero);
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "CheckOnRalleLinHelperProcess()", "Checking if RalleLinHelper is running...");
            }

            if (isAppRunning == false)
            {
                LogInfoEntry("BoxSynHelper is NOT running, restarting application");
                try
                {
                    // The cached helper window handle is cleared before the restart, so the old
                    // handle isn't used again.
                    _hRalleLinHelperAppWnd = IntPtr.Zero;
                    // The helper path is resolved against the folder of the running assembly.
                    string appPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), ctBoxSynHelperAppPath);
                    RalleLinAppUtils.RestartApplication(ctBoxSynAppName, appPath, true);
                }
                catch (Exception exp)
                {
                    LogAndReportException(exp, "CheckOnRalleLinHelperProcess()", "Restarting RalleLinHelper...");
                }
            }
        }

        /// <summary>
        /// Starts the upload and returns at once. Completion isn't signalled; the results appear
        /// only in the last-uploaded fields.
        /// </summary>
        internal void UploadFile(string fullFilePath)
        {
            BackgroundWorker uploadWorker = new BackgroundWorker();
            uploadWorker.DoWork += new DoWorkEventHandler(UploadFile_DoWork);
            uploadWorker.RunWorkerAsync(fullFilePath);
        }

        /// <summary>
        /// Uploads the one file e.Argument names to the user's account; a failure reply is logged.
        /// </summary>
        private void UploadFile_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string fullFilePath = (string)e.Argument;
                LogInfoEntry("BelraTecForm::UploadFile_DoWork: uploading " + fullFilePath);
                JContainer result;
                // The GIL is held only for the Python call; the reply is read after it is
                // released.
                using (Py.GIL())
                {
                    result = PyBoxInvoke("UploadFile", new PyString(fullFilePath));
                }
                string status = (string)GetValueFromJSONContainer(result, "status");
                if (status != "success")
                {
                    LogErrorEntry("BelraTecForm::UploadFile_DoWork: " + (string)GetValueFromJSONContainer(result, "code") + ": " +
                        (string)GetValueFromJSONContainer(result, "description"));
                    return;
                }

                // These three fields are written only after a successful upload, so a failed
                // upload leaves the previous values in place.
                lastUploadedID = (string)GetValueFromJSONContainer(result, "id");
                lastUploadedExt = Path.GetExtension(fullFilePath);
                lastFolderUploadedTo = (string)GetValueFromJSONContainer(result, "folder");
            }
            catch (Exception exp)
            {
                LogAndReportException(exp, "BelraTecForm::UploadFile_DoWork: ", "");
            }
        }

        #endregion
    }
}
