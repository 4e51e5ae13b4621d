/*
 * Reads per-item sync, collaboration and lock state from the registry for the overlay classes.
 * Each lookup starts from a key path recorded for the last logged-in user. It appends the item's
 * full path, passed through BoxUtilObj.Base64EncodeFullPath, as a subkey name, and reads one value
 * under the "BelraTec" root. The overlay classes compare the SyncedStatus results against
 * NotSynced or Synced.
 */
using Microsoft.Win32;
using System.IO;
using BelraTec.GalsaZo;

namespace BelraTec.ShellExtensions.OverlayIcon
{
    public class Utils
    {
        public static SyncedStatus GetItemSyncStatus(string fullPath)
        {
            string lastSyncedTreeNode = BelraTec.GalsaZo.BoxUtilObj.GetLastSyncTreeRegistryPathOfLastLoggedInUser();
            // With no recorded tree there is no key to read, so the item counts as not syncable
            // and matches neither the NotSynced nor the Synced overlay test.
            if (lastSyncedTreeNode == null || lastSyncedTreeNode == "")
            {
                return SyncedStatus.NotASyncableItem;
            }
            // A missing value falls back to "0", so an item with no entry reads as NotSynced.
            string isSyncedValue = BelraTec.GalsaZo.BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(lastSyncedTreeNode, BelraTec.GalsaZo.BoxUtilObj.Base64EncodeFullPath(fullPath)), "", "0");

            if (isSyncedValue == "0")
            {
                return SyncedStatus.NotSynced;
            }
            if (isSyncedValue == "1")
            {
                return SyncedStatus.Synced;
            }
            if (isSyncedValue == "2")
            {
                // Value "2" counts as Synced only when this subtree check, given "1" and "2",
                // succeeds. Any other value, and "2" when the check fails, falls through to
                // NotSynced.
                bool bHasDefaultStrings = BoxUtilObj.DoesUserRegistrySubTreeDefaultStringsMatch("BelraTec", Path.Combine(lastSyncedTreeNode, BelraTec.GalsaZo.BoxUtilObj.Base64EncodeFullPath(fullPath)), "1", "2", true);
                if (bHasDefaultStrings)
                {
                    return SyncedStatus.Synced;
                }
            }
            
            return SyncedStatus.NotSynced;
        }

        internal static bool IsItemCollaborated(string folderPath)
        {
         	bool isCollabed = false;
         	// Only an existing directory reaches the lookup, and only the value "1" returns true.
         	// A file, a missing path, or a missing collaboration tree all give false.
         	if (Directory.Exists(folderPath))
            {
                string lastSyncedTreeNode = BelraTec.GalsaZo.BoxUtilObj.GetCollabsTreeRegistryPathOfLastLoggedInUser();
                if (lastSyncedTreeNode != null && lastSyncedTreeNode != "")
                {
                    string isFolderUnderSync = BelraTec.GalsaZo.BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(lastSyncedTreeNode, BelraTec.GalsaZo.BoxUtilObj.Base64EncodeFullPath(folderPath)), "", "0");
                    if (isFolderUnderSync == "1")
                    {
                        isCollabed = true;
                    }
                }
            }
         	return isCollabed;
        }

        internal static bool IsFileLocked(string filePath)
		{
			// Without a last user's data path there is nothing to look up.
			string userDataRegistryPath = BoxUtilObj.GetUserDataRegistryPathOfLastLoggedInUser();
            if (string.IsNullOrEmpty(userDataRegistryPath))
            {
                return false;
            }
			string lockedItemsRegistryEntry = Path.Combine(userDataRegistryPath, "LockedItems");
            // The DWORD "locked" under LockedItems\<encoded path> defaults to 0 when absent, so
            // only a recorded nonzero value marks the file locked.
            return (0 != BoxUtilObj.GetBoxUserRegistryDWORD("BelraTec", Path.Combine(lockedItemsRegistryEntry, BelraTec.GalsaZo.BoxUtilObj.Base64EncodeFullPath(filePath)), "locked", 0));
		}
	}

    /// <summary>
    /// An enum that indicates the various states a path can be in. 
    /// Used to decide which overlay icon the shell shows.
    /// </summary>
    public enum SyncedStatus
    {
        NotASyncableItem,
            NotSynced,
            Synced,
    }

    enum ItemType
    {
        /// <summary>
        /// The values are distinct single bits, so they can be combined with bitwise OR.
        /// </summary>
        None = 1,
        Directory = 2,
        File = 4
    }
}
