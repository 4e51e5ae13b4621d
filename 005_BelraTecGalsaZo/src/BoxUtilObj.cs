/*
 * Gathers the static helpers that the sync client's parts share. Exceptions are logged through a
 * BoxLogger and, under one lock, counted into a map of reports. LoadExceptionReports and
 * SaveExceptionReports move that map to and from an XML file in the app data folder, and
 * SendExceptionReports posts it to s_strErrorReportURL. The app registry helpers build each key as
 * Software\<appName>, optionally followed by \<subKey>, under HKCU or HKLM. The last user's
 * registry and folder paths come from the UserInfo file named in the app's config, and most of
 * them give an empty string or null when there is no user. The sync folder rules, the proxy lookup
 * and the web setup build on those paths and on the user agent that Initialize sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace BelraTec.GalsaZo
{
    /// <summary>
    /// Shared helpers of every part: logging and error reports, the registry and folder layout
    /// (HKCU\Software\&lt;app&gt;, &lt;AppData&gt;\BelraTec), the last logged-in user and the
    /// rules for items of the sync folder.
    /// </summary>
    public static class BoxUtilObj
    {
        #region Public static members

        // Application name shown in message boxes and sent to WinHttp
        public static string s_strBelraTecAppName = Constants.ctDesktopSyncAppDisplayName;

        // User agent of every web request
        public static string s_DefaultBoxUserAgent = Constants.ctDesktopSyncAppDisplayName;

        // Copy/move limits of the copy hook: files of the whole sync tree, and files of one
        // copy/move above which the tree is counted as well
        public static int s_iDefaultMaxTreeFileCountForSync = 40000;
        public static int s_iDefaultMaxFileCountForSync = 10000;

        // Largest file to sync, set from the user's configuration after login
        public static Int64 s_lDefaultMaxFileSizeForSync = (Int64)5 * 1024 * 1024 * 1024;

        // Where the queued exception reports are posted (the engine's box_report_error_url)
        public static string s_strErrorReportURL = null;

        #endregion

        #region Private members

        /// <summary>
        /// Base name of the sync folder; GetSyncFolderPath appends the user's suffix, so a suffix
        /// of "2" gives "My Box Files2" and an empty or null suffix gives the name alone.
        /// </summary>
        private const string ctDefaultMyBoxFilesFolderName = "My Box Files";
        private const string ctSyncFolderTransactionsFileName = "SyncFolderTransactions.txt";
        /// <summary>
        /// Kept in the app data folder named by the AppDataBelraTecFolderName setting; holds the
        /// whole report map as one XML array.
        /// </summary>
        private const string ctExceptionReportsFileName = "ExceptionReports.xml";
        /// <summary>
        /// Subkey under the desktop sync app's key whose UserInfoXml value holds the registry copy
        /// of the last user's info XML.
        /// </summary>
        private const string ctLastLoggedInUserInfoRegKeyName = "LastLoggedInUserInfoKey";

        // A report of the same message is posted at most once an hour
        private static readonly TimeSpan ctExceptionReportInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// Set only after Initialize builds the user agent without throwing, so a failed attempt is
        /// retried on the next call.
        /// </summary>
        private static bool s_bInitialized = false;
        /// <summary>
        /// Guards s_mapExceptionReports and the count and send time of each report in it, which
        /// logging, loading, saving and sending all touch.
        /// </summary>
        private static object s_lockExceptionReports = new object();
        /// <summary>
        /// Keyed by the report message with every line end made "\n", so a report loaded from XML
        /// and one logged in this run for the same text share one entry.
        /// </summary>
        private static Dictionary<string, BoxErrorReportData> s_mapExceptionReports = new Dictionary<string, BoxErrorReportData>();

        /// <summary>
        /// SetLastError keeps errno so that Marshal.GetLastWin32Error can read it after a failed
        /// call.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        /// <summary>
        /// Frees a descriptor that OpenFolderForRead handed out as an IntPtr.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        #endregion

        #region Logging and reports

        /// <summary>
        /// Sets the user agent once; called by every BoxLogger, so it never throws and never
        /// creates a logger.
        /// </summary>
        public static void Initialize()
        {
            // Once the agent is built, later calls return at once.
            if (s_bInitialized)
            {
                return;
            }
            try
            {
                // GetEntryAssembly returns null when the process was started from unmanaged code,
                // so this assembly's version is used instead.
                Assembly entryAssembly = Assembly.GetEntryAssembly() ?? typeof(BoxUtilObj).Assembly;
                // Gives the display name, a slash, the version and the OS description in
                // parentheses; requests set up through SetupWebRequestSettings or
                // SetupWebClientSettings send it.
                s_DefaultBoxUserAgent = string.Format("{0}/{1} ({2})", Constants.ctDesktopSyncAppDisplayName,
                    entryAssembly.GetName().Version, Environment.OSVersion);
                s_bInitialized = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// A null logger makes this a no-op, so callers without a logger need no check of their
        /// own.
        /// </summary>
        public static void LogInfoEntry(BoxLogger logger, string logData)
        {
            if (logger != null)
            {
                logger.LogInfoEntry(logData);
            }
        }

        /// <summary>
        /// Logs the exception; unless bOnlyLog, also queues it for the hourly error report, one
        /// record per message that counts how often it happened.
        /// </summary>
        public static void LogAndReportException(BoxLogger logger, Exception ex, string callerPrefix, string userInfo,
            Assembly assembly, string additionalInfo = "", bool bOnlyLog = false)
        {
            try
            {
                // The first line holds the caller prefix, the message, the extra info, the
                // assembly name and version in brackets and the user info; the stack trace follows
                // on the next lines. A null ex or assembly makes this throw, and the catch drops
                // the whole call.
                string message = string.Format("{0}{1} {2} [{3} {4}] {5}\r\n{6}", callerPrefix, ex.Message, additionalInfo,
                    assembly.GetName().Name, assembly.GetName().Version, userInfo, ex.StackTrace);
                if (logger != null)
                {
                    logger.LogErrorEntry(message);
                }
                // With bOnlyLog the exception reaches the log but never the report map, so it is
                // never posted.
                if (!bOnlyLog)
                {
                    // Keyed by the text as LoadExceptionReports reads it back (XML reads each line end as "\n")
                    string key = message.Replace("\r\n", "\n").Replace('\r', '\n');
                    lock (s_lockExceptionReports)
                    {
                        BoxErrorReportData report;
                        // On the first sighting a record is made with count 0 and then raised to
                        // 1; a repeat only raises the count and keeps the message text stored
                        // first.
                        if (!s_mapExceptionReports.TryGetValue(key, out report))
                        {
                            report = new BoxErrorReportData();
                            // The stored text keeps its original "\r\n" line ends; only the key is
                            // normalized.
                            report.m_strErrorMessage = message;
                            s_mapExceptionReports[key] = report;
                        }
                        report.m_longErrorCount++;
                    }
                }
            }
            catch
            {
            }
        }

        private static string GetExceptionReportsFilePath()
        {
            // The app data folder comes from the config, so each call to this path reads a
            // setting.
            return Path.Combine(GetBelraTecAppDataFolderPath(), ctExceptionReportsFileName);
        }

        public static void LoadExceptionReports()
        {
            string filePath = GetExceptionReportsFilePath();
            // With no file yet there is nothing to merge, and the map is left as it is.
            if (!File.Exists(filePath))
            {
                return;
            }
            using (FileStream fs = File.OpenRead(filePath))
            {
                // A malformed file throws out of this method; nothing here catches it.
                var reports = (BoxErrorReportData[])new XmlSerializer(typeof(BoxErrorReportData[])).Deserialize(fs);
                lock (s_lockExceptionReports)
                {
                    foreach (BoxErrorReportData report in reports)
                    {
                        // A loaded report replaces any entry with the same text, so loading after
                        // this run has already counted an error drops that count; loading first
                        // and logging after keeps both.
                        s_mapExceptionReports[report.m_strErrorMessage] = report;
                    }
                }
            }
        }

        public static void SaveExceptionReports()
        {
            BoxErrorReportData[] reports;
            lock (s_lockExceptionReports)
            {
                // The values are copied under the lock so that serialization and file I/O run
                // without holding it.
                reports = new List<BoxErrorReportData>(s_mapExceptionReports.Values).ToArray();
            }
            // Lets the first save work before the app data folder exists; File.Create then
            // truncates any older file.
            Directory.CreateDirectory(GetBelraTecAppDataFolderPath());
            using (FileStream fs = File.Create(GetExceptionReportsFilePath()))
            {
                new XmlSerializer(typeof(BoxErrorReportData[])).Serialize(fs, reports);
            }
        }

        /// <summary>
        /// Posts each report whose last sending is an hour or more ago and that happened since;
        /// only a reply of "done" counts as sent.
        /// </summary>
        public static void SendExceptionReports()
        {
            // Until a report URL is set, nothing is sent and every count stays as it is.
            if (string.IsNullOrEmpty(s_strErrorReportURL))
            {
                return;
            }
            List<BoxErrorReportData> dueReports = new List<BoxErrorReportData>();
            lock (s_lockExceptionReports)
            {
                foreach (BoxErrorReportData report in s_mapExceptionReports.Values)
                {
                    // Due means counted at least once since the last send and last sent an hour or
                    // more ago. A report never sent has time 0, the start of the file-time epoch,
                    // so it is due at once. Example: one sent 50 minutes ago with count 3 waits;
                    // at 60 minutes it is posted.
                    if (report.m_longErrorCount > 0 &&
                        DateTime.FromFileTimeUtc(report.m_lastTimeErrorReportSent) + ctExceptionReportInterval <= DateTime.UtcNow)
                    {
                        dueReports.Add(report);
                    }
                }
            }
            // Posting runs outside the lock, so a slow server does not hold up logging.
            foreach (BoxErrorReportData report in dueReports)
            {
                string result = "";
                try
                {
                    // Each report gets a new client, set up with the user agent and the proxy for
                    // the report URL.
                    BoxWebClient client = new BoxWebClient();
                    SetupWebClientSettings(client, s_strErrorReportURL);
                    // The body is a banner line, then "Count: N", then the full message with its
                    // stack trace.
                    result = client.UploadString(s_strErrorReportURL, "************EXCEPTION REPORT**********\r\nCount: " +
                        report.m_longErrorCount + "\r\n" + report.m_strErrorMessage);
                }
                catch
                {
                }
                // A failed post leaves result empty, so the report keeps its count and is tried
                // again on the next call. The reply is lowered first, so "Done" or "DONE" also
                // counts.
                if (result.ToLower() == "done")
                {
                    lock (s_lockExceptionReports)
                    {
                        // Zeroing the count keeps the report from being due until the error
                        // happens again.
                        report.m_longErrorCount = 0;
                        // ToFileTimeUtc converts the local time to UTC, which matches the UtcNow
                        // comparison in the due check.
                        report.m_lastTimeErrorReportSent = DateTime.Now.ToFileTimeUtc();
                    }
                }
            }
        }

        #endregion

        #region Registry

        /// <summary>
        /// Example: ("BelraTec", "LockedItems") gives Software\BelraTec\LockedItems, and an empty
        /// subKey gives Software\BelraTec.
        /// </summary>
        private static string GetBoxAppRegistryKeyPath(string appName, string subKey)
        {
            string keyPath = @"Software\" + appName;
            if (!string.IsNullOrEmpty(subKey))
            {
                keyPath += @"\" + subKey;
            }
            return keyPath;
        }

        /// <summary>
        /// Creates the key, or opens it if it exists; the caller owns the returned key and must
        /// dispose it.
        /// </summary>
        public static RegistryKey CreateBoxAppUserRegistryKey(string appName)
        {
            return Registry.CurrentUser.CreateSubKey(GetBoxAppRegistryKeyPath(appName, ""));
        }

        public static int GetBoxUserRegistryDWORD(string appName, string subKey, string valueName, int defaultValue)
        {
            return GetRegistryDWORD(Registry.CurrentUser, GetBoxAppRegistryKeyPath(appName, subKey), valueName, defaultValue);
        }

        public static void SetBoxUserRegistryDWORD(string appName, string subKey, string valueName, int value)
        {
            // CreateSubKey makes any missing keys on the path, so the key need not exist before
            // the write.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetBoxAppRegistryKeyPath(appName, subKey)))
            {
                key.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Writes under HKLM, which needs the right to write there; a failure throws to the caller.
        /// </summary>
        public static void SetBoxMachineRegistryDWORD(string appName, string subKey, string valueName, int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(GetBoxAppRegistryKeyPath(appName, subKey)))
            {
                key.SetValue(valueName, value, RegistryValueKind.DWord);
            }
        }

        public static string GetBoxUserRegistryString(string appName, string subKey, string valueName, string defaultValue)
        {
            return GetRegistrySubKeyValueString(Registry.CurrentUser, GetBoxAppRegistryKeyPath(appName, subKey), valueName, defaultValue);
        }

        public static void SetBoxUserRegistryString(string appName, string subKey, string valueName, string value)
        {
            SetRegistrySubKeyValueString(Registry.CurrentUser, GetBoxAppRegistryKeyPath(appName, subKey), valueName, value);
        }

        public static string GetBoxMachineRegistryString(string appName, string subKey, string valueName, string defaultValue)
        {
            return GetRegistrySubKeyValueString(Registry.LocalMachine, GetBoxAppRegistryKeyPath(appName, subKey), valueName, defaultValue);
        }

        /// <summary>
        /// A key that does not exist is no error.
        /// </summary>
        public static void DeleteBoxUserRegistryKeySubTree(string appName, string subKey)
        {
            Registry.CurrentUser.DeleteSubKeyTree(GetBoxAppRegistryKeyPath(appName, subKey), false);
        }

        private static int GetRegistryDWORD(RegistryKey rootKey, string subKey, string valueName, int defaultValue)
        {
            using (RegistryKey key = rootKey.OpenSubKey(subKey))
            {
                object value = (key == null) ? null : key.GetValue(valueName);
                // A missing key or value, or a value stored as another kind such as a string,
                // gives defaultValue.
                return (value is int) ? (int)value : defaultValue;
            }
        }

        public static string GetRegistrySubKeyValueString(RegistryKey rootKey, string subKey, string valueName, string defaultValue)
        {
            using (RegistryKey key = rootKey.OpenSubKey(subKey))
            {
                object value = (key == null) ? null : key.GetValue(valueName);
                // Any stored kind is turned into text, so a DWORD of 1 reads as "1"; only a
                // missing key or value gives defaultValue.
                return (value == null) ? defaultValue : value.ToString();
            }
        }

        public static void SetRegistrySubKeyValueString(RegistryKey rootKey, string subKey, string valueName, string value)
        {
            using (RegistryKey key = rootKey.CreateSubKey(subKey))
            {
                // Always stores a string, replacing a value of another kind under the same name.
                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// True when the default string of the key and, with bRecurse, of every key below it is
        /// one of the two values; a missing key does not match.
        /// </summary>
        public static bool DoesUserRegistrySubTreeDefaultStringsMatch(string appName, string subKey, string value1, string value2, bool bRecurse)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetBoxAppRegistryKeyPath(appName, subKey)))
            {
                // The short-circuit keeps a null key from reaching the recursive check.
                return key != null && DoesRegistryKeyDefaultStringsMatch(key, value1, value2, bRecurse);
            }
        }

        private static bool DoesRegistryKeyDefaultStringsMatch(RegistryKey key, string value1, string value2, bool bRecurse)
        {
            // An unset default value reads as "", so it matches when either value is "". A
            // non-string default reads as null and matches only a null value.
            string value = key.GetValue("", "") as string;
            if (value != value1 && value != value2)
            {
                return false;
            }
            if (bRecurse)
            {
                // The walk is depth first, and the first subkey that does not match ends the whole
                // check with false.
                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                    {
                        if (!DoesRegistryKeyDefaultStringsMatch(subKey, value1, value2, true))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the program's registry values and the last user's data keys into
        /// RegistryDump.txt in the given folder.
        /// </summary>
        public static void DumpRegistryKeysForLastLoggedInUser(string folderPath)
        {
            // The false argument overwrites any earlier dump rather than appending to it.
            using (StreamWriter writer = new StreamWriter(Path.Combine(folderPath, "RegistryDump.txt"), false))
            {
                // The first dump covers the whole key of the app named by ctRalleLinNewAppName.
                DumpRegistryKey(writer, Registry.CurrentUser, GetBoxAppRegistryKeyPath(Constants.ctRalleLinNewAppName, ""));
                // With no last user the subkey is empty, so this dumps the whole desktop sync app
                // key instead of one user's data key.
                DumpRegistryKey(writer, Registry.CurrentUser, GetBoxAppRegistryKeyPath(Constants.ctDesktopSyncAppName, GetUserDataRegistryPathOfLastLoggedInUser()));
            }
        }

        private static void DumpRegistryKey(StreamWriter writer, RegistryKey rootKey, string subKey)
        {
            using (RegistryKey key = rootKey.OpenSubKey(subKey))
            {
                // A missing key writes nothing, not even its header.
                if (key == null)
                {
                    return;
                }
                // Each key is written as its full name in brackets, then one "name"=value line per
                // value (the default value shows as ""), then each subkey in the same way.
                writer.WriteLine("[" + key.Name + "]");
                foreach (string valueName in key.GetValueNames())
                {
                    writer.WriteLine("\"" + valueName + "\"=" + key.GetValue(valueName));
                }
                foreach (string subKeyName in key.GetSubKeyNames())
                {
                    // This key is passed as the root, so each subkey opens relative to it and is
                    // closed by its own using.
                    DumpRegistryKey(writer, key, subKeyName);
                }
            }
        }

        #endregion

        #region Paths and the last logged-in user

        private static string GetInstallFolderPath()
        {
            // The folder of this assembly's file serves as the install folder.
            return Path.GetDirectoryName(typeof(BoxUtilObj).Assembly.Location);
        }

        public static string GetBoxAppConfigPath(string appName)
        {
            // Example: an app name X gives <install folder>\X.exe.config.
            return Path.Combine(GetInstallFolderPath(), appName + ".exe.config");
        }

        /// <summary>
        /// %ProgramFiles% where it is set, else the folder that holds the install folder.
        /// </summary>
        public static string GetProgramFilesFolder()
        {
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            return string.IsNullOrEmpty(programFiles) ? Path.GetDirectoryName(GetInstallFolderPath()) : programFiles;
        }

        public static string GetAppDataFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        public static string GetLocalAppDataFolderPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        private static string GetAppSetting(string key)
        {
            // Each lookup makes a new config manager over the config file of the app named by
            // ctRalleLinNewAppName.
            return BoxConfigManager.CreateBoxConfigManager(GetBoxAppConfigPath(Constants.ctRalleLinNewAppName)).AppSettings[key];
        }

        private static string GetBelraTecAppDataFolderPath()
        {
            // The exception report file, the user info file and each user's data folder all sit in
            // this folder.
            return Path.Combine(GetAppDataFolderPath(), GetAppSetting("AppDataBelraTecFolderName"));
        }

        /// <summary>
        /// Creates an empty file in the temp folder and returns its path.
        /// </summary>
        public static string GetTempFileName(string prefix)
        {
            // The "N" format gives 32 hex digits with no dashes, so the prefix "up" yields "up",
            // 32 hex digits and ".tmp".
            string tempFilePath = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + ".tmp");
            // Creating the file at once claims the name; Close releases the handle so that callers
            // can open the file.
            File.Create(tempFilePath).Close();
            return tempFilePath;
        }

        /// <summary>
        /// The last logged-in user's info file, or an empty string when there is none.
        /// </summary>
        public static string GetLastLoggedInUserInfoFilePath()
        {
            try
            {
                // Any failure, including a missing config setting that makes Path.Combine throw,
                // is reported as no user rather than as an exception.
                string filePath = Path.Combine(GetBelraTecAppDataFolderPath(), GetAppSetting("UserInfoFileName"));
                return File.Exists(filePath) ? filePath : "";
            }
            catch
            {
                return "";
            }
        }

        public static UserInfo GetUserInfoOfLastLoggedInUser()
        {
            return GetUserInfoOfLastLoggedInUser(false);
        }

        private static UserInfo GetUserInfoOfLastLoggedInUser(bool bDebugLog)
        {
            string filePath = GetLastLoggedInUserInfoFilePath();
            if (filePath == "")
            {
                return null;
            }
            try
            {
                // Any exception from the constructor also counts as no user, so callers only check
                // for null.
                return new UserInfo(filePath, bDebugLog);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The registry copy of the last user's info XML.
        /// </summary>
        public static string GetUserInfoXmlStringOfLastLoggedInUser()
        {
            // Reads the registry copy rather than the info file; an empty string means none is
            // stored.
            return GetBoxUserRegistryString(Constants.ctDesktopSyncAppName, ctLastLoggedInUserInfoRegKeyName, "UserInfoXml", "");
        }

        public static string GetUserEmailOfLastLoggedInUser()
        {
            UserInfo userInfo = GetUserInfoOfLastLoggedInUser();
            return (userInfo == null) ? "" : userInfo.Email;
        }

        public static string GetRootSyncFolderLocationOfLastLoggedInUser()
        {
            UserInfo userInfo = GetUserInfoOfLastLoggedInUser();
            return (userInfo == null) ? "" : userInfo.RootSyncFolderLocation;
        }

        public static string GetUserSuffixOfLastLoggedInUser()
        {
            UserInfo userInfo = GetUserInfoOfLastLoggedInUser();
            // Unlike the email and the root, no user gives null here, not an empty string.
            return (userInfo == null) ? null : userInfo.UserInfoSuffix;
        }

        public static string GetDefaultMyBoxFileFolderName()
        {
            return ctDefaultMyBoxFilesFolderName;
        }

        private static string GetSyncFolderPath(UserInfo userInfo)
        {
            // Example: root R and suffix "2" give R\My Box Files2; no user gives "" so that
            // callers can test for it.
            return (userInfo == null) ? "" : Path.Combine(userInfo.RootSyncFolderLocation, ctDefaultMyBoxFilesFolderName + userInfo.UserInfoSuffix);
        }

        public static string GetSyncFolderPathOfLastLoggedInUser()
        {
            return GetSyncFolderPath(GetUserInfoOfLastLoggedInUser());
        }

        public static string GetSyncFolderTransactionsFilePathOfLastLoggedInUser(BoxLogger logger)
        {
            // The last user's folder is named by email and is empty when no user info can be read.
            string userDataFolderPath = GetUserDataFolderPathOfLastSyncedUser();
            if (userDataFolderPath == "")
            {
                LogInfoEntry(logger, "BoxUtilObj::GetSyncFolderTransactionsFilePathOfLastLoggedInUser: no last logged in user");
                return "";
            }
            return Path.Combine(userDataFolderPath, ctSyncFolderTransactionsFileName);
        }

        /// <summary>
        /// The last user's data key below HKCU\Software\BelraTec, or an empty string when there is
        /// no user.
        /// </summary>
        public static string GetUserDataRegistryPathOfLastLoggedInUser()
        {
            string email = GetUserEmailOfLastLoggedInUser();
            return (email == "") ? "" : "UserData(" + email + ")";
        }

        public static string GetLastSyncTreeRegistryPathOfLastLoggedInUser()
        {
            string userDataRegistryPath = GetUserDataRegistryPathOfLastLoggedInUser();
            // Returning "" rather than "\LastSyncTree" lets callers test for no user before they
            // use the path.
            return (userDataRegistryPath == "") ? "" : userDataRegistryPath + @"\LastSyncTree";
        }

        public static string GetCollabsTreeRegistryPathOfLastLoggedInUser()
        {
            string userDataRegistryPath = GetUserDataRegistryPathOfLastLoggedInUser();
            // Follows the same rule as the LastSyncTree path.
            return (userDataRegistryPath == "") ? "" : userDataRegistryPath + @"\Collabs";
        }

        public static string GetUserDataFolderPathOfSpecificUser(string email)
        {
            // The email is used unchanged as the folder name directly under the app data folder.
            return Path.Combine(GetBelraTecAppDataFolderPath(), email);
        }

        public static string GetUserDataFolderPathOfLastSyncedUser()
        {
            string email = GetUserEmailOfLastLoggedInUser();
            return (email == "") ? "" : GetUserDataFolderPathOfSpecificUser(email);
        }

        #endregion

        #region Sync folder rules

        /// <summary>
        /// The part of the path below the last user's sync folder, starting with the separator;
        /// empty for the sync folder itself or a path outside it.
        /// </summary>
        public static string GetRelativePath(string fullPath)
        {
            // A trailing separator on the sync folder is dropped so that both forms compare alike.
            string syncFolderPath = GetSyncFolderPathOfLastLoggedInUser().TrimEnd(Path.DirectorySeparatorChar);
            // A separator is appended to both sides, so a sibling such as My Box Files2 does not
            // match My Box Files while the folder itself still does. Example, with '\' as the
            // separator: S\Docs\Plan.docx under sync folder S gives \Docs\Plan.docx.
            if (syncFolderPath == "" || !(fullPath + Path.DirectorySeparatorChar).StartsWith(syncFolderPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            // The sync folder itself, with or without a trailing separator, leaves only separators
            // here and so gives "".
            return fullPath.Substring(syncFolderPath.Length).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Base64 of the relative path, with '/' made '_' so that it is one registry key name.
        /// </summary>
        public static string Base64EncodeRelativePath(string relativePath)
        {
            // Only '/' is changed, and '+' and '=' stay; because '_' is not in the Base64
            // alphabet, the change can be undone. An empty path gives an empty result.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(relativePath)).Replace('/', '_');
        }

        public static string Base64EncodeFullPath(string fullPath)
        {
            string relativePath = GetRelativePath(fullPath);
            // Paths outside the sync folder, and the folder itself, give "".
            return (relativePath == "") ? "" : Base64EncodeRelativePath(relativePath);
        }

        /// <summary>
        /// True only for an item inside the last user's sync folder whose name is not a temporary
        /// or system file.
        /// </summary>
        public static bool IsItemSyncable_Minimal(string itemPath, bool bDebugLog)
        {
            // Reads the user info on every call and passes bDebugLog to the UserInfo constructor.
            string syncFolderPath = GetSyncFolderPath(GetUserInfoOfLastLoggedInUser(bDebugLog));
            // Unlike GetRelativePath, only paths strictly below the sync folder pass; the folder
            // itself fails because it lacks the trailing separator.
            if (syncFolderPath == "" || string.IsNullOrEmpty(itemPath) ||
                !itemPath.StartsWith(syncFolderPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Trimming the trailing separator lets a folder path still yield its name, and lower
            // case makes the checks case-insensitive. Example: ~$Plan.docx, Plan.TMP and Thumbs.db
            // are rejected, and Plan.docx passes.
            string name = Path.GetFileName(itemPath.TrimEnd(Path.DirectorySeparatorChar)).ToLower();
            return !(name == "" || name.StartsWith("~$") || name.StartsWith(".~") || name.EndsWith(".tmp") ||
                     name == "desktop.ini" || name == "thumbs.db" || name == ".ds_store");
        }

        /// <summary>
        /// PDF and SNC2020 files are saved by delete and re-create, so their deletes are held back
        /// a while.
        /// </summary>
        public static bool PDF_SNC2020_delete_handling(string itemPath)
        {
            // The check is case-insensitive, so Report.PDF matches; a path with no extension gives
            // "" and returns false.
            string extension = Path.GetExtension(itemPath).ToLower();
            return extension == ".pdf" || extension == ".snc2020";
        }

        /// <summary>
        /// Counts the files below the folder and stops as soon as the count passes maxCount.
        /// </summary>
        public static bool IsFilesCountMoreThanMaxCount(DirectoryInfo folder, long maxCount, out long countedFiles)
        {
            // countedFiles is reset first, so it is 0 for a missing folder.
            countedFiles = 0;
            if (!folder.Exists)
            {
                return false;
            }
            // Files are enumerated lazily across all subfolders, so the walk stops once the limit
            // is passed. Example: maxCount 3 over 5 files returns true with countedFiles 4;
            // exactly 3 files returns false with countedFiles 3.
            foreach (string filePath in Directory.EnumerateFiles(folder.FullName, "*", SearchOption.AllDirectories))
            {
                if (++countedFiles > maxCount)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Files and shell

        /// <summary>
        /// A missing file is no error.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public static void MoveFile(string sourcePath, string destinationPath, bool bOverwrite)
        {
            // With bOverwrite the destination is deleted in a separate step before the move;
            // without it, File.Move throws when the destination exists.
            if (bOverwrite)
            {
                DeleteFile(destinationPath);
            }
            File.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// True when the file cannot be opened for exclusive read and write.
        /// </summary>
        public static bool IsFileLockedStrict(string filePath)
        {
            try
            {
                // FileShare.None fails if any other handle is open on the file, even a read-only
                // one, which is what makes this check strict.
                using (new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                // IOException also covers a missing file or folder (FileNotFoundException,
                // DirectoryNotFoundException), and File.Exists turns those into not locked.
                return File.Exists(filePath);
            }
            catch (UnauthorizedAccessException)
            {
                // Denied access, for example on a read-only file or on a folder path, counts as
                // locked.
                return true;
            }
        }

        /// <summary>
        /// Opens a read handle on the folder, IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr OpenFolderForRead(string folderPath)
        {
            try
            {
                // Flags 0 is O_RDONLY. open returns -1 on failure, which maps to IntPtr.Zero, and
                // a libc that cannot be loaded also ends in IntPtr.Zero through the catch.
                int fd = open(folderPath, 0);
                return (fd > 0) ? new IntPtr(fd) : IntPtr.Zero;
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        public static void CloseFile(IntPtr handle)
        {
            // The descriptor is recovered from the IntPtr, so the handle must come from
            // OpenFolderForRead.
            close(handle.ToInt32());
        }

        public static bool LongFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static bool LongDirectoryExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        public static void LongDeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        public static void LongDeleteDirectory(string folderPath, bool bRecursive)
        {
            // Without bRecursive the folder must be empty, or Directory.Delete throws.
            Directory.Delete(folderPath, bRecursive);
        }

        public static void LongCreateDirectory(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
        }

        public static string LongGetFolderFromFilePath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        public static void LongMoveFile(string sourcePath, string destinationPath)
        {
            // Throws if the destination exists; MoveFile offers the overwrite.
            File.Move(sourcePath, destinationPath);
        }

        /// <summary>
        /// Asks the shell to redraw the overlays; there is no shell here to ask.
        /// </summary>
        public static void RefreshExplorer()
        {
        }

        public static void RefreshExplorer(string itemPath)
        {
        }

        #endregion

        #region Time and web

        public static DateTime FromUnixTime(long unixTime)
        {
            // unixTime counts seconds since the Unix epoch in UTC, and the result is converted to
            // local time; example: 3600 gives one hour past the epoch, shown in the local zone.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime();
        }

        public static void SetupWebRequestSettings(WebRequest request)
        {
            // Only HTTP requests get the user agent; the proxy below applies to any kind of
            // request.
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.UserAgent = s_DefaultBoxUserAgent;
            }
            // An empty answer leaves the request's default proxy in place rather than forcing a
            // direct connection.
            string proxy = GetWebProxySettings2(request.RequestUri.ToString());
            if (proxy != "")
            {
                request.Proxy = new WebProxy(proxy);
            }
        }

        public static void SetupWebClientSettings(WebClient client, string url)
        {
            // The user agent is set on the client's headers before any upload or download through
            // it.
            client.Headers[HttpRequestHeader.UserAgent] = s_DefaultBoxUserAgent;
            string proxy = GetWebProxySettings2(url);
            if (proxy != "")
            {
                client.Proxy = new WebProxy(proxy);
            }
        }

        /// <summary>
        /// The user's proxy for the url ("host:port"), or an empty string to go direct.
        /// </summary>
        public static string GetWebProxySettings2(string url)
        {
            bool autoDetect;
            string autoConfigUrl, proxy, proxyBypass;
            int errorCode;
            // When the proxy configuration cannot be read, connections go direct.
            if (!WinINETProxyInfo.GetProxyConfig(out autoDetect, out autoConfigUrl, out proxy, out proxyBypass, out errorCode))
            {
                return "";
            }
            string dynamicProxy;
            // Auto-detect or a configuration script URL is tried first for this url. A proxy it
            // names replaces the static one, and an empty or failed answer keeps the static one.
            if ((autoDetect || !string.IsNullOrEmpty(autoConfigUrl)) &&
                WinINETProxyInfo.GetDynamicProxy(autoDetect, autoConfigUrl, url, out dynamicProxy, out errorCode) &&
                !string.IsNullOrEmpty(dynamicProxy))
            {
                proxy = dynamicProxy;
            }
            // With no proxy from either source, the connection is direct.
            if (string.IsNullOrEmpty(proxy))
            {
                return "";
            }
            Uri uri = new Uri(url);
            // "<local>" matches hosts with no dot, such as intranet. A leading '*' is dropped, so
            // "*.corp.example" matches files.corp.example, and any other entry is matched as a
            // host suffix.
            foreach (string bypass in (proxyBypass ?? "").Split(new char[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if ((bypass == "<local>" && !uri.Host.Contains(".")) || uri.Host.EndsWith(bypass.TrimStart('*'), StringComparison.OrdinalIgnoreCase))
                {
                    return "";
                }
            }
            // "http=host:port;https=host:port" names a proxy per scheme
            foreach (string schemeProxy in proxy.Split(';'))
            {
                // Example: "http=p1:80;https=p2:443" with an https url returns "p2:443".
                if (schemeProxy.StartsWith(uri.Scheme + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return schemeProxy.Substring(uri.Scheme.Length + 1);
                }
            }
            // A list of scheme entries that has none for this scheme means direct, as "http=p1:80"
            // does for an https url; a plain "host:port" applies to every scheme.
            return proxy.Contains("=") ? "" : proxy;
        }

        /// <summary>
        /// The trusted root certificates as PEM text.
        /// </summary>
        public static string ExportTrustedCARootCertficates()
        {
            StringBuilder pem = new StringBuilder();
            // Reads the machine-wide root store, not the current user's.
            X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    pem.Append("-----BEGIN CERTIFICATE-----\n");
                    // InsertLineBreaks wraps the Base64 text at 76 characters with "\r\n", which
                    // is changed to "\n" so that the whole text uses one line ending.
                    pem.Append(Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n"));
                    pem.Append("\n-----END CERTIFICATE-----\n");
                }
            }
            finally
            {
                // The store is closed even if the enumeration throws.
                store.Close();
            }
            // An empty store gives an empty string.
            return pem.ToString();
        }

        #endregion
    }
}
