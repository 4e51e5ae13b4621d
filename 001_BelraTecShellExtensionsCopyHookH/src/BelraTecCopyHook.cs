/*
 * Decides whether each shell move, delete or copy may proceed, by returning a yes or cancel status
 * based on where the source and destination lie relative to the last logged-in user's sync folder.
 * CopyCallback is the entry point. It asks IsRootLevelFolder whether an item is a direct child
 * folder of the sync folder, IsChainedAction whether the current item belongs to a burst already
 * prompted for, and IsOverCopyMoveLimit whether bringing a tree into the sync folder would exceed
 * the file-count limits. Instance fields carry the prompt-suppression window and the under-limit
 * path cache between callbacks, and any exception lets the operation through.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Windows.Forms;
using System.IO;

namespace BelraTec.ShellExtensions.CopyHookHandler
{
    [Guid("2AD9F12F-2271-4B1C-8259-B3A2BE16EFFD"),
        ClassInterface(ClassInterfaceType.None),
        ComVisible(true)]
    public class BelraTecCopyHook : ICopyHookW
    {
        /// <summary>
        /// Ten seconds expressed in ticks, 100,000,000 at 100 ns per tick, so IsChainedAction can
        /// add it directly to a stored tick count.
        /// </summary>
        readonly long maxCacheTime = new DateTime().AddSeconds(10).Ticks - new DateTime().Ticks; //10 seconds cache time for chained action dialog suppression

        /// <summary>
        /// Lowercased source paths whose trees were counted and found under the limit. A source
        /// strictly below one of them skips counting, and any over-limit result empties the list.
        /// </summary>
        private List<string> _underLimitPaths = new List<string>();
        /// <summary>
        /// While this time is more than an hour in the past, IsOverCopyMoveLimit clears the cache
        /// instead of consulting it.
        /// </summary>
        private DateTime _lastCountTime = DateTime.MinValue;
        /// <summary>
        /// Lowercased path of the item that last started a new chain; later paths equal to it or
        /// below it count as part of that chain.
        /// </summary>
        private String _lastChainedActionPath = String.Empty;
        /// <summary>
        /// Time of the most recent IsChainedAction call, whether or not that call was chained.
        /// </summary>
        private DateTime _lastChainedActionCheckTime = DateTime.MinValue;

        /// <summary>
        /// The prefix must already end with a directory separator, so a sibling such as
        /// "C:\SyncOther" does not match "C:\Sync\". The comparison ignores case.
        /// </summary>
        private bool IsRootLevelFolder(String l_strRalleLinFolderPathPlusSeparator, String path)
        {
            if (!path.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture))
                return false;

            // Looks for a further separator after the prefix. With prefix "C:\S\", the path
            // "C:\S\A" gives -1 and "C:\S\A\" gives its last index, so both are root level, while
            // "C:\S\A\B" finds a separator mid-path and is not.
            int index = path.IndexOf(Path.DirectorySeparatorChar, l_strRalleLinFolderPathPlusSeparator.Length);

            // Files at root level fail here, because only an existing directory qualifies.
            return (System.IO.Directory.Exists(path) && (index == -1 || (index == (path.Length - 1))));
        }

        /// <summary>
        /// Returns true when the source tree, or the source plus the destination tree, exceeds the
        /// tree file-count limit, and warns the user only when showErrorMsg is set.
        /// </summary>
        private bool IsOverCopyMoveLimit(DirectoryInfo srcFileInfo, DirectoryInfo dstFileInfo, bool showErrorMsg)
        {
            string srcPath = srcFileInfo.FullName.ToLower();

            if (_lastCountTime.AddHours(1) < DateTime.Now)
                _underLimitPaths.Clear();
            else
            {
                foreach (string path in _underLimitPaths)
                {
                    // The inequality means the exact cached path is recounted each time; only
                    // deeper paths reuse an earlier under-limit result.
                    if (srcPath != path && srcPath.StartsWith(path, StringComparison.CurrentCultureIgnoreCase))
                        return false;
                }
            }

            long countedFiles = 0;
            // countedFiles receives the number of files counted in the source, and it is used
            // below to size the destination's remaining budget.
            bool overRootLimit = GalsaZo.BoxUtilObj.IsFilesCountMoreThanMaxCount(srcFileInfo, GalsaZo.BoxUtilObj.s_iDefaultMaxTreeFileCountForSync, out countedFiles);

            if (!overRootLimit)
            {
                long countedFiles0 = 0;
                // The destination is checked only when the source alone exceeds the per-sync
                // count. It gets whatever remains of the tree limit: with a tree limit of 100 and
                // 60 source files, the destination may hold at most 40.
                overRootLimit = countedFiles > GalsaZo.BoxUtilObj.s_iDefaultMaxFileCountForSync && 
                                GalsaZo.BoxUtilObj.IsFilesCountMoreThanMaxCount(dstFileInfo, GalsaZo.BoxUtilObj.s_iDefaultMaxTreeFileCountForSync - countedFiles, out countedFiles0);
            }
                

            if (overRootLimit)
            {
                // Cached under-limit paths are discarded after any over-limit result, so later
                // sources are always recounted.
                _underLimitPaths.Clear();

                if (showErrorMsg)
                {
                    string errMsg = string.Format("RalleLin does not support syncing over {0} files. Reduce the number of files you are syncing, and try again.", GalsaZo.BoxUtilObj.s_iDefaultMaxTreeFileCountForSync);
                    MessageBox.Show(errMsg, GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                }
            }
            else
            {
                // Recorded so that moves or copies from deeper inside this source skip the count.
                _underLimitPaths.Add(srcPath);
            }
            return overRootLimit;
        }

        /// <summary>
        /// Returns IDYES to let the operation go ahead or IDCANCEL to stop it. Prompts appear only
        /// when FOF_NO_UI is absent from wFlags; silent operations get the same answer an
        /// interactive user choosing Yes would.
        /// </summary>
        public uint CopyCallback(System.IntPtr hwnd, uint wFunc, uint wFlags, string pszSrcFile, uint dwSrcAttribs, string pszDestFile, uint dwDestAttribs)
        {
            try
            {
                string l_strRalleLinFolderPath = GalsaZo.BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser();

                // Without a sync folder there is nothing to protect, so every operation is
                // allowed.
                if (l_strRalleLinFolderPath == null || l_strRalleLinFolderPath == "") return (uint)eCOPYCALLBACK_STATUS.IDYES;

                bool bSilent = ((wFlags & (uint)eSHELL_FILEOP_FLAGS.FOF_NO_UI) == (uint)eSHELL_FILEOP_FLAGS.FOF_NO_UI);
                // Appending the separator makes every prefix test below match only paths inside
                // the folder, not the folder itself; the equality checks against the bare path
                // cover the folder itself.
                string l_strRalleLinFolderPathPlusSeparator = l_strRalleLinFolderPath + Path.DirectorySeparatorChar;

                if (wFunc == (uint)eSHELL_FILE_OPERATIONS.FO_MOVE)
                {
                    if (IsRootLevelFolder(l_strRalleLinFolderPathPlusSeparator, pszSrcFile)
                        && !pszDestFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture)) 
                    {
                        // After agreement or in silent mode, the move continues to the final IDYES
                        // return.
                        if (bSilent || MessageBox.Show("You are about to move this folder out of 'My Box Files' folder, which will prevent this folder from being synced to your Box account. Do you want to continue?", GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.Yes)
                        {
                            DisableSync();
                        }
                        else return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                    }
                    else
                    {
                        // A root-level folder may not be moved to another place inside the sync
                        // tree, and this is refused even in silent mode.
                        if (IsRootLevelFolder(l_strRalleLinFolderPathPlusSeparator, pszSrcFile)
                            && pszDestFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture))
                        {
                            if(!bSilent)
                                MessageBox.Show("You cannot move a folder marked for Desktop Sync into another folder. You can make the same change from your Box Web account.", GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                            return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                        }
                        else
                        {
                            // The first item of a multi-item move out of the sync folder prompts;
                            // such items within the following 10 seconds or under the same path do
                            // not ask again. Moves elsewhere do not count towards a chain.
                            if ((pszSrcFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture) || pszSrcFile == l_strRalleLinFolderPath)
                                && !(pszDestFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture) || pszDestFile == l_strRalleLinFolderPath))
                            {
                                if (!IsChainedAction(pszSrcFile))
                                {
                                    // The negation cancels only when the dialog is actually shown
                                    // and answered No; silent mode or a Yes answer lets the move
                                    // continue.
                                    if (!(bSilent || MessageBox.Show(string.Format("'{0}' folder will no longer be synchronized with your Box.net account. Do you want to continue?", new DirectoryInfo(pszSrcFile).Name), GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) != DialogResult.No))
                                    {
                                        return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                                    }
                                }
                            }

                            // A move into the sync tree, which also covers moves within it, gets
                            // the same drive-root and size checks as a copy into it.
                            if (pszDestFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture))
                            {
                                DirectoryInfo srcInfo = new DirectoryInfo(pszSrcFile);
                                if (srcInfo != null)
                                {
                                    string sRoot = srcInfo.Root.FullName;
                                    // A drive root such as "c:\" as source means a whole drive.
                                    if (sRoot.Equals(pszSrcFile))
                                    {
                                        if (!bSilent)
                                            MessageBox.Show("You cannot move an entire drive or external device into 'My Box Files'. Try moving or copying individual folders instead.", GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                                        return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                                    }

                                    // The whole sync folder is passed as the destination, so its
                                    // existing files count against the remaining budget.
                                    if(IsOverCopyMoveLimit(srcInfo, new DirectoryInfo(l_strRalleLinFolderPath), !bSilent))
                                        return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                                }
                            }
                        }
                    }
                }
                else if (wFunc == (uint)eSHELL_FILE_OPERATIONS.FO_DELETE)
                {
                    // Deleting a root-level folder becomes a sync-disabling step once the user
                    // agrees or the operation is silent, and is cancelled otherwise.
                    if (IsRootLevelFolder(l_strRalleLinFolderPathPlusSeparator, pszSrcFile))
                    {
                        if (bSilent || MessageBox.Show("You cannot delete root-level folders from your desktop. Do you want to disable sync for this folder instead, so it does not appear on your desktop?", GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.Yes)
                        {
                            DisableSync();
                        }
                        else return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                    }
                    else
                    {
                        // Only deletes inside the sync tree count towards a chain. Cancel only
                        // when an interactive user answers No for an item inside the sync tree.
                        if ((pszSrcFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture) || pszSrcFile == l_strRalleLinFolderPath)
                            && !IsChainedAction(pszSrcFile))
                        {
                            // Only the first item of a chain reaches this dialog; the rest are
                            // deleted without asking.
                            if ((!bSilent && MessageBox.Show(string.Format("'{0}' will be deleted from both your local computer and your Box account. Are you sure you want to continue?", new DirectoryInfo(pszSrcFile).Name), GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.No))
                            {
                                return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                            }
                        }
                    }
                }
                else if (wFunc == (uint)eSHELL_FILE_OPERATIONS.FO_COPY)
                {
                    // Copies out of the sync tree or between outside locations are always allowed;
                    // only copies into the tree are checked.
                    if (pszDestFile.StartsWith(l_strRalleLinFolderPathPlusSeparator, true, System.Globalization.CultureInfo.CurrentCulture))
                    {
                        DirectoryInfo srcInfo = new DirectoryInfo(pszSrcFile);
                        if (srcInfo != null)
                        {
                            string sRoot = srcInfo.Root.FullName;
                            // Ignoring case here lets "C:\" match a source given as "c:\".
                            if (sRoot.Equals(pszSrcFile, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (!bSilent)
                                    MessageBox.Show("You cannot copy an entire drive or external device into 'My Box Files'. Try moving or copying individual folders instead.", GalsaZo.BoxUtilObj.s_strBelraTecAppName, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                                return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                            }

                            // Silent copies are still refused when over the limit, just without a
                            // warning dialog.
                            if (IsOverCopyMoveLimit(srcInfo, new DirectoryInfo(l_strRalleLinFolderPath), !bSilent))
                                return ((uint)eCOPYCALLBACK_STATUS.IDCANCEL);
                        }
                    }
                }
            }
            catch (Exception) //hide all exceptions and dont display any dialogs
            {
            }

            // Reached both by normal completion and after a swallowed exception, so a failure in
            // any check allows the operation.
            return ((uint)eCOPYCALLBACK_STATUS.IDYES);
        }

        /// <summary>
        /// Every call refreshes the check time, so a run of items each arriving within ten seconds
        /// of the previous one stays chained indefinitely. With calls at 0 s, 4 s and 12 s, the
        /// first is not chained and stores its path, the second is chained, and the third is
        /// chained too because it comes 8 s after the second.
        /// </summary>
        private bool IsChainedAction(String path)
        {
            bool result = false;
            string strPath = path.ToLower();
            // The time window is tested first; the path test applies only once ten seconds have
            // passed since the previous call.
            if (_lastChainedActionCheckTime.Ticks + maxCacheTime >= DateTime.Now.Ticks)
                result = true;
            else if (!String.IsNullOrEmpty(_lastChainedActionPath) &&
                     (strPath == _lastChainedActionPath || strPath.StartsWith(_lastChainedActionPath + Path.DirectorySeparatorChar)))
                result = true;
            else _lastChainedActionPath = strPath;

            // Updated after the tests above, so each call is measured against the one before it
            // rather than against the start of the chain.
            _lastChainedActionCheckTime = DateTime.Now;

            return result;
        }

        private void DisableSync()
        {
        }
    }
}
