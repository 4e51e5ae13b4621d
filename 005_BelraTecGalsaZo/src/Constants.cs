namespace BelraTec.GalsaZo
{
    public class Constants
    {
        // Defines buffersize for the file system watcher buffer (64k - max for any platform)
        public const int ctFileSystemWatcherBufferSize = 65536;

        // This application name
        public const string ctDesktopSyncAppName = "BelraTec";

        // new app name
        public const string ctRalleLinNewAppName = "RalleLin";

        // This application display name
        public const string ctDesktopSyncAppDisplayName = "RalleLin";

        // Lock registry value names
        public const string ctLockRegValueName = "locked";
        /// <summary>
        /// Value names read or written under the locked items registry key.
        /// </summary>
        public const string ctFileOwnerIDRegValueName = "fileownerid";
        public const string ctLockOwnerIDRegValueName = "ownerid";
        public const string ctLockedItemsRegKeyName = "LockedItems";
    }
}
