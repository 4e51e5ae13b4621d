/*
 * Holds the part of the main form that declares shared static state, the upload rate table, and
 * small records used to hand work and callback arguments between threads. The delegate types at
 * the end give the signatures that the Python engine can call back through Python.NET, so each
 * parameter must use a type the runtime can bind. Some records bundle one callback's arguments
 * into one object. Others pair a work handler with its arguments or with a completion event for
 * code that must block until the engine finishes.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using BelraTec.GalsaZo;
using Python.Runtime;
using AppLimit.NetSparkle;
using System.Text;
using System.Collections.Concurrent;

namespace BelraTec.MainUI
{
    public partial class BelraTecForm: Form
    {
        #region Static Members

        /// <summary>
        /// Starts null and is shared by every instance because it is static.
        /// </summary>
        public static string s_strBelraTecAppDataFolderPath = null;
        public static string s_strBoxCompanyName = MessageStr.SYNC_BOX_COMPANY_NAME;
        public static string s_strBelraTecAppName = MessageStr.SYNC_RALLELIN_APP_NAME;
        public static string s_strBelraTecDatabasePath = "";
        private static SynchronizationContext formSynchronizationContext = null;
        /// <summary>
        /// Static initializers run in textual order, so this logger must be declared before
        /// m_threadedLogger. If the two were swapped, the wrapper would receive null.
        /// </summary>
        private static BoxLogger m_logger = BoxLogger.Initialize("RalleLin");
        /// <summary>
        /// Wraps the same logger instance created on the line above.
        /// </summary>
        private static BoxThreadedLogger m_threadedLogger = new BoxThreadedLogger(m_logger);

        /// <summary>
        /// Rates are in bytes per second, with KB as 1024 bytes: 500 KB/s is 500 × 1024 = 512000.
        /// Entries run from fastest to slowest. The array is static but not readonly, so its
        /// elements can still be changed.
        /// </summary>
        private static rateItem[] kRATES = new rateItem[]
        {
            new rateItem() { label = "500 KB/s", rate = 512000 },
            new rateItem() { label = "250 KB/s", rate = 256000 },
            new rateItem() { label = "100 KB/s", rate = 102400 },
            new rateItem() { label = "50 KB/s", rate = 51200 },
            new rateItem() { label = "25 KB/s", rate = 25600 },
            new rateItem() { label = "10 KB/s", rate = 10240 }
        };

        /// <summary>
        /// Explicit values 0 and 1 let the state be stored or compared as an int.
        /// </summary>
        private enum StartButtonState
        {
            kStart = 0,
            kStop = 1
        }

        /// <summary>
        /// Because this is a struct, reading an element out of kRATES gives a copy, and changing
        /// that copy leaves the table unchanged.
        /// </summary>
        private struct rateItem
        {
            public string label;
            public int rate;
        }

        #endregion Static Members

        #region Python.Net Structures

        /// <summary>
        /// Bundles the four arguments of PyStatusUpdateCallback, in the same order, so they can
        /// travel as a single object.
        /// </summary>
        private class PyStatusUpdateRec
        {
            public int statusCode;
            public string statusValues;
            public string description;
            public string shortDescription;

            public PyStatusUpdateRec(int statusCode, 
                                     string statusValues,
                                     string description,
                                     string shortDescription)
            {
                this.statusCode = statusCode;
                this.statusValues = statusValues;
                this.description = description;
                this.shortDescription = shortDescription;
            }
        }

        /// <summary>
        /// Carries the two arguments of PyFolderForRootFolderFilesCallback. fileNames is a single
        /// string, not a collection.
        /// </summary>
        private class PyFolderForRootFolderFilesRec
        {
            public string rootFolderPath;
            public string fileNames;

            public PyFolderForRootFolderFilesRec(string rootFolderPath,
                                                 string fileNames)
            {
                this.rootFolderPath = rootFolderPath;
                this.fileNames = fileNames;
            }
        }
        #endregion Python.Net Structures

        #region Member Functions

        /// <summary>
        /// Keeps a DoWorkEventHandler together with the DoWorkEventArgs it should receive, so both
        /// can be queued as one item and run later.
        /// </summary>
        private class SynchronizerWorkRec
        {
            public DoWorkEventHandler DoWorkProc;
            public DoWorkEventArgs DoWorkArgs;

            /// <summary>
            /// Constructor for Work Item
            /// </summary>
            public SynchronizerWorkRec(DoWorkEventHandler doWorkProc, DoWorkEventArgs doWorkArgs)
            {
                DoWorkProc = doWorkProc;
                DoWorkArgs = doWorkArgs;
            }
        }

        // All of these functions have the potential to block as they wait for the Sync Engine (Python) to complete. They need to run in their own thread.

        private class BlockingSynchronizerWorkRec
        {
            /// <summary>
            /// A ManualResetEvent stays signalled once set until it is reset, so every thread
            /// waiting on it is released when the work completes.
            /// </summary>
            public ManualResetEvent WorkCompleteEvent;
            /// <summary>
            /// The work to run; the event above signals when it has finished.
            /// </summary>
            public SynchronizerWorkRec WorkRec;

            /// <summary>
            /// Constructor for Work Item.
            /// </summary>
            public BlockingSynchronizerWorkRec(ManualResetEvent workCompleteEvent, SynchronizerWorkRec workRec)
            {
                WorkCompleteEvent = workCompleteEvent;
                WorkRec = workRec;
            }
        }

        // All of these functions can be executed asynchronously.
        private class FileOpsWorkRec
        {
            /// <summary>
            /// These defaults are always overwritten by the only constructor.
            /// </summary>
            public string FilePath = String.Empty;
            public IntPtr ParentWnd = IntPtr.Zero;

            /// <summary>
            /// Constructor for Work Item
            /// </summary>
            public FileOpsWorkRec(string filePath, IntPtr parentWnd)
            {
                FilePath = filePath;
                ParentWnd = parentWnd;
            }
        }

        /// <summary>
        /// Unlocking takes no parent window, so the base record is given IntPtr.Zero.
        /// </summary>
        private class UnlockFileWorkRec: FileOpsWorkRec
        {
            /// <summary>
            /// Constructor for Work Item
            /// </summary>
            public UnlockFileWorkRec(string filePath)
                :base(filePath, IntPtr.Zero)
            {
                
            }
        }

        /// <summary>
        /// Delegate shapes used to run single sign-on and message boxes through a Control's Invoke.
        /// </summary>
        delegate String SingleSignOnDelegate(String sSOAuthUrl, String ticketID, String login);
        delegate DialogResult ShowMessageDelegate(String messageStr,
                                                  String title,
                                                  MessageBoxButtons buttons,
                                                  MessageBoxIcon icon,
                                                  MessageBoxDefaultButton defaultButton);
        #endregion Member Functions

        #region Python Exposed Callback types
        // This interface provides the variable types that Python can call and pass in.
        // If Python makes a callback with types other than what is defined here, the Python.NET runtime will not find a method to bind it to when it makes the callback.  
        // Currently supported types passed in from Python are:
        //     int    -> int    (uint must be converted to int before returning)
        //     string -> string (unicode-> utf8 encoding, utf8 -> unicode decoding)
        //     bool   -> bool
        // On the Python side, you need to wrap the string using:
        //     clr.Convert(UnicodeStr, str)

        public delegate void PyLogMessageCallback(int loggingLevel, String logMessage);
        public delegate void PyProgressCallback(long count, long total);
        public delegate string PyGetOSSpecificsCallback(string settingName);
        public delegate string PyEncryptAuthTokenCallback(string email, string data);
        public delegate string PyDecryptAuthTokenCallback(string email, string data);
        public delegate void PyUserEventCallback(string user, int userID, string extraInfo);
        public delegate string PyDeskTopFolderDirectoryCallback();
        public delegate string PyMachineUniqueIdentifierCallback();

        /// <summary>
        /// The parameter order matches the PyStatusUpdateRec fields and constructor.
        /// </summary>
        public delegate void PyStatusUpdateCallback(int statusCode,
                                                    string statusValues,
                                                    string description,
                                                    string shortDescription);

        public delegate void PyFailedItemCallback(string name);
        public delegate string PyGetProxySettingsCallback(string url);
        public delegate void PyMigrateSpecificUserWithNewAuthTokenCallback(string login, string authToken);
        public delegate long PyGetProcessMemoryUsageCallback();
        /// <summary>
        /// The second argument is one string, matching PyFolderForRootFolderFilesRec.fileNames.
        /// </summary>
        public delegate string PyFolderForRootFolderFilesCallback(string rootFolderPath,
                                                                  string fileNames);

        public delegate bool PyIsItemHiddenCallback(string itemPath);
        public delegate bool PyIsItemLockedCallback(string itemPath);
        public delegate bool PyIsItemSystemCallback(string itemPath);
        
        public delegate void PySetFileAttributeCallback(string filePath, bool isSystem, bool isHidden);
        public delegate bool PyDeleteItemCallback(string itemPath);

		public delegate bool PyTwoWayMergeWarningCallback(string problemItemsPath);
        /// <summary>
        /// User and owner IDs arrive as int, following the int mapping listed above.
        /// </summary>
        public delegate void PyLockFileCallback(string filePath, int currentUserID, string relativePath, int fileOwnerID, int lockOwnerID);
        public delegate void PyUnlockFileCallback(string filePath);
        #endregion Python Exposed Callback types
    }
}
