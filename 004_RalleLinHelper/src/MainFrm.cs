using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using BelraTec.GalsaZo;

namespace RalleLinHelper
{
    /// <summary>
    /// Our main form
    /// </summary>
    public partial class MainFrm : Form
    {
        /// <summary>
        /// All entries from this form go to the log named RalleLinHelper.
        /// </summary>
        BoxLogger m_BoxLogger = BoxLogger.Initialize("RalleLinHelper");

        private string _fileOpsFilePath = string.Empty;
        /// <summary>
        /// This watcher re-reads the target folder whenever the last user's info file changes. The
        /// second watcher records changes inside the sync folder, and the third watches that
        /// folder's own entry in its parent for deletion or rename.
        /// </summary>
        private FileSystemWatcher _userInfoFileWatcher = new FileSystemWatcher();
        private FileSystemWatcher _targetFolderWatcher = new FileSystemWatcher();
        private FileSystemWatcher _targetParentFolderWatcher = new FileSystemWatcher();

        private string _targetFolderPath = string.Empty;
        private string _lastSyncRegistryPath = string.Empty;

        /// <summary>
        /// Captured on the UI thread in Initialize so that watcher callbacks on pool threads can
        /// still reach the WinForms timer.
        /// </summary>
        private SynchronizationContext mainFrmSyncContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainFrm"/> class.
        /// </summary>
        public MainFrm()
        {
            InitializeComponent();

            try
            {
                Initialize();
            }
            catch (Exception)
            {
                m_BoxLogger.LogCriticalEntry("Applicaiton initialization failed, exiting...");
                // Close inside the constructor leaves the form not yet shown, so the process keeps
                // running only if something else keeps a message loop alive.
                Close();
                return;
            }
        }
		
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

            // Answers a running-instance probe with 1, after normal processing, so the probe sees
            // that this helper is alive.
            if (m.Msg == RalleLinAppUtils.IsBoxAppRunningMsg)
            {
                m.Result = new IntPtr(1);
            }
		}

        /// <summary>
        /// Perform Clean Shutdown procedures and exit helper
        /// </summary>
        private void CleanQuit()
        {
            // The recorder is terminated before the clean flag is set, so the clean mark is
            // written only after recording has been told to stop.
            if (s_threadedSyncItemTransactionRecorder != null)
            {
                s_threadedSyncItemTransactionRecorder.Terminate(true);
                s_threadedSyncItemTransactionRecorder = null;
            }

            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                               string.Empty,
                                               "RalleLinHelperCleanShutdown",
                                               1);
        }

        /// <summary>
        /// Event handler when the user session ends
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // We inform controler about the clean shutdown
            CleanQuit();
        }

        /// <summary>
        /// Did initialization
        /// </summary>
        private void Initialize()
        {
            // Any failure here is logged and swallowed, so the form can come up with some watchers
            // not running.
            try
            {
              
                _targetFolderSetTimer.Tick += new EventHandler(_targetSetFolderTimer_Tick);

                // Ensure we have the registry key patch (will be covered by RalleLinController also)
                using (BoxUtilObj.CreateBoxAppUserRegistryKey("RalleLin"))
                {
                }
                using (BoxUtilObj.CreateBoxAppUserRegistryKey("BelraTec"))
                {
                }

                // Check if this is a clean startup or a crash startup
                bool cleanShutdown = BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin",
                                                                        string.Empty,
                                                                        "RalleLinHelperCleanShutdown",
                                                                        1) == 1;

                // If this was not a clean shutdown we write this state into the registry
                if (!cleanShutdown)
                {
                    // After a crash, both the live flag and the sticky was-down flag are raised so
                    // that the engine can tell that events may have been missed.
                    BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                                       string.Empty,
                                                       "FileMonitoringIsDownNow",
                                                       1);
                    BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                                       string.Empty,
                                                       "FileMonitoringWasDown",
                                                       1);
                }

                // Mark shutdown as unclean until we shutdown cleanly
                BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                                   string.Empty,
                                                   "RalleLinHelperCleanShutdown",
                                                   0);

                // Get notification of session end
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

                // Watcher events are raised on this form's thread, one at a time
                _userInfoFileWatcher.SynchronizingObject = this;
                _targetFolderWatcher.SynchronizingObject = this;
                _targetParentFolderWatcher.SynchronizingObject = this;

                // Okay, setup FileWatcher on this file, so when ever we get a change 
                // notification we will re-initialize to new path
                _userInfoFileWatcher.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite;
                _userInfoFileWatcher.Changed += new FileSystemEventHandler(UserInfoFileWatcherChanged);

                // pick up the folder under watch, and begin any monitoring needed on this folder
                string lastSessionUserInfoFilePath = BoxUtilObj.GetLastLoggedInUserInfoFilePath();
                // With no last-user info file, the user-info watcher stays off;
                // UserInfoFileWatcherChanged retries it later.
                if (!string.IsNullOrEmpty(lastSessionUserInfoFilePath))
                {                    
                    try
                    {
                        m_BoxLogger.LogInfoEntry("setup to watch user info. file changes: " + lastSessionUserInfoFilePath);
                        
                        string UserDirectoryPath = System.IO.Path.GetDirectoryName(lastSessionUserInfoFilePath);
                        //this shouldn't be necessary since the directory should exist since the user info file exists, but just in case...
                        if (!Directory.Exists(UserDirectoryPath))
                        {
                            Directory.CreateDirectory(UserDirectoryPath);
                        }
                        
                        _userInfoFileWatcher.Path = UserDirectoryPath;
                        _userInfoFileWatcher.Filter = Path.GetFileName(lastSessionUserInfoFilePath);

                        _userInfoFileWatcher.EnableRaisingEvents = true;

                        m_BoxLogger.LogInfoEntry("initializing: starting monitoring");
                    }
                    catch (Exception exception)
                    {
                        _userInfoFileWatcher.EnableRaisingEvents = false;
                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "Initialize()", 
                            "start watching user info. file changes for: " + _targetFolderPath,
                            typeof(MainFrm).Assembly);
                    }
                }

                // Has to be created before hooking the event changes, since otherwise threads
                // will start running without a sync context, causing hang when ctrl-alting at wrong time
                mainFrmSyncContext = SynchronizationContext.Current;

                m_BoxLogger.LogInfoEntry("update internal buffer size");
                // 64 KB is the maximum InternalBufferSize that FileSystemWatcher supports; a
                // smaller buffer overflows sooner and fires Error.
                _targetFolderWatcher.InternalBufferSize = 64 * 1024; // 64k buffer, max size supported is a 64k one since it need be
                                                                     //512kb buffer isnt very different in perf
               
                m_BoxLogger.LogInfoEntry("setup events for to monitor");
                // Only care about the types here, but set to all flags anyway
                _targetFolderWatcher.IncludeSubdirectories = true;
                _targetFolderWatcher.Filter = "*";
                _targetFolderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                // add trace hooks

                _targetFolderWatcher.Changed += new FileSystemEventHandler(TargetFolderWatcherOnNotify);
                _targetFolderWatcher.Created += new FileSystemEventHandler(TargetFolderWatcherOnNotify);
                _targetFolderWatcher.Deleted += new FileSystemEventHandler(TargetFolderWatcherOnNotify);
                // All four kinds of change share one handler, which tells them apart by
                // ChangeType.
                _targetFolderWatcher.Renamed += new RenamedEventHandler(TargetFolderWatcherOnNotify);
                _targetFolderWatcher.Error += new ErrorEventHandler(TargetFolderWatcherOnError);

                m_BoxLogger.LogInfoEntry("calling SetTargetFolderPath()");
                // lastly, call the event handler to get us going
                UserInfoFileWatcherChanged(null, null);
            }
            catch (Exception e)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, e, "Initialize()", "for folderPath: " + _targetFolderPath,
                    typeof(MainFrm).Assembly);
            }
        }
        /// <summary>
        /// Runs every 10 s once HandleFolderMonitoringError enables the timer, and keeps retrying
        /// until SetTargetFolderPath disables it again.
        /// </summary>
        void _targetSetFolderTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // lastly, check to see if we have not setup folder monitor yet, try again to set it up
                m_BoxLogger.LogInfoEntry("_targetSetFolderTimer_Tick(): Entering...");
                // Retries when the watcher is off or the registry still reports monitoring as
                // down. The default of 0 means a missing value does not force a retry.
                if (!_targetFolderWatcher.EnableRaisingEvents || BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin",
                                                                                string.Empty,
                                                                                "FileMonitoringIsDownNow",
                                                                                0) == 1)
                {
                    m_BoxLogger.LogInfoEntry("_targetSetFolderTimer_Tick(): filesystem monitor not running, so we try setting it up again.");
                    UserInfoFileWatcherChanged(null, null);
                }
            }
            catch (Exception exception)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "_targetSetFolderTimer_Tick()",
                            "when monitoring path: " + _targetFolderPath, typeof(MainFrm).Assembly);

            }
        }


        /// <summary>
        /// Event handler when target folder changes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void UserInfoFileWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // Read the path to watch from registry. If no one logged on the last session
            // this will come back empty and no filesystem monitoring will be set up
            // This monitoring is req since we wont get our own user folder rename notifications from our filewatchers
           
            if (! _userInfoFileWatcher.EnableRaisingEvents)
            {
                string lastSessionUserInfoFilePath = BoxUtilObj.GetLastLoggedInUserInfoFilePath();
                if (!string.IsNullOrEmpty(lastSessionUserInfoFilePath))
                {
                    try
                    {
                        m_BoxLogger.LogInfoEntry("setup to watch user info. file changes: " + lastSessionUserInfoFilePath);

                        string userDir = System.IO.Path.GetDirectoryName(lastSessionUserInfoFilePath);
                        //this shouldn't be necessary since the directory should exist since the user info file exists, but just in case...
                        if (!Directory.Exists(userDir))
                        {
                            Directory.CreateDirectory(userDir);
                        }
                        
                        _userInfoFileWatcher.Path = userDir;
                        _userInfoFileWatcher.Filter = Path.GetFileName(lastSessionUserInfoFilePath);

                        _userInfoFileWatcher.EnableRaisingEvents = true;
                        m_BoxLogger.LogInfoEntry("retrying: starting monitoring");
                    }
                    catch (Exception exception)
                    {
                        _userInfoFileWatcher.EnableRaisingEvents = false;

                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "Initialize()",
                            "start watching user info. file changes for: " + _targetFolderPath,
                            typeof(MainFrm).Assembly);
                    }                 
                }
            }

            // Maintain internal state based on the last logged in user information
            try
            {
                UserInfo lastUserInfo = BoxUtilObj.GetUserInfoOfLastLoggedInUser();
                string path = string.Empty;
                // With no last user, or no root folder, the path stays empty and
                // SetTargetFolderPath is given string.Empty.
                if (lastUserInfo != null)
                {
                    if (!string.IsNullOrEmpty(lastUserInfo.RootSyncFolderLocation))
                    {
                        // The watched folder is the root joined with the default folder name plus
                        // the user suffix.
                        path = System.IO.Path.Combine(lastUserInfo.RootSyncFolderLocation,
                                                BoxUtilObj.GetDefaultMyBoxFileFolderName() + lastUserInfo.UserInfoSuffix);
                    }
                    SetTargetFolderPath(path);
                }
                else
                {
                    SetTargetFolderPath(string.Empty);
                }
            }
            catch (Exception exception)
            {
                HandleFolderMonitoringError(exception, "MainFrm::UserInfoFileWatcherChanged: ");
            }
        }

        /// <summary>
        /// Rebuilds all watching when the path is new, empty, different ignoring case, or
        /// monitoring is flagged down; otherwise it does nothing. It rethrows after logging, so
        /// callers must catch.
        /// </summary>
        private void SetTargetFolderPath(string targetPath)
        {
            try
            {
                m_BoxLogger.LogInfoEntry("SetTargetFolderPath(): start");
                m_BoxLogger.LogInfoEntry("targetPath=" + targetPath);
                _lastSyncRegistryPath = BoxUtilObj.GetLastSyncTreeRegistryPathOfLastLoggedInUser();
                m_BoxLogger.LogInfoEntry("lastSyncRegistryPath=" + _lastSyncRegistryPath);

                if (string.IsNullOrEmpty(targetPath))
                {
                    targetPath = string.Empty;
                }
                else
                {
                    targetPath = targetPath.Trim();
                }

                // Need to pick up sync path change - stop monitoring any previous path(s)                
                if (string.IsNullOrEmpty(_targetFolderPath) || string.IsNullOrEmpty(targetPath) ||
                        _targetFolderPath.ToLower() != targetPath.ToLower() ||
                        BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin",
                                                           string.Empty,
                                                           "FileMonitoringIsDownNow",
                                                           0) == 1)
                {
                    m_BoxLogger.LogInfoEntry("SetTargetFolderPath(): start monitoring the folder path: " + targetPath);

                    // Both watchers are stopped before their paths change, because changing Path
                    // while a watcher is enabled restarts it on the new path.
                    _targetFolderWatcher.EnableRaisingEvents = false;

                    _targetParentFolderWatcher.EnableRaisingEvents = false;

                    // get new path, and get new one if we are running
                    _targetFolderPath = targetPath;

                    // An empty target ends here in the outer catch and is rethrown.
                    if (targetPath == string.Empty)
                    {
                        throw new RalleLinHelperException("SetTargetFolderPath", "no folder to monitor");
                    }
                    _targetFolderWatcher.Path = targetPath;

                    _fileOpsFilePath = BoxUtilObj.GetSyncFolderTransactionsFilePathOfLastLoggedInUser(m_BoxLogger);
                    if (string.IsNullOrEmpty(_fileOpsFilePath))
                    {
                        m_BoxLogger.LogErrorEntry("RalleLinHelper.SetTargetFolderpath(): cannot get file path for file operations log.");
                    }
                    // This starts even when the ops log path is empty; the recorder is then given
                    // an empty path.
                    _targetFolderWatcher.EnableRaisingEvents = true;


                    // We need to turn this back on after Box Renames or otherwise makes other changes to the Users Box folder
                    try
                    {
                        _targetParentFolderWatcher.IncludeSubdirectories = false;
                        _targetParentFolderWatcher.Path = System.IO.Path.GetDirectoryName(targetPath);
                        _targetParentFolderWatcher.Filter = System.IO.Path.GetFileName(targetPath);
                        _targetParentFolderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                        // add trace hooks, once however often the path is set
                        _targetParentFolderWatcher.Deleted -= new FileSystemEventHandler(TargetParentFolderWatcherOnNotify);
                        _targetParentFolderWatcher.Renamed -= new RenamedEventHandler(TargetParentFolderWatcherOnNotify);
                        _targetParentFolderWatcher.Deleted += new FileSystemEventHandler(TargetParentFolderWatcherOnNotify);
                        _targetParentFolderWatcher.Renamed += new RenamedEventHandler(TargetParentFolderWatcherOnNotify);
                        _targetParentFolderWatcher.EnableRaisingEvents = true;
                    } 
                    catch (Exception exception)
                    {
                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "SetTargetFolderPath()",
                                        "Unable to monitor: " + _targetParentFolderWatcher.Path, typeof(MainFrm).Assembly );
                    }

                    // Intialize the recorder thread
                    if (s_threadedSyncItemTransactionRecorder != null)
                    {
                        s_threadedSyncItemTransactionRecorder.Terminate(false);
                    }
                    RalleLinHelper.MainFrm.s_threadedSyncItemTransactionRecorder = new BoxThreadedTransactionRecorder(_targetFolderPath, _fileOpsFilePath,
                        _lastSyncRegistryPath, m_BoxLogger, this);

                    // for now, stop timer in case this is not called from timer
                    try
                    {
                        // The down flag is cleared only after watching has restarted, so a failure
                        // above leaves the timer retrying.
                        BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                                           string.Empty,
                                                           "FileMonitoringIsDownNow",
                                                           0);

                        // WinForms timers must be changed on the UI thread, so the change is sent
                        // there when a context exists and is made directly otherwise.
                        if (SynchronizationContext.Current != null)
                        {
                            SynchronizationContext.Current.Send(new SendOrPostCallback((e) =>
                                                                       {
                                                                           _targetFolderSetTimer.Enabled = false;
                                                                       }), null);
                        }
                        else
                            if (mainFrmSyncContext != null)
                            {
                                mainFrmSyncContext.Send(new SendOrPostCallback((e) =>
                                                                   {
                                                                       _targetFolderSetTimer.Enabled = false;
                                                                   }), null);
                            }
                            else
                            {
                                _targetFolderSetTimer.Enabled = false;
                            }
                    }
                    catch (Exception exception)
                    {
                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "SetTargetFolderPath()",
                            "Unable to set errorTimer for: " + _targetFolderPath, typeof(MainFrm).Assembly );
                    }
                }

                m_BoxLogger.LogInfoEntry("SetTargetFolderPath(): end");
            }
            catch (Exception e)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, e, "SetTargetFolderPath()", 
                    "Unable to monitor: " + _targetFolderPath, typeof(MainFrm).Assembly);
                throw;
            }
        }

        /// <summary>
        /// Events that arrive before the recorder exists, or after CleanQuit clears it, are dropped
        /// without any record.
        /// </summary>
        private void CreateFileOperationRecord(BDSyncItemTransactionRec rec)
        {
            if (s_threadedSyncItemTransactionRecorder != null)
            {
                s_threadedSyncItemTransactionRecorder.AddSyncItemTransaction(rec);
                WriteToFileOpsEdit(rec);
            }
        }
        

        /// <summary>
        /// Event handler when target folder changes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void TargetFolderWatcherOnNotify(object sender, FileSystemEventArgs e)
        {
            try
            {
                BDSyncItemTransactionRec rec = null;

                // This should become FILE or FOLDER enum
                BDItemType itemType = BDItemType.Unknown;

                string path = e.FullPath;
                FileInfo fileInfo = new FileInfo(path);
                // FileInfo.FullName normalizes the path; the watcher may report a different letter
                // case for subfolder names.
                path = fileInfo.FullName;  // The FileWatcher gives incorrect cases in subfolders, so we need this

                // Compute item type from the current state of the filesystem path
                if (Directory.Exists(path))
                {
                    itemType = BDItemType.Folder;
                }
                else if (System.IO.File.Exists(path))
                {
                    itemType = BDItemType.File;
                }

                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Changed:
                        // BD: Bug 2473 test fix to remove changed folders
                        if (itemType != BDItemType.Folder)
                        {
                            // BD: Bug 1540 - we need type now, could be directory or file...
                            rec = new BDSyncItemTransactionRec(BDSyncItemTransactionType.Changed, path, string.Empty, itemType);
                        }
                        break;
                    case WatcherChangeTypes.Created:
                        // BD: Bug 1540 - we need type now, could be directory or file...
                        rec = new BDSyncItemTransactionRec(BDSyncItemTransactionType.Created, path, string.Empty, itemType);
                        break;
                    case WatcherChangeTypes.Deleted:
                        // BD: Bug 1540 - we need type now, could be directory or file...
                        rec = new BDSyncItemTransactionRec(BDSyncItemTransactionType.Deleted, path, string.Empty, itemType);
                            break;
                    case WatcherChangeTypes.Renamed:
                        // BD: Bug 1540 - we need type now, could be directory or file...
                        string oldPath = "";
                        // This is an exact type check, so a subclass of RenamedEventArgs would
                        // leave oldPath empty.
                        if (e.GetType() == typeof(RenamedEventArgs))
                        {
                            RenamedEventArgs renamedEventArgs = (RenamedEventArgs)e;
                            if (renamedEventArgs != null && renamedEventArgs.OldFullPath != null)
                            {
                                FileInfo oldFileInfo = new FileInfo(renamedEventArgs.OldFullPath);
                                oldPath = oldFileInfo.FullName;
                            }
                        }
                        // If we still dont have item type, try again to detect it from last state of src filesystem path
                        if (itemType == BDItemType.Unknown)
                        {
                            if (Directory.Exists(oldPath))
                            {
                                // Folder
                                itemType = BDItemType.Folder;
                            }
                            else
                            {
                                // Hoping it is file here perhaps not rename+delete idea in Windows.
                                if (File.Exists(oldPath))
                                {
                                    // File
                                    itemType = BDItemType.File;
                                }
                            }
                        }
                        
                        // A rename records the old path as source and the new path as destination.
                        rec = new BDSyncItemTransactionRec(BDSyncItemTransactionType.Renamed, oldPath, path, itemType);
                        break;

                }

                // No creation of files if we dont understand rec
                if (rec != null)
                {
                    CreateFileOperationRecord(rec);
                }

            }
            catch (Exception exception)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "TargetFolderWatcherOnNotify()", 
                    "Error When recording events in the event records queue for folderPath: " + _targetFolderPath, 
                    typeof(MainFrm).Assembly );
            }
        }

        /// <summary>
        /// This is static, so every form instance shares it; CleanQuit clears it for all of them.
        /// </summary>
        private static BoxThreadedTransactionRecorder s_threadedSyncItemTransactionRecorder = null;

        private bool _isDebugMode = false;

        /// <summary>
        /// Event handler when target folder changes
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void TargetParentFolderWatcherOnNotify(object sender, FileSystemEventArgs e)
        {
            // Flag in the registry that monitoring is down
            m_BoxLogger.LogErrorEntry("Received filewatcher event indicating user renamed or deleted entire my box folder");
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                               string.Empty,
                                               "FileMonitoringIsDownNow",
                                               1);
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                               string.Empty,
                                               "FileMonitoringWasDown",
                                               1);
            if (s_threadedSyncItemTransactionRecorder != null)
            {
                // Unlike CleanQuit, this path never writes the clean-shutdown flag, so the next
                // start is treated as unclean.
                s_threadedSyncItemTransactionRecorder.Terminate(true);
            }

            // we cant go on, no folder to monitor so the helper exits
            Application.Exit();
        }

        /// <summary>
        /// Event handler when target folder watcher receives event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.IO.FileSystemEventArgs"/> instance containing the event data.</param>
        private void TargetFolderWatcherOnError(object sender, ErrorEventArgs e)
        {
            try
            {
                // This covers buffer overflow as well; the whole watch setup is retried instead of
                // recovering the lost events.
                HandleFolderMonitoringError(e.GetException(), "MainFrm::TargetFolderWatcherOnError: ");
            }
            catch (Exception exception)
            {

                BoxUtilObj.LogAndReportException(m_BoxLogger, exception, "TargetFolderWatcherOnError()", 
                   "Error when monitoring: " + _targetFolderPath, typeof(MainFrm).Assembly);
            }
        }

        #region ntcommon code
        private void WriteToFileOpsEdit(BDSyncItemTransactionRec rec)
        {
            // Only shown in debug mode; Text += copies the whole text each time, so the cost grows
            // with the log.
            if (rec != null && Visible)
            {
                // Write data on to UI control
                fileOpsEdit.Text += rec.Serialize() + Environment.NewLine;
            }
        }

        private void MainFrm_Shown(object sender, EventArgs e)
        {
            // Setting Visible from the debug flag keeps the helper hidden in normal runs.
            Visible = IsDebugMode; //< note this also has the effect of showing the window, so if not in debug mode, the form is never shown
            if (Visible)
            {
                fileOpsEdit.Clear();
            }
        }

        private void clearBtn_Click(object sender, EventArgs e)
        {
            fileOpsEdit.Clear();
        }
        #endregion

        public bool IsDebugMode
        {
            get { return _isDebugMode; }
            set { _isDebugMode = value; }
        }

        private void MainFrm_VisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Marks monitoring down and arms a 10 s retry; the tick clears the flags only once
        /// SetTargetFolderPath succeeds.
        /// </summary>
        public void HandleFolderMonitoringError(Exception ex, string info)
        {
            // watchers fail in some cases due to subdirs or files getting renamed/removed from outside
            // we could react to these and start and stop specific watchers this is what the client does
            // but for now we just retry everything
            BoxUtilObj.LogAndReportException(m_BoxLogger, ex, info, "Monitoring failed for: " + _targetFolderPath, typeof(MainFrm).Assembly);

            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                               string.Empty,
                                               "FileMonitoringIsDownNow",
                                               1);
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin",
                                               string.Empty,
                                               "FileMonitoringWasDown",
                                               1);
            
            if (SynchronizationContext.Current != null)
            {
                try
                {
                    SynchronizationContext.Current.Send(new SendOrPostCallback((err) =>
                                                               {
                                                                   _targetFolderSetTimer.Interval = 10000;
                                                                   _targetFolderSetTimer.Enabled = true;
                                                               }), null);
                }
                catch (Exception exception)
                {
                    BoxUtilObj.LogAndReportException(m_BoxLogger, exception, info, "Error When setting up the timer (A): "
                        + _targetFolderPath, typeof(MainFrm).Assembly);
                }
            }
            else
            {
                if (mainFrmSyncContext != null)
                {
                    try
                    {
                        // Posted, not sent: the recorder thread calls this, and a form thread that
                        // waits for that thread to end must not wait for it in turn
                        mainFrmSyncContext.Post(new SendOrPostCallback(
                                                    (err) =>
                                                        {
                                                            _targetFolderSetTimer.Interval = 10000;
                                                            _targetFolderSetTimer.Enabled = true;
                                                        }), null);
                    }
                    catch (Exception exception)
                    {
                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, info, "Error When setting up the timer (B): " + _targetFolderPath, 
                            typeof(MainFrm).Assembly  );
                    }
                }
                else
                {
                    // dangerous dont want to call .Invoke here since, theform is not visible, or running so it can hang the helper easily
                    try
                    {
                        BoxUtilObj.LogInfoEntry(m_BoxLogger, 
                            "MainFrm::TargetFolderWatcherOnError: Main Frm sync context not present. so directly setup the timer.");
                        _targetFolderSetTimer.Interval = 10000;
                        _targetFolderSetTimer.Enabled = true;
                    }
                    catch (Exception exception)
                    {
                        BoxUtilObj.LogAndReportException(m_BoxLogger, exception, info, "Error When setting up the timer (C): " + _targetFolderPath,
                            typeof(MainFrm).Assembly  );
                    }
                }
            }
        }

        #region Form events
        /// <summary>
        /// Event handler for any perform shutdown procedures
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosingEventArgs"/> instance containing the event data.</param>
        private void MainFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // We inform controler about the clean shutdown
            CleanQuit();
        }
        #endregion
    }
}
