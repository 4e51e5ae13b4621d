using System;

namespace BelraTec.GalsaZo
{
    /// <summary>
    /// Data structure to collect error report and to do rate limiting
    /// </summary>
    public class BoxErrorReportData
    {
        public String m_strErrorMessage;
        public Int64 m_longErrorCount;
        public Int64 m_lastTimeErrorReportSent; // in FileTime

        public BoxErrorReportData()
        {
            m_strErrorMessage = "";
            m_longErrorCount = 0;
            // Stamped with the current UTC file time, so a new record counts as having just been
            // sent.
            m_lastTimeErrorReportSent = DateTime.Now.ToFileTimeUtc();
        }
    }
}
