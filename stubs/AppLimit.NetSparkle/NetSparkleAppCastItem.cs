// Stand-in for the AppLimit.NetSparkle update library: the appcast item, the configuration and
// the delegates and message types that the program (003) hands to Sparkle.
using System;
using System.Collections.Generic;

namespace AppLimit.NetSparkle
{
    /// <summary>
    /// Which message the program shows after a check: NoUpdate and NetworkError only after a
    /// forced check, ErrorInstalling whenever a chosen update cannot be downloaded.
    /// </summary>
    public enum AfterUpdateMessageBoxType
    {
        NoUpdate,
        NetworkError,
        ErrorInstalling
    }

    public delegate NetSparkleAppCastItem BestValidUpdateInAppcastDelegate(List<NetSparkleAppCastItem> appCastItems, NetSparkleConfiguration config);
    public delegate void CloseBeforeStartingUpdateDelegate();
    public delegate void AfterUpdateDisplayMessageBoxDelegate(AfterUpdateMessageBoxType afterUpdateMessageBoxType);

    /// <summary>
    /// One &lt;item&gt; of the appcast feed: its version and the URL of its installer.
    /// </summary>
    public class NetSparkleAppCastItem : IComparable<NetSparkleAppCastItem>
    {
        public string Version { get; set; }
        public string DownloadLink { get; set; }

        /// <summary>
        /// Compares by version number (System.Version), so 4.0.10 is above 4.0.9.
        /// </summary>
        public int CompareTo(NetSparkleAppCastItem other)
        {
            if (other == null || other.Version == null)
            {
                return Version == null ? 0 : 1;
            }
            if (Version == null)
            {
                return -1;
            }
            return new System.Version(Version).CompareTo(new System.Version(other.Version));
        }
    }

    /// <summary>
    /// What Sparkle knows about the running program.
    /// </summary>
    public class NetSparkleConfiguration
    {
        public string InstalledVersion { get; set; }
    }
}
