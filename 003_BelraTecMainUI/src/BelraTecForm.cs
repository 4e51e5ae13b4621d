/*
 * The main window and tray icon of a desktop sync client, written as one part of a partial form
 * class. The constructor sets things up in a fixed order. It starts the embedded Python runtime,
 * then reads configuration (which calls into Python), starts the timers, registers an IPC remoting
 * endpoint, builds the controls, parses the command line, creates the Sparkle updater and puts the
 * UI in its logged-out state. Paths and URLs from configuration go into instance and static fields
 * that later steps read, such as the app data folder and the recycle bin path. Two WinForms timers
 * then run housekeeping on the UI thread: one checks the helper process every few seconds, and one
 * hands recycle bin cleanup to a background worker at most once a day.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Python.Runtime;

using BelraTec.GalsaZo;
using AppLimit.NetSparkle;

using BelraTec.MainUI.Properties;
using Newtonsoft.Json.Linq;

namespace BelraTec.MainUI
{
    [Serializable]
    public partial class BelraTecForm : Form
    {
        //
        // Constants.
        //
        private string m_strOldVersion = "";
        private const string ctBoxSynAppName = "RalleLinHelper";
        private const string ctBoxSynHelperAppPath = "RalleLinHelper.exe";

        /// <summary>
        /// Evaluates to 512000 (500 times 1024).
        /// </summary>
        private const int kMAX_RATE_LIMIT = (500 * 1024);
        /// <summary>
        /// AddRateStrings selects this index in each rate combo box, so the rate table needs at
        /// least three entries or the assignment throws.
        /// </summary>
        private const int kDEFAULT_RATE_SELECTION = 2;

        private int tabSelected = -1;

        //
        // Configuration file values.
        //
        private PyObject m_pyAppInitModule;
        
        private string m_strDefaultSyncFolderName;
        

        private string m_strSyncRootFolderPath;

        private string m_strLastLoggedInUserInfoPath;
        private string m_strUserInfoFileName;

        private string m_strUserDataRegistryPath;
        private string m_lockedFilesCachePath;

        private string m_strProgramFilesBelraTecFolderPath;

        

        private string m_strRecycleBinFolderPath;

        private string lastUploadedID;
        private string lastUploadedExt;
        private string lastFolderUploadedTo;

        private string m_urlBoxAllFiles;
        private string m_urlBoxLogin;
        private string m_urlBoxLoginUsingAuthToken;
        private string m_urlBoxAccountCreate;
        private string m_urlBoxAccountUpgrade;
        private string m_urlBoxReportURL;
        private string m_urlBoxReleaseNotesURL;
        private string m_urlRalleLinDownloadURL;

        private string m_urlBoxHelpNew;
        private string m_urlBoxHelpContact;
        private string m_urlBoxHelpHowToSync;
        private string m_urlBoxHelpSysReq;
        private string m_urlBoxHelpProbSync;
        private string m_urlBoxHelpDirectLink;

        private string m_fileName_BelraTec_Box;
        private string m_fileName_CollaborationFolders_Box;
        private string m_fileName_SyncedItems_Box;
        private string m_fileName_Path_Box;
        private string m_fileName_Path2_Box;



        //
        // Local variables.
        //
        private bool cancelClose;
        
        private bool loggedin;
        private bool updated;
        private bool logOutAfterSync;
        private bool startHidden;


        private bool loaded;



        // sparkle update
        private Sparkle m_sparkleUpdater;

        // IPC channel
        private IpcServerChannel channel;

        // Crypto.
        private byte[] desKey = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        private byte[] desIV = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };

        // lock to make sure we don't re-enter on login/logout workflows and cause race conditions.
        private object m_lockLoginLogout = new object();

        // version string
        private string m_strBelraTecDefaultVersionString;


        // errors for error updating
        private bool m_bErrorWhileCheckingForLocalChanges;
        private bool m_bErrorWhileCheckingForBoxChanges;


        private bool m_bLaunchMyBoxFilesAfterLogin;

        /// <summary>
        /// Retention period used by CleanupBoxRecycleBinFolder, counted from each file's creation
        /// time, so 30 means a file becomes deletable 30 days after it was created.
        /// </summary>
        private int m_NumOfDaysToKeepItemsInRecyclebin = 30;

        // Cleanup recyclebin timer.
        private System.Windows.Forms.Timer _cleanupTimer;

        // RalleLinHelper check timer
        private System.Windows.Forms.Timer _ralleLinHelperCheckTimer;

        /// <summary>
        /// Starting at DateTime.MinValue makes the elapsed-days test in _cleanupTimer_Tick true on
        /// its first tick, so the first cleanup runs without waiting a day.
        /// </summary>
        private DateTime _lastCleanupTime = DateTime.MinValue;
        private IntPtr m_pyBeginAllowThreadState = IntPtr.Zero;

        /// <summary>
        /// One delegate field per callback type; keeping the instances in fields leaves each one
        /// reachable for as long as the form is.
        /// </summary>
        PyStatusUpdateCallback _pyStatusUpdateCallback;
        PyLogMessageCallback _pyLogMessageCallback;
        PyEncryptAuthTokenCallback _pyEncryptAuthTokenCallback; 
        PyDecryptAuthTokenCallback _pyDecryptAuthTokenCallback; 
        PyGetOSSpecificsCallback _pyGetOSSpecificsCallback; 
        PyLockFileCallback _pyLockFileCallback;
        PyUnlockFileCallback _pyUnlockFileCallback;
        PyUserEventCallback _pyUserLoginCallback;
        PyUserEventCallback _pyUserLogoutCallback;
        PyIsItemSystemCallback _pyIsItemSystemCallback;
        PyIsItemHiddenCallback _pyIsItemHiddenCallback;
        PyIsItemLockedCallback _pyIsItemLockedCallback;
        PyDeleteItemCallback _pyDeleteItemCallback;
        PyDeskTopFolderDirectoryCallback _pyDeskTopFolderDirectoryCallback;
        PyTwoWayMergeWarningCallback _pyTwoWayMergeWarningCallback;
        PyFolderForRootFolderFilesCallback _pyFolderForRootFolderFilesCallback;
        PyGetProxySettingsCallback _pyGetProxySettingsCallback;
        PySetFileAttributeCallback _pySetFileAttributeCallback;
        PyGetProcessMemoryUsageCallback _pyGetProcessMemoryUsageCallback;
        PyMachineUniqueIdentifierCallback _pyMachineUniqueIdentifierCallback;

        FileLockUnlockManager _fileLockManager;
        Dictionary<string, string> _userSettings;
     
        private string _currentUserToken = string.Empty;

        private string _folderForRootFolderFilesPath = string.Empty;

        PyMigrateSpecificUserWithNewAuthTokenCallback _pyMigrateSpecificUserWithNewAuthTokenCallback;

        private bool _isSyncing;
        private ProgressForm moveFolderProgressForm;
        private BackgroundWorker _moveWorker;
        private PyProgressCallback _progressCallback;
        private PyFailedItemCallback _failedFolderCallback;
        private PyFailedItemCallback _failedFileCallback;

        private Point _startupLoc = new Point(40, 30);
        private IntPtr m_syncFolderHandle = IntPtr.Zero;
        internal bool _isFormClosed = true;
        private List<string> _failedFolders = new List<string>();
        private List<string> _failedFiles = new List<string>();
        private IntPtr _hRalleLinHelperAppWnd = IntPtr.Zero;

        //
        // Controls.
        //
        private IContainer components;
        private NotifyIcon notifyIconBelraTec;
        private ContextMenuStrip contextMenuStripNotifyIcon;
        private ToolStripMenuItem SyncTrayBarMenu;
        private ToolStripMenuItem OpenBelraTecWindowTrayBarMenu;
        private ToolStripMenuItem OpenRootSyncingFolderTrayBarMenu;
        private ToolStripMenuItem ExitTrayBarMenu;
        private Button SubmitAndLogoutButton;
        private Label labelLoginName;
        private Label labelLoginEmail;
        private ToolStripMenuItem CheckForUpdateTrayBarMenu;
        private ToolStripMenuItem ReportABugTrayBarMenu;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem RecentlyUpdatedFilesTrayBarMenu;
        private ToolStripMenuItem RecentlyDeletedFilesTrayBarMenu;
        private PictureBox SyncTabPicture;
        private PictureBox SettingsTabPicture;
        private PictureBox HelpTabPicture;
        private PictureBox BoxTabPicture;
        private Label SyncTabLabel;
        private Label SettingsTabLabel;
        private Label HelpTabLabel;
        private Panel SyncTabPanel;
        private Panel HelpTabPanel;
        private Panel SettingsTabPanel;
        private Panel SyncPanel;
        private Panel HelpPanel;
        private Panel SettingsPanel;
        private TextBox EmailTextBox;
        private TextBox PasswordTextBox;
        private LinkLabel BrowseHelpArticulesLink;
        private LinkLabel SubmitATicketLink;
        private LinkLabel SystemRequirementsLink;
        private LinkLabel DirectLinkingFilesLink;
        private LinkLabel ProblemsSyncingLink;
        private LinkLabel CreateBoxAccountLink;
        private LinkLabel HowToSyncAFolderLink;
        private PictureBox loginPictureBox;
        private Label loginLabel;
        private ToolStripSeparator toolStripSeparator1;
        private Label BoxTabLabel;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel currentActionToolStripStatusLabel;
        private Label label13;
        private Label label12;
        private Label label14;
        private Label label18;
        private Label label19;
        private Label label20;
        private RichTextBox richTextBox1;
        private RichTextBox richTextBox2;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Panel BoxTabPanel;
        private LinkLabel RegisterBoxAccountLink;
        private Label dontHaveAccountLabel;
        private LinkLabel versionLabel;
        private ToolStripSeparator toolStripSeparator2;
        private PictureBox SyncPanel_Box_Online_Picture;
        private Label SyncPanel_Online_SpaceUsed;
        private Label SyncPanel_SyncAction_SyncItem;
        private ProgressBar SyncProgressBar;
        private Button SyncPauseResumeButton;
        private Label SyncProgressPercentLabel;
        private Label label2;
        private Label label3;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label SyncPanel_Online_Label;
        private Panel panel5;
        private CheckBox AutoSyncCheckBox;
        private Label OpenRootSyncFolderLabel;
        private PictureBox SetRootSyncFolderLocationPicture;
        private PictureBox OpenRootSyncFolderPicture;
        private Label SetRootSyncFolderLocationLabel;
        private Label LastSyncedTimeLabel;
        private CheckBox UseSingleSignOnCheckBox;
        private ToolStripStatusLabel transferRateStatusLbl;
        private System.Windows.Forms.Timer ExceptionReportTimer;
        private LinkLabel surveyLinkLabel;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripComboBox LoggingLevelComboBox;
        private ToolStripMenuItem CollectLogsMenuItem;
        private ToolStripMenuItem viewLogsToolsStripMenu;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem forceUploadsToolStripMenuItem;
        private ToolStripMenuItem viewBoxWebSiteMenu;
        private ComboBox downloadRateDropList;
        private CheckBox limitDownloadCheckBox;
        private ComboBox uploadRateDropList;
        private CheckBox limitUploadCheckBox;
        private Label SyncPanel_FileTransfer;
        private ToolStripMenuItem forceDownloadsToolStripMenuItem;

        /// <summary>
        /// Win32 call that trims the working set of the given process, letting Windows move its
        /// pages out of physical memory.
        /// </summary>
        [DllImport("psapi.dll")]
        public static extern bool EmptyWorkingSet(IntPtr hProcess);

        /// <summary>
        /// Shell call that returns an HRESULT and, through pszPath, a pointer to a path string that
        /// the caller frees with CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            IntPtr hToken,
            out IntPtr pszPath
        );

        /// <summary>
        /// Static, so it can run without a form instance.
        /// </summary>
        public static void PageProcessMemoryToPageFile()
        {
            // A registry or P/Invoke failure is swallowed, and the call then has no effect.
            try
            {
                // lets check registry value.
                int bEmptyWorkingSet = BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", "", "EmptyWorkingSet", 1);
                // The registry read defaults to 1 when the value is absent, so trimming is on
                // unless the value is set to something other than 1.
                if (bEmptyWorkingSet == 1)
                {
                    BelraTecForm.EmptyWorkingSet(System.Diagnostics.Process.GetCurrentProcess().Handle);
                }
            }
            catch
            {}
        }

        /// <summary>
        /// All logging funnels through here; when m_threadedLogger is still null, the entry is
        /// dropped without error.
        /// </summary>
        internal static void LogEntry(BoxLogger.LoggingLevels logLevel, string logData, bool bAddPrefix = true)
        {
            if (m_threadedLogger != null)
            {
                m_threadedLogger.LogEntry(logLevel, logData, bAddPrefix);
            }
        }

        /// <summary>
        /// The level wrappers below differ only in the level they pass, and each keeps the prefix
        /// on.
        /// </summary>
        private void LogVerboseEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Verbose, logData, true);
        }

        private static void LogDebugEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Debug, logData, true);
        }

        private void LogInfoEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Info, logData, true);
        }

        private void LogWarningEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Warning, logData, true);
        }

        private void LogErrorEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Error, logData, true);
        }

        private void LogCriticalEntry(string logData)
        {
            LogEntry(BoxLogger.LoggingLevels.Critical, logData, true);
        }

        /// <summary>
        /// Must run after InitializePython, because PyBoxInvoke asks the Python side for the app
        /// configuration. Any exception here is logged and reported rather than rethrown, so fields
        /// assigned after the failing step stay unset.
        /// </summary>
        private void InitFromConfigFile()
        {
            BoxConfigManager configManager = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin"));
            LogInfoEntry("InitFromConfigFile: Created configuration manager");
            try
            {
                s_strBelraTecAppDataFolderPath = BoxUtilObj.GetAppDataFolderPath();
                // The comparison is exact and case-sensitive, so only the string "true" adds the
                // extra folder level.
                if (configManager.AppSettings["enable_unicode_name_in_path"] == "true")
                {
                    s_strBelraTecAppDataFolderPath = Path.Combine(s_strBelraTecAppDataFolderPath, configManager.AppSettings["unicode_folder_name"]);
                }
                // Builds the app data path from up to three parts. With AppData A, unicode folder
                // U and app folder B, the result is A\U\B when the flag is "true", and A\B
                // otherwise.
                s_strBelraTecAppDataFolderPath = Path.Combine(s_strBelraTecAppDataFolderPath, configManager.AppSettings["AppDataBelraTecFolderName"]);
                m_strUserInfoFileName = configManager.AppSettings["UserInfoFileName"];

                // Returns a JSON container whose "status" field decides whether the remaining keys
                // can be read.
                JContainer appConfigData = PyBoxInvoke("GetAppConfigData");
                if (appConfigData != null)
                {
                    string status = (string)GetValueFromJSONContainer(appConfigData, "status");
                    if (status == "success")
                    {
                        s_strBelraTecAppName = (string)GetValueFromJSONContainer(appConfigData, "app_name");
                        s_strBelraTecDatabasePath = (string)GetValueFromJSONContainer(appConfigData, "sync_db_file_path");
                        m_strDefaultSyncFolderName = (string)GetValueFromJSONContainer(appConfigData, "default_sync_folder_name");
                        m_strProgramFilesBelraTecFolderPath = Path.Combine(BoxUtilObj.GetProgramFilesFolder(), s_strBelraTecAppName);
                        // Path.Combine throws on a null argument, so a missing key here ends up in
                        // the catch below.
                        m_strLastLoggedInUserInfoPath = Path.Combine(s_strBelraTecAppDataFolderPath, (string)GetValueFromJSONContainer(appConfigData, "last_logged_user_info_filename"));
                        m_urlBoxAccountCreate = (string)GetValueFromJSONContainer(appConfigData, "box_register_url");
                        m_urlBoxAccountUpgrade = (string)GetValueFromJSONContainer(appConfigData, "box_upgrade_url");
                        m_urlBoxAllFiles = (string)GetValueFromJSONContainer(appConfigData, "box_allfiles_url");
                        m_urlBoxLogin = (string)GetValueFromJSONContainer(appConfigData, "box_login_url");
                        m_urlBoxLoginUsingAuthToken = (string)GetValueFromJSONContainer(appConfigData, "box_login_ex_url");
                        m_urlBoxReportURL = (string)GetValueFromJSONContainer(appConfigData, "box_report_error_url");
                        // Copies the report URL into a static field on BoxUtilObj so that code
                        // outside this form can read it.
                        BoxUtilObj.s_strErrorReportURL = m_urlBoxReportURL;
                        m_urlBoxReleaseNotesURL = (string)GetValueFromJSONContainer(appConfigData, "rallelin_release_notes_url");
                        m_urlRalleLinDownloadURL = (string)GetValueFromJSONContainer(appConfigData, "rallelin_download_url");
                    }
                    else
                    {
                        // A non-success status turns its "code" value into an exception message.
                        // That skips the version string, path resets and help URLs below.
                        string errorCode = (string)GetValueFromJSONContainer(appConfigData, "code");
                        throw new Exception(errorCode);
                    }

                    // Runs only after a successful config read, because the failure branch throws
                    // before reaching it.
                    m_strBelraTecDefaultVersionString = s_strBelraTecAppName;
                    // These per-user paths are cleared here; CleanupBoxRecycleBinFolder does
                    // nothing while m_strRecycleBinFolderPath is null or empty.
                    m_strSyncRootFolderPath = null;
                    m_strRecycleBinFolderPath = null;
                    m_strUserDataRegistryPath = null;
                    m_lockedFilesCachePath = null;

                    m_urlBoxHelpNew = configManager.AppSettings["BoxHelpNewURL"];
                    m_urlBoxHelpContact = configManager.AppSettings["BoxHelpContactURL"];
                    m_urlBoxHelpHowToSync = configManager.AppSettings["BoxHelpHowToSyncURL"];
                    m_urlBoxHelpSysReq = configManager.AppSettings["BoxHelpSysReqURL"];
                    m_urlBoxHelpProbSync = configManager.AppSettings["BoxHelpProbSyncURL"];
                    m_urlBoxHelpDirectLink = configManager.AppSettings["BoxHelpDirectLinkURL"];
                }
                else
                {
                    // With a null result nothing is assigned, so app name, URLs and help links all
                    // stay null.
                    LogInfoEntry("InitFromConfigFile: GetAppConfigData returned an null");
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex, "BelraTecForm::InitFromConfigFile: ", "Error loading data from config file");
            }
            LogInfoEntry("InitFromConfigFile: Leaving...");
        }

        /// <summary>
        /// Rebuilds the list from the rate table: it clears, adds one label per entry in table
        /// order, and then selects the default index.
        /// </summary>
        private void AddRateStrings(ref ComboBox cb)
        {
            cb.Items.Clear();
            foreach (rateItem rate in kRATES)
            {
                cb.Items.Add(rate.label);
            }
            // Throws ArgumentOutOfRangeException if fewer than three labels were added.
            cb.SelectedIndex = kDEFAULT_RATE_SELECTION;
        }

        //
        // Constructor
        //
        public BelraTecForm(string[] args)
        {
            // Subscribing to a static SystemEvents event keeps a reference to this form for as
            // long as the subscription lasts.
            Microsoft.Win32.SystemEvents.PowerModeChanged +=new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            LogInfoEntry("BelraTecForm::BelraTecForm_Load: Entering...");

            LogInfoEntry("BelraTecForm::ctor: Entering...");

            // Fixes number and date formatting, and the MessageStr resource lookups, to en-US
            // whatever the user's system locale is.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            MessageStr.Culture = new CultureInfo("en-US");


            LogInfoEntry("BelraTecForm::ctor: Initializing Python interpretor...");
            try
            {
                // Comes first because InitFromConfigFile and the rest of the form depend on the
                // Python side.
                InitializePython();
            }
            catch (Exception)
            {
                string strMessage = MessageStr.SYNC_INITIALIZE_FAILED;

                ShowMessageBox(strMessage, s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                // On failure the user sees a message box, the form is closed, and the exception is
                // rethrown, so construction does not complete.
                CloseForm(false);
                throw;
            }

            // Disabled while it is configured and enabled only after the Tick handler is attached.
            _cleanupTimer = new System.Windows.Forms.Timer();
            _cleanupTimer.Enabled = false;
            // The first tick comes 600000 ms (10 minutes) after start; _cleanupTimer_Tick then
            // switches the interval to one hour.
            _cleanupTimer.Interval = 600000;
            _cleanupTimer.Tick += new EventHandler(_cleanupTimer_Tick);
            _cleanupTimer.Enabled = true;

            LogInfoEntry("BelraTecForm::ctor: Init from config file");
            // Fills s_strBelraTecAppDataFolderPath and the program files path, which the icon
            // loading and app data folder steps below read.
            InitFromConfigFile();

            // Runs one check right away, before the 3000 ms timer below makes its first tick.
            CheckOnRalleLinHelperProcess();

            _ralleLinHelperCheckTimer = new System.Windows.Forms.Timer();
            _ralleLinHelperCheckTimer.Enabled = false;
            _ralleLinHelperCheckTimer.Interval = 3000;
            _ralleLinHelperCheckTimer.Tick += new EventHandler(_ralleLinHelperCheckTimer_Tick);
            _ralleLinHelperCheckTimer.Enabled = true;

            LogInfoEntry("BelraTecForm::ctor: check on helper process...");

            // Stays true unless the app data folder cannot be created; a false value skips
            // argument parsing, updater setup and the logged-out UI state.
            cancelClose = true;


            // setup channel listner
            try
            {
                LogInfoEntry("BelraTecForm::ctor: Create IpcServerChannel");
                // Creates a named IPC server channel, "BelraTecChannel", for other local processes
                // to connect to.
                channel = new IpcServerChannel("BelraTecChannel");

                LogInfoEntry("BelraTecForm::ctor: Register IpcServerChannel");
                // The IPC channel is a local socket that is not securable, so no security is asked for.
                ChannelServices.RegisterChannel(channel, false);

                LogInfoEntry("BelraTecForm::ctor: Register WellKnownServiceType");
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServerMethods), "ServerMethods", WellKnownObjectMode.Singleton);

                LogInfoEntry("BelraTecForm::ctor: Setup IPCBelraTecForm");
                // Puts this form in a static field once the channel and the service type are
                // registered.
                IPCBelraTecForm = this;
            }
            catch (Exception ex)
            {
                // An IPC failure, for example when the channel name is already taken, is only
                // logged and reported, and the form runs on without the endpoint.
                LogAndReportException(ex,"BelraTecForm::ctor: ","IPC register failed.");
            }
            
            LogInfoEntry("BelraTecForm::ctor: IntializeComponents");


            // Creates the controls; the two rate combo boxes below must exist before they are
            // filled.
            InitializeComponent();

            // fill in the combo-boxes
            AddRateStrings(ref uploadRateDropList);
            AddRateStrings(ref downloadRateDropList);


            // Clears any designer text so that nothing is shown as the current sync item at
            // startup.
            SyncPanel_SyncAction_SyncItem.Text = "";

            try
            {
                LogInfoEntry("BelraTecForm::ctor: Setting icon");
                // The path is empty when the Python config read failed, and the else branch then
                // rebuilds it from the local config file.
                if (!string.IsNullOrEmpty(m_strProgramFilesBelraTecFolderPath))
                {
                    LogInfoEntry("BelraTecForm::ctor: Found Prog Files folder " + m_strProgramFilesBelraTecFolderPath + ".");
                    // Set from program resources
                    string strIconPath = System.IO.Path.Combine(m_strProgramFilesBelraTecFolderPath, "favicon.ico");

                    //  Short circuit resources.GetObject reading from disk!
                    LogInfoEntry("BelraTecForm::ctor: Loading icon from " + strIconPath + ".");
                    // Asks for the 32x32 image from the .ico file.
                    Icon = new Icon(strIconPath, new Size(32, 32));
                    LogInfoEntry("BelraTecForm::ctor: Set icon successfully");
                }
                else
                {
                    // Fallback path: program files folder plus the ProgramFilesBelraTecFolderName
                    // setting plus favicon.ico.
                    LogInfoEntry("BelraTecForm::ctor: m_strProgramFilesBelraTecFolderPath is not set yet. Getting the prog files from evn.");
                    string strProgFilesFolder = BoxUtilObj.GetProgramFilesFolder();
                    // Creates a second config manager just to read one setting.
                    string strProgFilesAppFolderName = BoxConfigManager.CreateBoxConfigManager(BoxUtilObj.GetBoxAppConfigPath("RalleLin")).AppSettings["ProgramFilesBelraTecFolderName"];
                    string strIconPath = System.IO.Path.Combine(System.IO.Path.Combine(strProgFilesFolder, strProgFilesAppFolderName), "favicon.ico");

                    //  Short circuit resources.GetObject reading from disk!
                    LogInfoEntry("BelraTecForm::ctor: Loading icon from " + strIconPath + ".");
                    Icon = new Icon(strIconPath, new Size(32, 32));
                    LogInfoEntry("BelraTecForm::ctor: Set icon from env path success.");
                }
            }
            catch
            {
                LogErrorEntry("BelraTecForm::ctor: Error while setting icons");
            }

            // wire this form to a win32 syncrhonization context that gets us on the UI thread immediately
            LogInfoEntry("BelraTecForm::ctor: Assign formSynchronizationContext");
            formSynchronizationContext = SynchronizationContext.Current;

            // Get the key folder for our app data.
            try
            {
                LogInfoEntry("BelraTecForm::ctor: Check if Box AppData folder exists");
                // Creates the folder on first run; a failure here stops the rest of the startup
                // steps by setting cancelClose to false.
                if (!Directory.Exists (s_strBelraTecAppDataFolderPath))
                {
                    LogInfoEntry("BelraTecForm::ctor: Box AppData does not exists, so create it");
                    Directory.CreateDirectory(s_strBelraTecAppDataFolderPath);
                }
            }
            catch (Exception ex)
            {
                LogAndReportException(ex,"BelraTecForm::ctor: ","Unable to create 'BelraTec' Application Data folder.");
                // Leaves updated, startHidden, the updater and the logged-out state unset.
                cancelClose = false;
            }
            
            // Parse args.
            if (cancelClose)
            {
                LogInfoEntry ("BelraTecForm::ctor: we don't need close, continue running");
                updated = false;
                startHidden = false;

                // Each argument is checked against the switch and, separately, against the
                // -oldversion= prefix, and it can match at most one of them.
                if (args.Length > 0)
                {
                    foreach (string arg in args)
                    {
                        switch (arg)
                        {
                            case "-updated":
                                LogInfoEntry ("BelraTec has been updated");
                                updated = true;
                                break;
                            case "-hidden":
                                LogInfoEntry ("BelraTec has been started and hidden in the tray bar");
                                startHidden = true;
                                // Set before the window exists: set in Load, it makes the window
                                // anew, and on mono the new one is left without a handle.
                                ShowInTaskbar = false;
                                break;
                        }

                        // The value follows the equals sign: "-oldversion=abc" sets
                        // m_strOldVersion to "abc".
                        if (arg.StartsWith("-oldversion="))
                        {
                            m_strOldVersion = arg.Replace("-oldversion=","");
                        }
                    }
                }

                // initalize sparkle
               // checks for update
               m_sparkleUpdater = new Sparkle(GetSparkleAppcastUrl(), null, false, new BestValidUpdateInAppcastDelegate(BestValidUpdateInAppcast), 
                    new CloseBeforeStartingUpdateDelegate(CloseBeforeStartingUpdate),
                    new AfterUpdateDisplayMessageBoxDelegate(AfterUpdateDisplayMessageBox),
                    m_logger.GetLogsFolderPath());


               // Both icons come from the same embedded resource, once as a bitmap and once as an
               // icon.
               m_sparkleUpdater.ApplicationIcon = BelraTec.MainUI.Properties.Resources.toolbar_synced.ToBitmap();
               m_sparkleUpdater.ApplicationWindowIcon = BelraTec.MainUI.Properties.Resources.toolbar_synced;

               LogInfoEntry("BelraTecForm::ctor: Set LoggedOutUIState");
               // The window starts logged out; its login state is changed only after construction.
               SetLoggedOutUIState();
            }
        }
        /// <summary>
        /// Runs every 3000 ms on the UI thread.
        /// </summary>
        private void _ralleLinHelperCheckTimer_Tick(System.Object sender, EventArgs e)
        {
            try
            {
                // The timer is off while the check runs, so a slow check can't overlap the next
                // tick; the finally block turns it back on even if the check throws.
                _ralleLinHelperCheckTimer.Enabled = false;
                CheckOnRalleLinHelperProcess();
            }
            finally
            {
                _ralleLinHelperCheckTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Removes dirInfo and every folder under it that is empty, working depth-first so that
        /// children go before their parent.
        /// </summary>
        private void RemoveEmptyFolders(DirectoryInfo dirInfo)
        {
            // A null argument is a no-op.
            if (dirInfo == null)
            {
                return;
            }

            try
            {
                // A folder that no longer exists is skipped rather than treated as an error.
                if (System.IO.Directory.Exists (dirInfo.FullName))
                {
                    // Recursing first lets a parent whose subfolders were all empty become empty
                    // itself before its own Delete.
                    DirectoryInfo[] subDirs = dirInfo.GetDirectories();
                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        RemoveEmptyFolders (subDir);
                    }
                    // Non-recursive delete: it throws for a folder that still has files, and the
                    // catch below ignores that, so such folders stay. The recycle bin root can go
                    // as well once it is empty.
                    dirInfo.Delete();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread started by _cleanupTimer_Tick, not on the UI thread.
        /// </summary>
        private void CleanupBoxRecycleBinFolder()
        {
            // Nothing to clean until a recycle bin path has been set.
            if (string.IsNullOrEmpty(m_strRecycleBinFolderPath))
            {
                return;
            }

            try
            {
                // Lists files in every subfolder, so nested items are aged too.
                string[] fileList = Directory.GetFiles(m_strRecycleBinFolderPath, "*", SearchOption.AllDirectories);

                foreach (string fileName in fileList)
                {
                    FileInfo fileInfo = new FileInfo (fileName);
                    if (fileInfo != null)
                    {
                        // Age is measured from creation time, not from last write or last access
                        // time.
                        DateTime timeToDelete = fileInfo.CreationTime;
                        timeToDelete = timeToDelete.AddDays(m_NumOfDaysToKeepItemsInRecyclebin);
                        // With a 30-day retention, a file created 31 days ago gives a deadline one
                        // day in the past and is deleted, while one created 29 days ago is kept.
                        if (timeToDelete < DateTime.Now)
                        {
                            try
                            {
                                // A file that can't be deleted, for example one that is locked, is
                                // skipped, and the loop goes on to the next file.
                                System.IO.File.Delete(fileInfo.FullName);
                            }
                            catch { }
                        }
                    }
                }

                // and, now remove empty folders to avoid clutter
                {
                    // Folder pruning runs after the file pass, so folders emptied by that pass are
                    // removed in the same run.
                    DirectoryInfo dirInfo = new DirectoryInfo(m_strRecycleBinFolderPath);
                    if (dirInfo != null)
                    {
                        // Passes the recycle bin root itself, which is also deleted if nothing is
                        // left in it.
                        RemoveEmptyFolders(dirInfo);
                    }
                }
            }
            catch 
            { }
        }

        /// <summary>
        /// Ticks on the UI thread, first after 10 minutes and then hourly. It starts cleanup at
        /// most once per full day.
        /// </summary>
        private void _cleanupTimer_Tick (System.Object sender, EventArgs e)
        {
            // Turned off during the tick; the finally block turns it back on with the hourly
            // interval.
            _cleanupTimer.Enabled = false;
            
            try
            {
                // TimeSpan.Days counts whole days only, so 23 hours 59 minutes gives 0 and a
                // cleanup at T runs next on the first hourly tick at or after T+24h.
                if (DateTime.Now.Subtract(_lastCleanupTime).Days >= 1)
                {
                    _lastCleanupTime = DateTime.Now;
                    
                    // Cleanup runs on a worker thread so that file system scanning does not block
                    // the UI. The worker has no completion handler, and any error stays inside
                    // CleanupBoxRecycleBinFolder.
                    BackgroundWorker cleanupWorker = new BackgroundWorker();
                    cleanupWorker.DoWork += new DoWorkEventHandler (cleanupWorker_DoWork);
                    cleanupWorker.RunWorkerAsync();
                }
            }
            finally
            {
                // 3600000 ms is one hour, replacing the 10-minute first interval.
                _cleanupTimer.Interval = 3600000;
                _cleanupTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread pool thread.
        /// </summary>
        private void cleanupWorker_DoWork (object sender, DoWorkEventArgs e)
        {
            CleanupBoxRecycleBinFolder();
        }

        /// <summary>
        /// Only logs; Suspend and Resume each get an extra log line, and any other mode gets just
        /// the first line.
        /// </summary>
        private void SystemEvents_PowerModeChanged (object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            LogInfoEntry("POWERMODE CHANGE: Changing to power mode: " + e.Mode.ToString());

            // Returning here keeps the Suspend case from reaching the Resume test.
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                LogInfoEntry("suspending....");

                return;
            }

            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                LogInfoEntry("resuming....");
            }
        }
    }
}
