/*
 * Runs the form's background requests and its menu, link and settings handlers. LockFile,
 * GetLockInfo, UnlockFile and GetShareLink wrap a path in a work record and pass it to
 * DoSynchronizerWorkInBackground. That method starts a new BackgroundWorker whose
 * SynchronizerDoWork waits until the form is loaded, checks for a lock manager and then calls the
 * matching *DoWork method. Those methods do the slow calls on the worker thread and marshal their
 * dialogs back to the UI thread with Invoke. WaitForSynchronizerWorkInBackground is a blocking
 * variant that waits on a ManualResetEvent. The handlers share _userSettings, which they save
 * through SetSyncSettings, as well as m_logger, _fileLockManager and the text in EmailTextBox.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Reflection;
using System.Net;
using System.IO;
using System.Diagnostics; 
using System.ComponentModel;
using BelraTec.GalsaZo;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shows the bug-report dialog and posts its text. Send runs the delegate synchronously on
        /// the form's synchronization context, so the dialog, the upload and the result message all
        /// run on the UI thread while this worker thread waits for them to finish.
        /// </summary>
        private void ReportBugForm_DoWork(object sender, DoWorkEventArgs e)
        {
            formSynchronizationContext.Send(
                new System.Threading.SendOrPostCallback(
                    delegate(object state)
                    {
                        ReportBugForm rpt = new ReportBugForm();
                        // Nothing is built or sent unless the dialog closes with OK.
                        if (rpt.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            String report = rpt.GetReport();
                            String strAppVersion = this.GetType().Assembly.GetName().Version.ToString();
                            // When the email box exists, its text is added as an account line;
                            // otherwise the header carries only the version, which is read from
                            // the version of this form's assembly.
                            if (EmailTextBox != null)
                            {
                                report = "************USER REPORT**********\r\nAccount: " + EmailTextBox.Text +                                  
                                    "\r\nBox Sync version: " + strAppVersion +
                                    "\r\nReport: " +
                                    report;
                            }
                            else
                            {
                                report = "************USER REPORT**********\r\nBox Sync Version: " + strAppVersion + "\r\nReport: " + report;
                            }

                            // Starts empty so that any exception in the upload, which the empty
                            // catch swallows, leads to the failure message rather than the success
                            // one.
                            string result = "";
                            try
                            {
                                BoxWebClient proxy = new BoxWebClient();
                                // The client is set up for the report URL before the same URL
                                // receives the upload.
                                BoxUtilObj.SetupWebClientSettings((WebClient)proxy, m_urlBoxReportURL);
                                result = proxy.UploadString(m_urlBoxReportURL, report);
                            }
                            catch
                            {
                            }

                            // Only a reply of "done", in any letter case, counts as success; any
                            // other reply, including the empty default, shows the failure message.
                            if (result.ToLower() == "done")
                                ShowMessageBox(MessageStr.SYNC_YOUR_REPORT_HAS_BEEN_SENT, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                            else
                                ShowMessageBox(MessageStr.SYNC_REPORT_FAILURE, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        }
                    }
                ), null);
        }

        /// <summary>
        /// Runs on the worker thread started by DoSynchronizerWorkInBackground. It polls every 100
        /// ms until loaded is true, so no request runs before the form has finished loading; the
        /// wait has no timeout.
        /// </summary>
        private void SynchronizerDoWork(object sender, DoWorkEventArgs e)
        {
            while (!loaded)
                Thread.Sleep(100);

            // The inner procedure gets the same sender but its own DoWorkEventArgs. A Result it
            // sets stays on that object and does not reach RunWorkerCompleted; only
            // "not_logged_in" below is reported through e.Result.
            SynchronizerWorkRec rec = e.Argument as SynchronizerWorkRec;
            try
            {
                if (_fileLockManager != null)
                {
                    rec.DoWorkProc(sender, rec.DoWorkArgs);
                }
                else
                {
                    // Without a lock manager, the user is asked from this worker thread. Yes shows
                    // the form through Invoke on the UI thread, and No closes it with false; in
                    // both cases the result is "not_logged_in".
                    if (DialogResult.Yes == MessageBox.Show(String.Format(MessageStr.SYNC_TO_USE_THE_BOX_FEATURE, BelraTecForm.s_strBelraTecAppName, BelraTecForm.s_strBelraTecAppName), BelraTecForm.s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        Invoke(new RunDelegate(ShowForm));
                    }
                    else
                    {
                        CloseForm(false);
                    }
                    e.Result = "not_logged_in";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the completion handler sees no Error
                // for them.
                LogException(ex, "BelraTecForm::SynchronizerDoWork: ", ex.Message);
            }
        }

        /// <summary>
        /// Each call creates its own worker, so several requests can run at once. A null
        /// workCompleteProc subscribes nothing. RunWorkerCompleted is raised on the synchronization
        /// context that is current when RunWorkerAsync is called, so a call from the UI thread gets
        /// its completion handler on the UI thread. Exceptions from starting the worker reach the
        /// caller, and LockFile and the similar methods catch them.
        /// </summary>
        void DoSynchronizerWorkInBackground(DoWorkEventHandler doWorkProc, object doWorkArgs, RunWorkerCompletedEventHandler workCompleteProc)
        {            
            BackgroundWorker BgWork = new BackgroundWorker();
            BgWork.DoWork += new System.ComponentModel.DoWorkEventHandler(SynchronizerDoWork);
            BgWork.RunWorkerCompleted += workCompleteProc;
            BgWork.RunWorkerAsync(new SynchronizerWorkRec(doWorkProc, new DoWorkEventArgs(doWorkArgs)));
        }

        /// <summary>
        /// Worker body for the blocking variant. It calls the procedure directly, without the
        /// loaded wait or the lock-manager check that SynchronizerDoWork adds.
        /// </summary>
        void WaitForSynchronizerDoWork(object sender, DoWorkEventArgs e)
        {
            BlockingSynchronizerWorkRec rec = e.Argument as BlockingSynchronizerWorkRec;
            if (rec != null)
            {
                try
                {
                    if (rec.WorkRec != null)
                        rec.WorkRec.DoWorkProc(sender, rec.WorkRec.DoWorkArgs);
                }
                finally
                {
                    // Set in finally so the waiting caller is released even when the procedure
                    // throws; that exception then reaches RunWorkerCompleted as its Error.
                    rec.WorkCompleteEvent.Set();
                }
            }
        }

        //Performs a blocking call to synchronizer work async operation.
        //This function returns only when work is complete.
        //its the callers responsibility to BeginInvoke() if on UI thread.
        bool WaitForSynchronizerWorkInBackground(DoWorkEventHandler doWorkProc, object doWorkArgs, RunWorkerCompletedEventHandler workCompleteProc, int milliSecondsWaitDuration)
        {
            BackgroundWorker BgWork = new BackgroundWorker();
            BgWork.DoWork += new System.ComponentModel.DoWorkEventHandler(WaitForSynchronizerDoWork);
            BgWork.RunWorkerCompleted += workCompleteProc;

            // Starts unsignalled; only WaitForSynchronizerDoWork sets it, once the work ends.
            ManualResetEvent ev = new ManualResetEvent(false);

            BgWork.RunWorkerAsync(new BlockingSynchronizerWorkRec(ev, new SynchronizerWorkRec(doWorkProc, new DoWorkEventArgs(doWorkArgs))));
            // This returns false when the wait times out. The work keeps running in the background
            // regardless, and workCompleteProc still fires when it ends; the event is closed only
            // once the work has set it.
            bool workComplete = ev.WaitOne(milliSecondsWaitDuration);
            // With a wait of 5000 ms, work that takes 2 s returns true after about 2 s, and work
            // that takes 8 s returns false after 5 s while the work continues.
            if (workComplete)
            {
                ev.Close();
            }
            return workComplete;
        }

        /// <summary>
        /// Worker body for LockFile. The dialog and the lock call both run inside a delegate on the
        /// UI thread, and this worker thread blocks in Invoke until the dialog is closed and
        /// BoxLockFile returns.
        /// </summary>
        private void LockFileDoWork(object sender, DoWorkEventArgs e)
        {
            FileOpsWorkRec rec = e.Argument as FileOpsWorkRec;
            if (rec != null)
            {
                try
                {
                    RunDelegate lockFileFormDelegate = delegate()
                        {
                            // Without a lock manager the dialog only collects the choices;
                            // the file is locked here.
                            LockFileForm lockForm = new LockFileForm();
                            // Opens with no parent, the prevent-download flag off and a duration
                            // of 0, the same argument order that GetLockInfoDoWork uses to show an
                            // existing lock.
                            lockForm.Initialize(null, rec.FilePath, false, 0);

                            if (lockForm.ShowDialog() == DialogResult.OK)
                            {
                                // Now Lock the file
                                // Note: Locking a file could take a while
                                // Call using synchronizer thread
                                bool isDownloadable = !lockForm.PreventDownload;
                                // The lock lasts this many seconds; 0 means it does not expire.
                                long duration = lockForm.Duration;

                                try
                                {
                                    // Async call but do not wait.  We'll update dirty status in pybox layer.
                                    _fileLockManager.BoxLockFile(rec.FilePath, !isDownloadable, duration);
                                }
                                catch (BoxPyMethodFailedEx ex)
                                {
                                    // Possible failures returned from pybox layer inclue:
                                    // 1. comm failure to server
                                    // 2. no permission for operation (folder is only uploadable for user)
                                    MessageBox.Show(ex.Message, MessageStr.SYNC_RALLELIN_APP_NAME,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    // The message is shown first and the full exception is logged
                                    // after the user dismisses it.
                                    BoxLogger.ErrorFormat("LockFile failed for [{0}] with exception - {1}",
                                        rec.FilePath, ex.ToString());
                                }
                                catch (Exception ex)
                                {
                                    // For any other failure the code checks whether the file
                                    // exists locally; if it does not, the exception text is
                                    // replaced by the message about syncing first. Both messages
                                    // go through the same "Lock file failed" format, and the
                                    // exception is logged either way.
                                    string message = ex.Message;
                                    FileExplorerHotfixManager fileExplorerHotfixManager = new FileExplorerHotfixManager();
                                    if (fileExplorerHotfixManager.CheckFileExists(rec.FilePath) == false)
                                    {    //If the local file does not exist, show a different message
                                        message = "Lock file failed.\n\nBecause you have not synced this file from the server, that file must be synced and exist on your computer in order to get a lock on it.  Please sync the file and try locking it again.";
                                    }
                                    MessageBox.Show(String.Format("Lock file failed:\n\n{0}\n\n", message), BelraTecForm.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    LogException(ex, "BelraTecForm::LockFileDoWork: ", ex.Message);
                                }
                            }
                        };

                    // Invoke returns only after the delegate has run on the UI thread; exceptions
                    // that the delegate does not catch are rethrown here on the worker thread.
                    Invoke(lockFileFormDelegate);
                }
                catch (Exception ex)
                {
                    // Catches failures of Invoke itself and anything that escapes the delegate,
                    // and logs them under the SynchronizerDoWork prefix before telling the user.
                    LogException(ex, "BelraTecForm::SynchronizerDoWork: ", ex.Message);
                    MessageBox.Show(
                        String.Format("Lock file failed:\n\n{0}\n\nPlease try again later.",
                        ex.Message), "RalleLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Starts the lock request and returns at once. True only means the worker was started;
        /// later failures are shown in message boxes by LockFileDoWork. parentWnd travels in the
        /// record, but the dialog is given null as its parent.
        /// </summary>
        internal bool LockFile(string filePath, IntPtr parentWnd)
        {
            bool retValue = true;
            try
            {
                // Use synchronizer thread to lock the file 
                DoSynchronizerWorkInBackground(LockFileDoWork, new FileOpsWorkRec(filePath, parentWnd), null);
            }
            catch (Exception E)
            {
                LogException(E, @"BelraTecForm.LockFile()", "calling DoSynchronizerWorkInBackground()");
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Worker body for GetLockInfo. It reads the lock state on the worker thread and, if the
        /// file is locked, shows the lock dialog on the UI thread so the user can change the lock.
        /// </summary>
        private void GetLockInfoDoWork(object sender, DoWorkEventArgs e)
        {
            FileOpsWorkRec rec = e.Argument as FileOpsWorkRec;
            if (rec != null)
            {
                try
                {
                    // Get current lock info
                    bool isLocked;
                    bool isDownloadable;
                    int lockOwnerID;
                    string lockOwnerName;
                    DateTime lockedOn;
                    DateTime expireOn;
                    // This call runs on the worker thread; the out values are then captured by the
                    // delegate below.
                    _fileLockManager.BoxGetLockInfo(rec.FilePath, out isLocked, out isDownloadable,
                        out lockOwnerID, out lockOwnerName, out lockedOn, out expireOn);

                    if (isLocked)
                    {
                        RunDelegate showLockFileFormDelegate = delegate()
                            {
                                // The dialog opens with the lock's current settings: the
                                // seconds left until it expires, 0 when it does not expire.
                                LockFileForm lockForm = new LockFileForm();
                                // Seconds left are truncated by the cast: an expiry 90.6 s ahead
                                // gives 90. An expiry already in the past gives 0.
                                lockForm.Initialize(null, rec.FilePath, !isDownloadable,
                                    expireOn > DateTime.Now ? (long)(expireOn - DateTime.Now).TotalSeconds : 0);
                                // Cancel leaves the existing lock as it is.
                                if (lockForm.ShowDialog() == DialogResult.OK)
                                {
                                    // User asked us to update existing lock
                                    bool allowDownload = !lockForm.PreventDownload;
                                    long newDuration = lockForm.Duration;

                                    // The async operation will send msg to BoxApp, which will update box
                                    // and recall getlockinfo for new lock status to update
                                    _fileLockManager.BoxLockFile(rec.FilePath, !allowDownload, newDuration);
                                }
                            };

                        // Exceptions thrown by BoxLockFile inside the delegate come back through
                        // Invoke and are handled by the catches below.
                        Invoke(showLockFileFormDelegate);
                    }
                    else
                    {
                        // The lock is already gone, so the user is told and the Explorer view of
                        // the file's folder is refreshed.
                        MessageBox.Show(String.Format(MessageStr.SYNC_FILE_IS_NO_LONGER_LOCKED), "RalleLin",
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        BoxUtilObj.RefreshExplorer(Path.GetDirectoryName(rec.FilePath));
                    }
                }
                catch (BoxPyMethodFailedEx ex)
                {
                    // Failures reported by the lock layer are shown with their own message and are
                    // not logged; any other exception is logged and then shown as a generic
                    // message.
                    MessageBox.Show(ex.Message, MessageStr.SYNC_RALLELIN_APP_NAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    LogException(ex, "BelraTecForm::GetLockInfoDoWork: ", ex.Message);
                    MessageBox.Show(MessageStr.SYNC_GET_FILE_LOCK_INFORMATION_FAILED, "RalleLin",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Same contract as LockFile: true only means the worker was started.
        /// </summary>
        internal bool GetLockInfo(string filePath, IntPtr parentWnd)
        {
            bool retValue = true;
            try
            {
                DoSynchronizerWorkInBackground(GetLockInfoDoWork, new FileOpsWorkRec(filePath, parentWnd), null);
            }
            catch (Exception E)
            {
                LogException(E, @"BelraTecForm.GetLockInfo()", "calling DoSynchronizerWorkInBackground()");
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Worker body for UnlockFile. Everything runs on the worker thread, including the message
        /// boxes.
        /// </summary>
        private void UnlockFileDoWork(object sender, DoWorkEventArgs e)
        {
            UnlockFileWorkRec rec = e.Argument as UnlockFileWorkRec;
            if (rec != null)
            {
                try
                {
                    // Async request
                    _fileLockManager.BoxUnlockFile(rec.FilePath);
                    // The refresh is reached only if BoxUnlockFile returned without throwing.
                    BoxUtilObj.RefreshExplorer(Path.GetDirectoryName(rec.FilePath));
                }
                catch (BoxPyMethodFailedEx ex)
                {
                    MessageBox.Show(ex.Message, MessageStr.SYNC_RALLELIN_APP_NAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    LogException(ex, "BelraTecForm::UnlockFile_DoWork: ", ex.Message);
                    MessageBox.Show(
                        String.Format("Unlock file failed:\n\n{0}\n\nPlease try again later.",
                        ex.Message), "RalleLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Same contract as LockFile, but no window handle is carried.
        /// </summary>
        internal bool UnlockFile(string filePath)
        {
            bool retValue = true;
            try
            {
                DoSynchronizerWorkInBackground(UnlockFileDoWork, new UnlockFileWorkRec(filePath), null);
            }
            catch (Exception E)
            {
                LogException(E, @"BelraTecForm.UnlockFile()", "calling DoSynchronizerWorkInBackground()");
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Worker body for GetShareLink. The links are fetched on the worker thread and the dialog
        /// is shown on the UI thread; failures from either land in the catch below.
        /// </summary>
        private void GetShareLinkDoWork(object sender, DoWorkEventArgs e)
        {
            FileOpsWorkRec rec = e.Argument as FileOpsWorkRec;
            if (rec != null)
            {
                try
                {
                    string sharedLink;
                    string directLink;
                    BoxPyMethods.Current.GetShareLink(
                        rec.FilePath,
                        out sharedLink,
                        out directLink);

                    this.Invoke(new RunDelegate(
                        delegate()
                        {
                            ShareLinkForm shareForm = new ShareLinkForm();

                            if (shareForm.ShowDialog() == DialogResult.OK)
                            {

                                // directLink wins whenever it is non-null, even if empty;
                                // otherwise the shared link is used. Each is joined to its base
                                // URL with one slash, so a link "abc" becomes the base followed by
                                // "/abc".
                                if (directLink != null)
                                {
                                    shareForm.SharedLinkText =
                                        AppProperties.Current.BoxDirectLinkURL + "/" + directLink;
                                }
                                else
                                {
                                    shareForm.SharedLinkText =
                                        AppProperties.Current.BoxSharedLinkURL + "/" + sharedLink;
                                }
                            }
                        }
                ));
                }
                catch (Exception ex)
                {
                    LogException(ex, "BelraTecForm::GetShareLinkDoWork: ", ex.Message);
                    MessageBox.Show(MessageStr.SYNC_GET_SHARE_LINK_FAILED, "RalleLin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Returns true once the worker has started; fetch failures are shown by GetShareLinkDoWork
        /// and do not affect the return value.
        /// </summary>
        internal bool GetShareLink(string itemPath, IntPtr parentWnd)
        {
            bool retValue = true;
            try
            {
                DoSynchronizerWorkInBackground(GetShareLinkDoWork, new FileOpsWorkRec(itemPath, parentWnd), null);
                retValue = true;
            }
            catch (Exception E)
            {
                LogException(E, @"BelraTecForm.GetShareLink()", "calling DoSynchronizerWorkInBackground()");
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Maps the combo text, compared against the localized MessageStr strings, to a logger
        /// level. Text that matches none of them leaves the level unchanged, and the "none" entry
        /// maps to CRITICAL.
        /// </summary>
        private void OnLoggingLevelChanged(object sender, EventArgs e)
        {
            string strLoggingLevel = LoggingLevelComboBox.SelectedItem.ToString();
            if (strLoggingLevel == MessageStr.SYNC_LOGGING_VERBOSE)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.Verbose;
            else if (strLoggingLevel == MessageStr.SYNC_LOGGING_DEBUG)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.Debug;
            else if (strLoggingLevel == MessageStr.SYNC_LOGGING_NORMAL)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.Info;
            else if (strLoggingLevel == MessageStr.SYNC_LOGGING_MINIMAL)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.Warning;
            else if (strLoggingLevel == MessageStr.SYNC_LOGGING_ERROR)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.Error;
            else if (strLoggingLevel == MessageStr.SYNC_LOGGING_NONE)
                m_logger.LoggingLevel = BoxLogger.LoggingLevels.CRITICAL;

            // refresh the menu
            contextMenuStripNotifyIcon.Close();

            // save the setting
            if (_userSettings != null && _userSettings.ContainsKey("loggingLevel"))
            {
                // Saved only when settings are loaded and already hold the key; the level is
                // stored as its enum integer in text form.
                _userSettings["loggingLevel"] = ((int)m_logger.LoggingLevel).ToString();
                SetSyncSettings(_userSettings);
            }
        }

        /// <summary>
        /// Stages extra files into the logs folder, zips that folder to the path the user picked,
        /// and then deletes the staged copies. Each copy has its own try, so a missing file skips
        /// only that file and zipping still happens.
        /// </summary>
        private void CollectLogsMenuItem_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Zip File|*.zip";
            saveFileDialog1.Title = MessageStr.SYNC_SAVE_THE_LOGS_AS_ZIP_FILE;
            saveFileDialog1.ShowDialog();

            // The string property FileName will contain the name of the file selected by the user (including path)
            // or an empty string if none.
            this.Cursor = Cursors.WaitCursor;

            // A cancelled dialog skips all copying and zipping; only the cursor reset at the end
            // runs.
            if (saveFileDialog1.FileName != "")
            {
                // Files are staged into the logs folder itself so that a single zip call picks
                // them all up.
                string _logsFolder = m_logger.GetLogsFolderPath();
                try
                {
                    // dump the registry keys of the last logged in user
                    try
                    {
                        BoxUtilObj.DumpRegistryKeysForLastLoggedInUser(_logsFolder);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "CollectLogsMenuItem_click: ",
                            "Unable to dump the LastSyncTree registry to the Logs folder");
                    }

                    // unlock NetSparkle log so it can be zipped and then add it
                    string frompath = Path.Combine(_logsFolder, "NetSparkle.log");
                    // The auto-update log is copied under this second name, and the copy is
                    // deleted after zipping on both branches below; the pattern is passed to the
                    // zip helper.
                    string autoUpdateLogPath = Path.Combine(_logsFolder, "NetSparkle_AutoUpdate.log");
                    string patternExclude = "-NetSparkle.log$";
                    try
                    {
                        // Overwrite is on, so a copy left from an earlier run is replaced; a
                        // failure is logged and zipping continues.
                        File.Copy(frompath, autoUpdateLogPath, true);
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "CollectLogsMenuItem_click: ",
                            "Unable to create a temporary AutoUpdate log file.");
                    }

                    // zip the folder but exclude it so it's not locked by Netsparkle
                    if (s_strBelraTecDatabasePath == "")
                    {
                        // With no database path, only the logs folder as it stands is zipped.
                        BoxZip.ZipFilesInFolderUsingTemp(saveFileDialog1.FileName, _logsFolder, patternExclude);
                    }
                    else
                    {
                        // copy the db file to Log files folder before zipping, they typically live on AppData\Local
                        frompath = s_strBelraTecDatabasePath;
                        string topath = Path.Combine(_logsFolder, Path.GetFileName(frompath));
                        try
                        {
                            // Overwrite lets repeated collections replace an earlier copy of the
                            // database.
                            File.Copy(frompath, topath, true);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "CollectLogsMenuItem_click: ",
                                "Unable to copy the database file to Logs folder.");
                        }

                        // Also copy the journal file if it exists since its important after a crash
                        frompath = s_strBelraTecDatabasePath + @"-journal";
                        // The journal path is the database path with "-journal" appended, copied
                        // under that file name.
                        topath = Path.Combine(_logsFolder, Path.GetFileName(frompath));
                        try
                        {
                            File.Copy(frompath, topath, true);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "CollectLogsMenuItem_click: ",
                                "Unable to copy the database file to Logs folder.");
                        }

                        // Also Run WinAppInitImport.bat to test that we can import the file in case there's a corruption/import
                        // problem or if sqlite is not even on the system
                        try
                        {
                            // The batch file is looked up in the folder of the entry assembly's
                            // file.
                            String currentCodePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                            String winAppInitImportTestPath = Path.Combine(currentCodePath, "WinAppInitImportTest.bat");
                            ProcessStartInfo psi = new ProcessStartInfo(winAppInitImportTestPath);
                            psi.CreateNoWindow = true;
                            psi.WindowStyle = ProcessWindowStyle.Hidden;    // hide the batch and DOS window
                            Process myProc = new Process();
                            myProc.StartInfo = psi;

                            myProc.Start();
                            // This blocks the UI thread until the batch exits, so the batch
                            // finishes before the folder is zipped.
                            myProc.WaitForExit();                           // wait until the process is finished
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "CollectLogsMenuItem_click: ",
                                "Unable to collect results of importing WinAppInitImport.");
                        }

                        try
                        {
                            // copy cache of locked files to Log files folder before zipping, they typically live on AppData\Local
                            frompath = m_lockedFilesCachePath;
                            // A failure here, including an unset cache path, is logged and the zip
                            // goes ahead without the cache.
                            topath = Path.Combine(_logsFolder, Path.GetFileName(frompath));
                            File.Copy(frompath, topath, true);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "CollectLogsMenuItem_click: ",
                                "Unable to copy user's locked files cache to Logs folder.");
                        }

                        // zip the folder but exclude it so it's not locked by Netsparkle
                        BoxZip.ZipFilesInFolderUsingTemp(saveFileDialog1.FileName, _logsFolder, patternExclude);

                        // now delete the db copy file from the Logs folder (this is a cleanup and not required)
                        try
                        {
                            // topath holds the last file copied at this point, the locked-files
                            // cache; the database and journal copies go too.
                            File.Delete(Path.Combine(_logsFolder, Path.GetFileName(s_strBelraTecDatabasePath)));
                            File.Delete(Path.Combine(_logsFolder, Path.GetFileName(s_strBelraTecDatabasePath + @"-journal")));
                            File.Delete(topath);
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "CollectLogsMenuItem_click: ",
                                "Unable to delete the database file from logs folder after teh zip (this is just a cleanup)");
                        }
                    }


                    // get rid of Auto Update duplicate log file
                    if (File.Exists(autoUpdateLogPath))
                    {
                        // Removes the duplicate log made above so it does not stay in the logs
                        // folder.
                        File.Delete(autoUpdateLogPath);
                    }

                    // Success is reported only if the zip and every step before it completed
                    // without an uncaught exception; for example, a zip failure goes to the catch
                    // below instead.
                    MessageBox.Show(MessageStr.SYNC_LOGS_SAVED_SUCCESSFULLY);
                }
                catch (Exception Except)
                {
                    LogException(Except, "CollectLogsMenuItem_click: ", "Unable to copy the database file to Logs folder");
                    MessageBox.Show(MessageStr.SYNC_UNABLE_TO_SAVE_LOGS);
                }
            }
            // Reached on every path, including a cancelled dialog, so the wait cursor never stays
            // on.
            this.Cursor = Cursors.Default;
        }

        private void EnableSSLCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // save the setting
            if (_userSettings != null)
            {
                _userSettings["useSSL"] = Boolean.TrueString;
                SetSyncSettings(_userSettings);
            }
        }

        /// <summary>
        /// The folder path is handed to the shell, which opens it with its default handler.
        /// </summary>
        private void viewLogsToolsStripMenu_Click(object sender, EventArgs e)
        {
            // get the logs folder
            Process.Start(m_logger.GetLogsFolderPath());
        }

        private void Links_MouseEnter(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Control control = (Control)sender;
                // The new font keeps the family and size and sets underline; MouseLeave sets
                // Regular, which also drops any bold or italic the control had.
                control.Font = new Font(control.Font, FontStyle.Underline);
            }
        }

        private void Links_MouseLeave(object sender, EventArgs e)
        {
            if (sender != null)
            {
                Control control = (Control)sender;
                control.Font = new Font(control.Font, FontStyle.Regular);
            }
        }

        /// <summary>
        /// Same as LogException, except it passes false as the final argument. The email is passed
        /// when the text box exists and has text, and an empty string otherwise.
        /// </summary>
        private void LogAndReportException(Exception ex, string callerPrefix, string additionalInfo)
        {
            string emailAddr = "";
            if (EmailTextBox != null && !string.IsNullOrEmpty(EmailTextBox.Text))
                emailAddr = EmailTextBox.Text;

            BoxUtilObj.LogAndReportException(m_logger, ex, callerPrefix, emailAddr, typeof(BelraTecForm).Assembly,
                additionalInfo, false);
        }

        /// <summary>
        /// Passes true as the final argument; used for the background failures in this part of the
        /// class.
        /// </summary>
        private void LogException(Exception ex, string callerPrefix, string additionalInfo)
        {
            string emailAddr = "";
            if (EmailTextBox != null && !string.IsNullOrEmpty(EmailTextBox.Text))
                emailAddr = EmailTextBox.Text;

            BoxUtilObj.LogAndReportException(m_logger, ex, callerPrefix, emailAddr, typeof(BelraTecForm).Assembly,
                additionalInfo, true);
        }

        private void SyncPanel_Upgrade_Link_Label_Click(object sender, EventArgs e)
        {
            try
            {
                // The URL is opened by the shell; a failure is logged and reported, not shown to
                // the user.
                Process.Start(m_urlBoxAccountUpgrade);
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::SyncPanel_Upgrade_Link_Label_Click: ", "");
            }
        }

        private void SyncPanel_Box_Online_Picture_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the URL returned by GetBoxLoginURL; viewBoxWebSiteMenu_Click reuses this
                // handler.
                Process.Start(GetBoxLoginURL());
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::SyncPanel_Box_Online_Picture_Click: ", "");
            }
        }

        private void SyncPanel_Online_Label_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(GetBoxLoginURL());
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::SyncPanel_Online_Label_Click: ", "");
            }
        }

        /// <summary>
        /// Calls "ForceUploads" through PyBoxInvoke on the UI thread. finally restores the cursor
        /// even when the call throws; the exception still reaches the caller.
        /// </summary>
        private void ClearLocalTreeCache()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // This should normally be made async or sent to worker thread
                // ok to block UI in this case, since it is initiated by the user anyway.
                PyBoxInvoke("ForceUploads");
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Same pattern as ClearLocalTreeCache, with "ForceDownloads".
        /// </summary>
        private void ForceDownloads()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // This should normally be made async or sent to worker thread
                // ok to block UI in this case, since it is initiated by the user anyway.
                PyBoxInvoke("ForceDownloads");
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void AutoSyncCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (_userSettings != null)
            {
                // Stored as Boolean.TrueString or FalseString, that is "True" or "False", and
                // saved at once.
                if (AutoSyncCheckBox.Checked == true)
                    _userSettings["automaticSync"] = Boolean.TrueString;
                else
                    _userSettings["automaticSync"] = Boolean.FalseString;

                SetSyncSettings(_userSettings);
            }
        }

        private void UseSingleSignOnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checked clears and disables the password; an email that is empty or only whitespace
            // takes focus, otherwise the submit button does.
            if (UseSingleSignOnCheckBox.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                PasswordTextBox.Text = "";
                PasswordTextBox.Enabled = false;
                if (String.IsNullOrEmpty(EmailTextBox.Text.Trim()))
                {
                    EmailTextBox.Focus();
                }
                else
                {
                    SubmitAndLogoutButton.Focus();
                }
            }
            else
            {
                // Unchecked re-enables the password box and focuses it if it is empty, otherwise
                // the submit button.
                PasswordTextBox.Enabled = true;
                if (String.IsNullOrEmpty(PasswordTextBox.Text))
                {
                    PasswordTextBox.Focus();
                }
                else
                {
                    SubmitAndLogoutButton.Focus();
                }
            }
        }

        /// <summary>
        /// Selects the combo entry for the current logging level before the menu opens. CRITICAL,
        /// which the "none" entry sets, has no case here, so strMenu stays empty and the selection
        /// is left as it was.
        /// </summary>
        private void contextMenuStripNotifyIcon_Opening(object sender, CancelEventArgs e)
        {
            string strMenu = string.Empty;
            switch (m_logger.LoggingLevel)
            {
                case BoxLogger.LoggingLevels.Debug:
                    strMenu = MessageStr.SYNC_LOGGING_DEBUG;
                    break;
                case BoxLogger.LoggingLevels.Verbose:
                    strMenu = MessageStr.SYNC_LOGGING_VERBOSE;
                    break;
                case BoxLogger.LoggingLevels.Info:
                    strMenu = MessageStr.SYNC_LOGGING_NORMAL;
                    break;
                case BoxLogger.LoggingLevels.Warning:
                    strMenu = MessageStr.SYNC_LOGGING_MINIMAL;
                    break;
                case BoxLogger.LoggingLevels.Error:
                    strMenu = MessageStr.SYNC_LOGGING_ERROR;
                    break;
            }

            if (string.IsNullOrEmpty(strMenu) == false)
            {
                int iMenu = LoggingLevelComboBox.Items.IndexOf(strMenu);
                // IndexOf gives -1 when the text is not among the items; the selection is then
                // left unchanged.
                if (iMenu >= 0)
                {
                    LoggingLevelComboBox.SelectedIndex = iMenu;
                }
            }
        }

        private void versionLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(m_urlBoxReleaseNotesURL);
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::versionLabel_LinkClicked: ", "");
            }
        }

        private void forceUploadsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The cache is cleared only after the user confirms with OK.
            if (ShowMessageBox(MessageStr.SYNC_CLEAR_CACHE_WARNING,
                BelraTecForm.s_strBelraTecAppName + MessageStr.SYNC_CLEAR_LOCAL_TREE_CACHE, MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                ClearLocalTreeCache();
            }
            return;
        }

        private void ExceptionReportTimer_Tick(object sender, EventArgs e)
        {
            // Each tick starts a new worker, so a slow send can still be running when the next
            // tick starts another.
            BackgroundWorker exceptionReportWorker = new BackgroundWorker();
            exceptionReportWorker.DoWork += new DoWorkEventHandler(ExceptionReport_DoWork);
            exceptionReportWorker.RunWorkerAsync();
        }

        private void ExceptionReport_DoWork(object sender, DoWorkEventArgs e)
        {
            LogInfoEntry("BelraTecForm::ExceptionReport_DoWork: Entering ...");
            try
            {
                // Saving runs only if sending did not throw; the empty catch means neither failure
                // is logged.
                BoxUtilObj.SendExceptionReports();
                BoxUtilObj.SaveExceptionReports();
            }
            catch
            {
            }
        }

        private void SetNotificationIconText(String text)
        {
            // A 200-character text keeps its first 127 characters.
            if (text.Length > 127)
                text = text.Substring(0, 127);

            Type t = typeof(NotifyIcon);
            BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;

            // Writing the private field skips the public Text property and its 63-character limit.
            t.GetField("text", hidden).SetValue(notifyIconBelraTec, text);
            // UpdateIcon is called only when the icon is already added to the tray. Before that,
            // setting the field is enough, because the icon picks up the stored text when it is
            // shown. Mono's NotifyIcon has no "added" field; there the stored text is used too.
            FieldInfo addedField = t.GetField("added", hidden);
            if (addedField != null && (bool)addedField.GetValue(notifyIconBelraTec))
                t.GetMethod("UpdateIcon", hidden).Invoke(notifyIconBelraTec, new object[] { true });
        }

        private void surveyLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                LinkLabel.Link link = e.Link;
                // Links whose LinkData is not a string give null and open nothing.
                string url = link.LinkData as string;
                if (url != null)
                {
                    Process.Start(url);
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::surveyLinkLabel_LinkClicked: ", "");
            }
        }

        private void viewBoxWebSiteMenu_Click(object sender, EventArgs e)
        {
            SyncPanel_Box_Online_Picture_Click(sender, e);
            return;
        }

        private void downloadRateDropList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // save the setting
            if (_userSettings != null)
            {
                // When limiting is on, the rate at the selected index of kRATES is stored;
                // otherwise int.MaxValue is stored as "2147483647".
                _userSettings["downloadSpeedMax"] = (limitDownloadCheckBox.Checked ? kRATES[downloadRateDropList.SelectedIndex].rate : int.MaxValue).ToString();
                SetSyncSettings(_userSettings);
            }
        }

        private void uploadRateDropList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // save the setting
            if (_userSettings != null)
            {
                _userSettings["uploadSpeedMax"] = (limitUploadCheckBox.Checked ? kRATES[uploadRateDropList.SelectedIndex].rate : int.MaxValue).ToString();
                SetSyncSettings(_userSettings);
            }
        }

        private void limitDownloadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.downloadRateDropList.Enabled = limitDownloadCheckBox.Checked;
            // Re-saves with the current selection, so toggling the box alone switches the stored
            // value between the chosen rate and the unlimited value.
            downloadRateDropList_SelectedIndexChanged(sender, e);
        }

        private void limitUploadCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.uploadRateDropList.Enabled = limitUploadCheckBox.Checked;
            // Same as the download box, for the upload limit.
            uploadRateDropList_SelectedIndexChanged(sender, e);
        }

        private void forceDownloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // ForceDownloads runs only after the user confirms with OK.
            if (ShowMessageBox(MessageStr.SYNC_CLEAR_CACHE_WARNING,
                BelraTecForm.s_strBelraTecAppName + MessageStr.SYNC_CLEAR_BOX_TREE_CACHE, MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.OK)
            {
                ForceDownloads();
            }
            return;
        }

       
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not when disposing is
            // false; the base form is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
