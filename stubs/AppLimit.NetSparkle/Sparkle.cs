// Stand-in for the AppLimit.NetSparkle update library: the update loop that 003 starts.
using System;
using System.Drawing;

namespace AppLimit.NetSparkle
{
    public class Sparkle
    {
        private readonly string m_strAppcastUrl;
        private readonly BestValidUpdateInAppcastDelegate m_bestValidUpdateInAppcast;
        private readonly CloseBeforeStartingUpdateDelegate m_closeBeforeStartingUpdate;
        private readonly AfterUpdateDisplayMessageBoxDelegate m_afterUpdateDisplayMessageBox;
        private readonly string m_strLogsFolder;

        public Sparkle(string appcastUrl, string referenceAssembly, bool showDiagnostic,
            BestValidUpdateInAppcastDelegate bestValidUpdateInAppcast,
            CloseBeforeStartingUpdateDelegate closeBeforeStartingUpdate,
            AfterUpdateDisplayMessageBoxDelegate afterUpdateDisplayMessageBox,
            string logsFolderPath)
        {
            m_strAppcastUrl = appcastUrl;
            m_bestValidUpdateInAppcast = bestValidUpdateInAppcast;
            m_closeBeforeStartingUpdate = closeBeforeStartingUpdate;
            m_afterUpdateDisplayMessageBox = afterUpdateDisplayMessageBox;
            m_strLogsFolder = logsFolderPath;
        }

        public Image ApplicationIcon { get; set; }
        public Icon ApplicationWindowIcon { get; set; }
        public bool ForceUpdateCheck { get; set; }

        public void StartLoop(bool doInitialCheck, bool forceInitialCheck, TimeSpan checkFrequency)
        {
        }

        public void StopLoop()
        {
        }
    }
}
