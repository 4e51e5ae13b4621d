/*
 * Writes per-application text log files and keeps one shared logger per module name. Initialize
 * returns a cached BoxLogger. Its constructor reads the "logSettings" section of the application's
 * configuration to choose the logs folder, how many days files are kept and the minimum level,
 * then prunes old files and refreshes a system-info file. Each LogEntry call filters by level and
 * builds a prefixed line. It then works out today's file name, which may trigger a cleanup pass,
 * and appends the line under a per-instance lock. Errors during setup or writing are caught and
 * not reported, and a failed setup leaves the logger silent.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Reflection;
using System.Threading;

using System.Globalization;

namespace BelraTec.GalsaZo
{
    /// <summary>
    /// Box logger
    /// </summary>
    public class BoxLogger
    {
        #region Private members 

        // Box configuration manager
        private BoxConfigManager m_objConfigManager;

        // Dictionary containing log-related configuration settings.
        private Dictionary<String, string> m_mapLogConfigs;

        // Current log logging level
        private LoggingLevels m_enumLogLevel = LoggingLevels.debug;

        // Application name 
        private string m_strAppName;

        // Log configuration file path
        private string m_strLogsConfigFilePathName;

        // Logs folder path
        private string m_strLogsFolderPath;

        // Logs files name prefix
        private string m_strLogsFileNamePrefix;

        // Logs rollover dats 
        private double m_doubleLogsRolloverDays;

        // Logs files cleanup time threshold 
        private DateTime m_tmLogsLastCleanupTime;

        // Current log file name 
        private string m_strLogsCurrentLogFileName;

        // Loggers by module name
        private static Dictionary<string, BoxLogger> s_mapBoxLoggers =
            new Dictionary<string, BoxLogger>();
        /// <summary>
        /// Guards s_mapBoxLoggers, so concurrent Initialize calls for one module share a single
        /// instance.
        /// </summary>
        private static object s_lockLoggerInitialize = new object();

        // Initialization flag
        private bool m_bInitialized = false;

        // The en-US culture gives the date and time strings, and so the daily file name, one
        // stable format without changing the culture of the thread that logs.
        private static readonly CultureInfo s_logCulture = new CultureInfo("en-US");

        #endregion Private members

        #region Private Defines

        // Log file entry lock object
        private object m_lockLogFileEntry = new object();

        #endregion

        #region Enumerations

        /// <summary>
        /// Enumeration for log levels
        /// </summary>
        public enum LoggingLevels
        {
            /// <summary>
            /// An entry is written only when its level is at least the logger's level. noLogs, the
            /// highest value, therefore filters out every other level when it is the logger's
            /// level.
            /// </summary>
            noLogs = 100,
            critical = 50,
            error = 40,
            warning = 30,
            info = 20,
            debug = 10,
            verbose = 5,

            // The names RalleLin uses for the same levels; Exception is logged at error level.
            CRITICAL = critical,
            /// <summary>
            /// These aliases share the numeric values above, so they compare and filter the same
            /// way. For a value with several names, the name ToString returns for the entry prefix
            /// is not fixed by the enum.
            /// </summary>
            Critical = critical,
            Exception = error,
            Error = error,
            Warning = warning,
            Info = info,
            Debug = debug,
            Verbose = verbose
        }

        #endregion 

        #region Public Static Member Functions

        /// <summary>
        /// Keys are lowercased, so "Sync" and "sync" get the same logger. Its app name, and so its
        /// config path and file prefix, comes from whichever casing was seen first. A null name
        /// throws from ToLower.
        /// </summary>
        public static BoxLogger Initialize(String moduleName)
        {
            // Runs on every call, before the lock is taken.
            BoxUtilObj.Initialize();

            BoxLogger boxLogger = null;
            lock (s_lockLoggerInitialize)
            {
                string key = moduleName.ToLower();
                if (s_mapBoxLoggers.ContainsKey(key))
                {
                    boxLogger = s_mapBoxLoggers[key];
                }
                else
                {
                    // The constructor runs inside the lock, so its configuration reading, cleanup
                    // and first entry finish before another thread can get any logger.
                    boxLogger = new BoxLogger(moduleName);
                    s_mapBoxLoggers[key] = boxLogger;
                }
            }

            return boxLogger;
        }

        /// <summary>
        /// Logs a formatted error entry to the logger of the running program.
        /// </summary>
        public static void ErrorFormat(string format, params object[] args)
        {
            // Uses the entry assembly's name as the module, so it shares the logger Initialize
            // returns for that program's name. The arguments are formatted in the current culture.
            Initialize(Assembly.GetEntryAssembly().GetName().Name).LogErrorEntry(String.Format(format, args));
        }

        #endregion Public Static Member Functions

        #region Constructor/Destructor
        /// <summary>
        /// Box logger
        /// </summary>
        /// <param name="strAppName"></param>
        internal BoxLogger(string strAppName)
        {
            InitializeLogging(strAppName);
        }

        /// Initialize logging configuration manager
        private void InitializeLogging(string strAppName)
        {
            try
            {
                // Set before the setup work, because CleanupLogFiles and LogEntry do nothing while
                // it is false. Any exception below resets it, and from then on every entry is
                // dropped.
                m_bInitialized = true;

                m_strAppName = strAppName;

                // BelraTec application configuration file
                m_strLogsConfigFilePathName = GetLogsConfigFilePathName();
                // A missing or unreadable configuration only leaves m_mapLogConfigs null. Each
                // settings method then falls back to its default.
                try
                {
                    m_objConfigManager = BoxConfigManager.CreateBoxConfigManager(m_strLogsConfigFilePathName);
                    // BelraTec log-related configuration settings
                    m_mapLogConfigs = m_objConfigManager.GetSection("logSettings");
                }
                catch (Exception /*ex*/)
                {
                }

                // Initialize logs location
                m_strLogsFolderPath = GetLogsFolderPath();
                m_doubleLogsRolloverDays = GetLogsRolloverDays();
                m_strLogsFileNamePrefix = GetLogsFileNamePrefix();

                // Initialize log file entry level
                LoggingLevel = GetLoggingLevelSetting();

                // Stamped before the forced cleanup, so the next unforced pass comes about 1.1
                // days later.
                m_tmLogsLastCleanupTime = DateTime.Now;

                // Cleanup log files
                CleanupLogFiles(true);

                // Example: a SystemInfo.txt last written 10 days ago plus 30 days lies 20 days
                // ahead, so it is kept. One written 31 days ago is rewritten.
                const int ctDaysBetweenSysInfoRegens=30;
                // Recomputes the folder path instead of reading m_strLogsFolderPath. With an empty
                // folder path, Path.Combine yields the bare name "SystemInfo.txt", relative to the
                // working directory.
                var sysInfoPath = Path.Combine(GetLogsFolderPath(), "SystemInfo.txt");
                bool bForceSysInfoRegen = false;
                if (!File.Exists(sysInfoPath))
                {
                    bForceSysInfoRegen = true;
                }
                else
                {
                    var fi = new FileInfo(sysInfoPath);
                    if (null != fi)
                    {
                        DateTime dtLastMod = fi.LastWriteTime;
                        // regenerate the system info file every ctDaysBetweenSysInfoRegens days
                        dtLastMod = dtLastMod.AddDays(ctDaysBetweenSysInfoRegens);
                        // if lastMod + ctDaysBetweenSysInfoRegens < now then force regen
                        if (dtLastMod < DateTime.Now)
                        {
                            bForceSysInfoRegen = true;
                        }
                    }
                }
                // if necessary then save the system info
                if (bForceSysInfoRegen)
                {
                    BoxSystemInfo.SaveSystemInfo(sysInfoPath); 
                }

                // Log an entry
                LogInfoEntry(BoxUtilObj.s_DefaultBoxUserAgent);
            }
            catch (Exception /*exception*/)
            {
                // From here on LogEntry returns at once and the log file path is empty.
                m_bInitialized = false;
            }
        }

        #endregion 

        #region RalleLin Logging Methods
        /// <summary>
        /// Make an entry in the RalleLin log file
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="logData"></param>
        /// <param name="bAddPrefix"></param>
        public void LogEntry(LoggingLevels logLevel, string logData,
            bool bAddPrefix =true)
        {
            // Stamps the entry with the time of the call.
            LogEntry(logLevel, logData, DateTime.Now, bAddPrefix);
        }

        /// <summary>
        /// Takes the time as a parameter, so an entry can carry a time other than when it is
        /// written.
        /// </summary>
        public void LogEntry(LoggingLevels logLevel, string logData,
            DateTime timeLogged, bool bAddPrefix = true)
        {
            // Entries below the current logging level are not written.
            if (!m_bInitialized || logLevel < m_enumLogLevel)
            {
                return;
            }
            // One lock per instance serializes this logger's writes, cleanup passes and level
            // changes. Loggers for other modules use their own locks.
            lock (m_lockLogFileEntry)
            {
                try
                {
                    // Without the prefix, the caller's text is written unchanged.
                    string entry = logData;
                    if (bAddPrefix)
                    {
                        logData = ThreadIDStr() + logData;
                        // en-US "T" gives a form like "3:05:09 PM". With Millisecond 42 the
                        // milliseconds go before the last space, giving "3:05:09.42 PM". They are
                        // not zero-padded, so 7 ms gives ".7".
                        string strTimeString = timeLogged.ToString("T", s_logCulture);
                        string strMillisecondString = "." + timeLogged.Millisecond;

                        // add the milliseconds
                        try
                        {
                            int nIndexOfAMPM = strTimeString.LastIndexOf(" ");
                            if (nIndexOfAMPM >= 0)
                            {
                                strTimeString = strTimeString.Insert(strTimeString.LastIndexOf(" "), strMillisecondString);
                            }
                            else
                            {
                                strTimeString = strTimeString + strMillisecondString;
                            }
                        }
                        catch
                        {
                            
                        }

                        // Example line: "[ERROR]:" then the en-US short date, ";3:05:09.42 PM;",
                        // then "{12} disk full" for managed thread 12.
                        entry = 
                            String.Format("[{0}]:{1};{2};{3}", 
                                logLevel.ToString().ToUpper(s_logCulture),
                                timeLogged.ToString("d", s_logCulture), strTimeString,
                                logData);

                    }

                    // Get log file path
                    string strLogFilePath = GetCurrentBelraTecSyncLogFilePath();

                    // Get log entry stream

                    using (StreamWriter logEntryStream = File.AppendText(strLogFilePath))
                    {
                        // Make the log entry
                        if (logEntryStream != null)
                        {
                            // File.AppendText creates the file when it does not exist, so each
                            // day's first entry starts a new file.
                            logEntryStream.WriteLine(entry);
                            logEntryStream.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // Write errors, such as a locked file or the empty path left by a failed
                    // setup, drop the entry without telling the caller.
                    return;
                }
            }
        }

        /// <summary>
        /// Each wrapper below adds the thread and time prefix and passes its fixed level to
        /// LogEntry.
        /// </summary>
        public void LogVerboseEntry(string logData)
        {
            LogEntry(LoggingLevels.verbose, logData, true);
        }

        public void LogDebugEntry(string logData)
        {
            LogEntry(LoggingLevels.debug, logData, true);
        }

        public void LogInfoEntry(string logData)
        {
            LogEntry(LoggingLevels.info, logData, true);
        }

        public void LogWarningEntry(string logData)
        {
            LogEntry(LoggingLevels.warning, logData, true);
        }

        public void LogErrorEntry(string logData)
        {
            LogEntry(LoggingLevels.error, logData, true);
        }

        public void LogCriticalEntry(string logData)
        {
            LogEntry(LoggingLevels.critical, logData, true);
        }
        #endregion

        #region Misc

        /// <summary>
        /// BelraTec log configuration file path
        /// </summary>
        /// <returns></returns>
        private string GetLogsConfigFilePathName()
        {
            // The configuration path is derived only from the app name, through BoxUtilObj.
            string boxAppConfigPathName = BoxUtilObj.GetBoxAppConfigPath(m_strAppName);
            return boxAppConfigPathName;
        }

        /// <summary>
        /// Get BelraTec log folder name
        /// </summary>
        /// <returns></returns>
        public string GetLogsFolderPath()
        {
            string logsFolderPath = "";
            
            // Get logs folder path setting string
            if (m_mapLogConfigs != null && m_mapLogConfigs.ContainsKey("LogsFolderPath"))
            {
                logsFolderPath = m_mapLogConfigs["LogsFolderPath"];
            }
            else
            {
                // Default used when the setting is absent, including when the configuration failed
                // to load.
                logsFolderPath =
                    Path.Combine(Path.Combine("%LOCALAPPDATA%", "RalleLin"), "Logs");
            }
            // Get environment variables 
            if (logsFolderPath != "")
            {
                // After expansion, %LOCALAPPDATA% remains only if that variable is not defined,
                // and the next block handles that case.
                logsFolderPath = Environment.ExpandEnvironmentVariables(logsFolderPath);
            }

            // Replace %LOCALAPPDATA% in the logs folder path
            if (logsFolderPath.Contains("%LOCALAPPDATA%"))
            {
                string strLocalAppData = string.Empty;
                strLocalAppData = BoxUtilObj.GetLocalAppDataFolderPath();
                if (string.IsNullOrEmpty(strLocalAppData))
                {
                    // Falls back to the roaming application data folder, then to an empty path if
                    // neither folder is known. An empty path makes folder creation in
                    // CleanupLogFiles throw, which it catches, and later writes are dropped.
                    strLocalAppData = BoxUtilObj.GetAppDataFolderPath();   
                }
                if (string.IsNullOrEmpty(strLocalAppData))
                {
                    logsFolderPath = "";
                }
                else
                {
                    logsFolderPath =
                        logsFolderPath.Replace(
                            "%LOCALAPPDATA%", strLocalAppData);
                }
            }

            return logsFolderPath;
        }

        /// <summary>
        /// Get logs files prefix
        /// </summary>
        /// <returns></returns>
        private string GetLogsFileNamePrefix()
        {
            string logsFileNamePrefix = "";

            // Log File Name Prefix
            logsFileNamePrefix = m_strAppName + "Log_";
            // Example: app name "Sync" gives "SyncLog_".
            return logsFileNamePrefix;
        }

        /// <summary>
        /// Get logs rollover days
        /// </summary>
        /// <returns></returns>
        private double GetLogsRolloverDays()
        {
            // The default is 7 days. A configured value is used only if it parses as a double in
            // the current culture and is at least 1, so "0.5" or "abc" keep 7.
            double logsRolloverDays = 7;

            // Get logs rollover days
            if (m_mapLogConfigs != null && m_mapLogConfigs.ContainsKey("LogsRolloverDays"))
            {
                string strLogRolloverDays = m_mapLogConfigs["LogsRolloverDays"];
                double logRolloverDays = 0;
                bool bResult =
                    double.TryParse(
                        strLogRolloverDays, out logRolloverDays);
                if (bResult && logRolloverDays >= 1.0)
                {
                    logsRolloverDays = logRolloverDays;
                }
            }

            return logsRolloverDays;
        }

        /// <summary>
        /// Get logging level setting
        /// </summary>
        /// <returns></returns>
        private LoggingLevels GetLoggingLevelSetting()
        {
            // Without a LoggingLevel setting the level becomes noLogs. Trace: the field starts at
            // debug, the setter sees noLogs and writes the change line, then the user-agent info
            // entry is filtered because 20 < 100.
            LoggingLevels loggingLevel = LoggingLevels.noLogs;

            // Get logging level
            if (m_mapLogConfigs != null)
            {
                if (m_mapLogConfigs.ContainsKey("LoggingLevel"))
                {
                    loggingLevel = GetLoggingLevelEnumFromString(m_mapLogConfigs["LoggingLevel"]);
                }
            }
            return loggingLevel;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other text, including "verbose", "Debug" or
        /// null, yields info.
        /// </summary>
        public static LoggingLevels GetLoggingLevelEnumFromString(String value)
        {
            // Converts a string into the logging level enumeration
            LoggingLevels enumLoggingLevel = LoggingLevels.info;
            if (value == "none")
            {
                enumLoggingLevel = LoggingLevels.noLogs;
            }
            else if (value == "critical")
            {
                enumLoggingLevel = LoggingLevels.critical;
            }
            else if (value == "error")
            {
                enumLoggingLevel = LoggingLevels.error;
            }
            else if (value == "warning")
            {
                enumLoggingLevel = LoggingLevels.warning;
            }
            else if (value == "info")
            {
                enumLoggingLevel = LoggingLevels.info;
            }
            else if (value == "debug")
            {
                enumLoggingLevel = LoggingLevels.debug;
            }
            return enumLoggingLevel;
        }

        /// <summary>
        /// verbose has no case, so it and any undefined value give an empty string. Aliases map
        /// like the names they share a value with.
        /// </summary>
        public static String GetLoggingLevelStringFromEnum(LoggingLevels value)
        {
            // Converts a enumeration value into a string
            string strLoggingLevel = string.Empty;
            switch (value)
            {
                case LoggingLevels.noLogs:
                    strLoggingLevel = "none";
                    break;

                case LoggingLevels.critical:
                    strLoggingLevel = "critical";
                    break;

                case LoggingLevels.error:
                    strLoggingLevel = "error";
                    break;

                case LoggingLevels.warning:
                    strLoggingLevel = "warning";
                    break;

                case LoggingLevels.info:
                    strLoggingLevel = "info";
                    break;

                case LoggingLevels.debug:
                    strLoggingLevel = "debug";
                    break;
            }

            return strLoggingLevel;
        }

        /// <summary>
        /// Cleanup log files that are older than the rollover days
        /// for BelraTec Sync application
        /// </summary>
        /// <param name="bForceCleanup"></param>
        private void CleanupLogFiles(bool bForceCleanup)
        {
            try
            {
                if (!m_bInitialized)
                {
                    return;
                }

                // Create logs folder
                if (!Directory.Exists(m_strLogsFolderPath))
                {
                    // A freshly created folder holds no old logs, so creating it counts as this
                    // cleanup.
                    Directory.CreateDirectory(m_strLogsFolderPath);
                    m_tmLogsLastCleanupTime = DateTime.Now;
                }
                else
                {
                    // Cleanup at most about once a day unless forced
                    DateTime tmTimeToCleanup = m_tmLogsLastCleanupTime.AddDays(1.1);
                    if (bForceCleanup ||
                        tmTimeToCleanup < DateTime.Now)
                    {
                        // Stamped before scanning, so a scan that throws partway is not retried
                        // until the next interval.
                        m_tmLogsLastCleanupTime = DateTime.Now;

                        // Cleanup log files that are older than the rollover days
                        string[] logFileNames =
                            Directory.GetFiles(m_strLogsFolderPath, "*.log");

                        // Every *.log file in the folder is checked, not only those with this
                        // logger's prefix.
                        foreach (var logFileName in logFileNames)
                        {
                            var fi = new FileInfo(logFileName);
                            if (null != fi)
                            {
                                DateTime tmLogsCreationTime = fi.LastWriteTime;
                                // Age is measured from the last write. With 7 days, a file last
                                // written 8 days ago is deleted. The rollover days are read again
                                // from the settings for each file.
                                tmLogsCreationTime = tmLogsCreationTime.AddDays(GetLogsRolloverDays());
                                if (tmLogsCreationTime < DateTime.Now)
                                {
                                    BoxUtilObj.DeleteFile(logFileName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Get RalleLin Current Log File Path
        /// </summary>
        /// <returns></returns>
        private string GetCurrentBelraTecSyncLogFilePath()
        {
            // The empty path makes File.AppendText throw, and LogEntry drops the entry.
            if (!m_bInitialized)
            {
                return "";
            }

            // Cleanup log files
            CleanupLogFiles(false);

            // Determine the log file name
            // The format is <prefix>_<version>_<date>.log
            string strDate, strLogFileName;
            // Computed on every entry, so when the date changes the following entries go to a new
            // daily file.
            DateTime dtm = DateTime.Now;
            strDate = dtm.ToString("d", s_logCulture);
            strDate = strDate.Replace("/", "_");
            // This is the version of the assembly holding the logger, not of the running program.
            var boxVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            m_strLogsCurrentLogFileName = m_strLogsFileNamePrefix + "_" + boxVer + "_" + strDate + ".log";
            // The folder and file name are joined with a backslash, not with Path.Combine.
            strLogFileName = m_strLogsFolderPath + @"\" + m_strLogsCurrentLogFileName;

            return strLogFileName;
        }

        // Thread ID
        private static string ThreadIDStr()
        {
            // Example: managed thread 12 gives "{12} ".
            return "{" + Thread.CurrentThread.ManagedThreadId + "} ";
        }


        #endregion 

        #region Properties

        public LoggingLevels LoggingLevel
        {
            get { return m_enumLogLevel; }
            set
            {
                // Setting the current level again writes nothing.
                if (m_enumLogLevel != value)
                {
                    // Written under the old level before the switch. noLogs is the highest value,
                    // so this line passes any filter.
                    LogEntry(LoggingLevels.noLogs, 
                        string.Format("Changing logging level from level: {0} to level: {1}", m_enumLogLevel, value),
                        true);
                    // The assignment waits for an entry that is being written. The filter check in
                    // LogEntry reads the field outside the lock.
                    lock (m_lockLogFileEntry)
                    {
                        m_enumLogLevel = value;
                    }
                }
            }
        }

        #endregion 
    }
}
