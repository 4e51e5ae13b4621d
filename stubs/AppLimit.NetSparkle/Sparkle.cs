// Stand-in for the AppLimit.NetSparkle update library (no registry serves it), written from the
// calls the program (003) makes. A loop on a background thread reads the appcast feed (an RSS
// file at an http or file URL; see stubs/updates/static/sync/updates/windows/Win64.xml), lets
// the program pick the best item, downloads that item's installer to a temp folder, lets the
// program close and starts the installer. It shows no windows of its own: the program's
// delegates report the outcome. It logs to NetSparkle.log in the logs folder it is given.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace AppLimit.NetSparkle
{
    public class Sparkle
    {
        #region Members
        /// <summary>
        /// Namespace of the version attribute on an item's enclosure.
        /// </summary>
        private const string ctSparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly string m_strAppcastUrl;
        private readonly string m_strReferenceAssembly;
        private readonly BestValidUpdateInAppcastDelegate m_bestValidUpdateInAppcast;
        private readonly CloseBeforeStartingUpdateDelegate m_closeBeforeStartingUpdate;
        private readonly AfterUpdateDisplayMessageBoxDelegate m_afterUpdateDisplayMessageBox;
        private readonly string m_strLogFilePath;
        private readonly object m_logLock = new object();

        /// <summary>
        /// The program's UI thread as it was when Sparkle was made: the delegates touch the
        /// program's forms, so they run there. Null (no UI) means they run on the loop thread.
        /// </summary>
        private readonly SynchronizationContext m_uiContext;

        private readonly AutoResetEvent m_forceCheckEvent = new AutoResetEvent(false);
        private ManualResetEvent m_stopLoopEvent;
        private volatile bool m_bForceUpdateCheck;
        private DateTime m_dtLastCheck = DateTime.MinValue;
        #endregion

        /// <param name="referenceAssembly">File of the assembly whose version is the installed
        /// one; null means the running program (the entry assembly).</param>
        /// <param name="showDiagnostic">Accepted for the program's call; this stand-in has no
        /// diagnostic window.</param>
        public Sparkle(string appcastUrl, string referenceAssembly, bool showDiagnostic,
            BestValidUpdateInAppcastDelegate bestValidUpdateInAppcast,
            CloseBeforeStartingUpdateDelegate closeBeforeStartingUpdate,
            AfterUpdateDisplayMessageBoxDelegate afterUpdateDisplayMessageBox,
            string logsFolderPath)
        {
            m_strAppcastUrl = appcastUrl;
            m_strReferenceAssembly = referenceAssembly;
            m_bestValidUpdateInAppcast = bestValidUpdateInAppcast;
            m_closeBeforeStartingUpdate = closeBeforeStartingUpdate;
            m_afterUpdateDisplayMessageBox = afterUpdateDisplayMessageBox;
            m_strLogFilePath = String.IsNullOrEmpty(logsFolderPath) ? null : Path.Combine(logsFolderPath, "NetSparkle.log");
            m_uiContext = SynchronizationContext.Current;
        }

        #region Properties
        /// <summary>
        /// Images for update windows; kept for the program, this stand-in shows no windows.
        /// </summary>
        public Image ApplicationIcon { get; set; }
        public Icon ApplicationWindowIcon { get; set; }

        /// <summary>
        /// Setting it to true makes the running loop check now; only such a check reports NoUpdate
        /// and NetworkError (a failed download is always reported). It reads true until that
        /// check has begun.
        /// </summary>
        public bool ForceUpdateCheck
        {
            get { return m_bForceUpdateCheck; }
            set
            {
                m_bForceUpdateCheck = value;
                if (value)
                {
                    m_forceCheckEvent.Set();
                }
            }
        }
        #endregion

        #region Loop
        /// <summary>
        /// Starts the check loop on a background thread (a running loop is stopped first).
        /// doInitialCheck: check at once, unless the last check of this Sparkle is less than
        /// checkFrequency ago and forceInitialCheck is false. Then a check every checkFrequency.
        /// </summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck, TimeSpan checkFrequency)
        {
            StopLoop();
            ManualResetEvent stopLoopEvent = new ManualResetEvent(false);
            m_stopLoopEvent = stopLoopEvent;

            DateTime dtNextCheck = DateTime.Now + checkFrequency;
            if (doInitialCheck)
            {
                dtNextCheck = forceInitialCheck ? DateTime.Now : m_dtLastCheck + checkFrequency;
            }

            Thread loopThread = new Thread(() => RunLoop(stopLoopEvent, dtNextCheck, checkFrequency));
            loopThread.IsBackground = true;
            loopThread.Name = "NetSparkle loop";
            loopThread.Start();
            Log(String.Format("Loop started (initial check {0}, every {1})", doInitialCheck, checkFrequency));
        }

        /// <summary>
        /// Ends the loop. It does not wait for the thread: a check under way may be waiting for
        /// the caller's UI thread, and it ends after that check.
        /// </summary>
        public void StopLoop()
        {
            if (m_stopLoopEvent != null)
            {
                m_stopLoopEvent.Set();
                m_stopLoopEvent = null;
                Log("Loop stopped");
            }
        }

        private void RunLoop(ManualResetEvent stopLoopEvent, DateTime dtNextCheck, TimeSpan checkFrequency)
        {
            WaitHandle[] waitHandles = new WaitHandle[] { stopLoopEvent, m_forceCheckEvent };
            while (true)
            {
                TimeSpan wait = dtNextCheck - DateTime.Now;
                int index = WaitHandle.WaitAny(waitHandles, wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
                if (index == 0)
                {
                    return;
                }

                bool bForced = m_bForceUpdateCheck;
                m_bForceUpdateCheck = false;
                m_dtLastCheck = DateTime.Now;
                dtNextCheck = m_dtLastCheck + checkFrequency;
                try
                {
                    if (CheckForUpdate(bForced))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log("Check failed: " + e);
                }
            }
        }
        #endregion

        #region Check and update
        /// <summary>
        /// One check. Returns true when an installer has been started (the loop then ends).
        /// </summary>
        private bool CheckForUpdate(bool bForced)
        {
            Log(String.Format("Checking {0} (forced: {1})", m_strAppcastUrl, bForced));
            List<NetSparkleAppCastItem> items;
            try
            {
                items = ReadAppCast();
            }
            catch (Exception e)
            {
                Log("Unable to read the appcast: " + e.GetBaseException().Message);
                if (bForced)
                {
                    CallOnUiThread(() => m_afterUpdateDisplayMessageBox(AfterUpdateMessageBoxType.NetworkError));
                }
                return false;
            }

            NetSparkleConfiguration config = new NetSparkleConfiguration();
            config.InstalledVersion = GetInstalledVersion();
            NetSparkleAppCastItem best = m_bestValidUpdateInAppcast(items, config);
            NetSparkleAppCastItem installed = new NetSparkleAppCastItem();
            installed.Version = config.InstalledVersion;
            if (best == null || best.CompareTo(installed) <= 0)
            {
                Log(String.Format("{0} item(s), installed version {1} is up to date", items.Count, config.InstalledVersion));
                if (bForced)
                {
                    CallOnUiThread(() => m_afterUpdateDisplayMessageBox(AfterUpdateMessageBoxType.NoUpdate));
                }
                return false;
            }

            string strInstallerPath;
            try
            {
                Uri downloadUri = new Uri(new Uri(m_strAppcastUrl), best.DownloadLink);
                string strFolder = Path.Combine(Path.GetTempPath(), "NetSparkle_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(strFolder);
                strInstallerPath = Path.Combine(strFolder, Path.GetFileName(downloadUri.LocalPath));
                Log(String.Format("Downloading version {0} from {1} to {2}", best.Version, downloadUri, strInstallerPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(downloadUri, strInstallerPath);
                }
            }
            catch (Exception e)
            {
                Log("Unable to download the update: " + e.GetBaseException().Message);
                CallOnUiThread(() => m_afterUpdateDisplayMessageBox(AfterUpdateMessageBoxType.ErrorInstalling));
                return false;
            }

            // The program closes its main form now; this foreground thread keeps the process
            // alive until the installer has been started.
            Thread.CurrentThread.IsBackground = false;
            Log("Closing the program before starting the update");
            CallOnUiThread(() => m_closeBeforeStartingUpdate());
            Log("Starting " + strInstallerPath);
            Process.Start(strInstallerPath);
            return true;
        }

        /// <summary>
        /// Reads the feed: each RSS item with an &lt;enclosure url="..." sparkle:version="..."/&gt;
        /// becomes an item; the url may be relative to the feed's URL.
        /// </summary>
        private List<NetSparkleAppCastItem> ReadAppCast()
        {
            XmlDocument doc = new XmlDocument();
            using (WebClient client = new WebClient())
            {
                doc.LoadXml(client.DownloadString(new Uri(m_strAppcastUrl)));
            }

            List<NetSparkleAppCastItem> items = new List<NetSparkleAppCastItem>();
            foreach (XmlElement enclosure in doc.SelectNodes("//item/enclosure"))
            {
                NetSparkleAppCastItem item = new NetSparkleAppCastItem();
                item.Version = enclosure.GetAttribute("version", ctSparkleNamespace);
                item.DownloadLink = enclosure.GetAttribute("url");
                if (item.Version.Length > 0 && item.DownloadLink.Length > 0)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        private string GetInstalledVersion()
        {
            Assembly assembly = m_strReferenceAssembly != null ? Assembly.LoadFrom(m_strReferenceAssembly) : Assembly.GetEntryAssembly();
            return assembly != null ? assembly.GetName().Version.ToString() : "0.0.0.0";
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs a delegate of the program on its UI thread and waits for it.
        /// </summary>
        private void CallOnUiThread(Action action)
        {
            if (m_uiContext != null)
            {
                m_uiContext.Send(state => action(), null);
            }
            else
            {
                action();
            }
        }

        private void Log(string strMessage)
        {
            if (m_strLogFilePath == null)
            {
                return;
            }
            try
            {
                lock (m_logLock)
                {
                    File.AppendAllText(m_strLogFilePath, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, strMessage, Environment.NewLine));
                }
            }
            catch (Exception)
            {
                // Logging never stops an update check.
            }
        }
        #endregion
    }
}
