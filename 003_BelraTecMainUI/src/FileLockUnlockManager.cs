using System;
using System.Collections.Generic;
using System.IO;
using BelraTec.GalsaZo;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Security.Principal;
using System.Threading;


namespace BelraTec.MainUI
{
    /// <summary>
    /// Tracks files locked by other users: an open FileStream blocks local edits, and a registry
    /// record per file keeps its lock state.
    /// </summary>
    public class FileLockUnlockManager
    {
        static BoxLogger s_logger = BoxLogger.Initialize("FileLockUnlockManager");
        
        string _lastLockedFilesRegPath;
        /// <summary>
        /// Keyed by the trimmed, lower-cased path, so paths differing only in case or outer spaces
        /// share one record.
        /// </summary>
        Dictionary<string, FileLockRec> _lockedFiles;
        bool _isTempUnlocking;
        int _userID = -1;

        internal class FileLockRec
        {
            public string FilePath;
            public string BoxRelativePath;
            public FileStream FileLock;
            public int FileOwnerID;
            public int LockOwnerID;
            System.Windows.Forms.Timer _lockTimer;

            public FileLockRec(string filePath, string boxRelativePath, int fileOwnerID, int lockOwnerID)
            {
                FilePath = filePath;
                BoxRelativePath = boxRelativePath;
                FileLock = null;
                FileOwnerID = fileOwnerID;
                LockOwnerID = lockOwnerID;
            }

            /// <System.summary>
            /// Locks the given file
            /// </System.summary>
            public void LockFile(string filePath)
            {
                // Does nothing if a handle is already held, so repeated calls never open a second
                // stream.
                if (FileLock == null && File.Exists(filePath))
                {
                    try
                    {
                        s_logger.LogDebugEntry("Locking File: " + filePath + ", BoxPath = " + BoxRelativePath);

                        string ext = Path.GetExtension(filePath).ToLower();
                        if (ext == ".txt" || ext == ".log")
                        {
                            // Text and log files stay writable by others; only the opened handle
                            // marks them locked.
                            FileLock = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                        }
                        else if (ext == ".doc" || ext == ".docx"
                            || ext == ".xls" || ext == ".xlsx")
                        {
                            // Office files allow others to read but not to write while the handle
                            // is open.
                            FileLock = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                        }
                        else if (ext == ".pdf")
                        {
                            FileLock = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                        else if (ext == ".bmp" || ext == ".dib"
                            || ext == ".jpg" || ext == ".jpeg" || ext == ".jpe" || ext == ".jfif"
                            || ext == ".gif" || ext == ".tif" || ext == ".tiff" || ext == ".png" 
                            || ext == ".ico"
                            || ext == ".psd")
                        {
                            FileLock = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                        else
                        {
                            FileLock = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                    }
                    catch
                    {
                        // If the file cannot be opened, retry on a timer: first after 15 s, then
                        // 30, 45 and so on, capped at 120 s.
                        if (_lockTimer == null)
                        {
                            _lockTimer = new System.Windows.Forms.Timer();
                            _lockTimer.Enabled = false;
                            _lockTimer.Interval = 15000;
                            _lockTimer.Tick += new EventHandler(_lockTimer_Tick);
                        }
                        else
                        {
                            _lockTimer.Interval = Math.Min(120000, _lockTimer.Interval + 15000);
                        }
                        _lockTimer.Enabled = true;
                    }
                }
            }
            /// <System.summary>
            /// Stops a pending retry, so a record no longer tracked opens no handle later
            /// </System.summary>
            public void StopLockTimer()
            {
                if (_lockTimer != null)
                {
                    _lockTimer.Enabled = false;
                }
            }

            private void _lockTimer_Tick(object sender, EventArgs e)
            {
                // Stops the timer before retrying; a further failure re-enables it with a longer
                // interval.
                _lockTimer.Enabled = false;
                this.LockFile(this.FilePath);
            }
        }

        public FileLockUnlockManager(int userID)
        {
            _userID = userID;
            _lastLockedFilesRegPath = Path.Combine(BoxUtilObj.GetUserDataRegistryPathOfLastLoggedInUser(), "LockedItems");
            _lockedFiles = new Dictionary<string, FileLockRec>();
        }

        public int UserID { get { return _userID; } }

        /// <System.summary>
        /// Clears registry keys
        /// </System.summary>
        public void ClearLockedFilesCache()
        {
            BoxUtilObj.DeleteBoxUserRegistryKeySubTree("BelraTec", _lastLockedFilesRegPath);

            foreach (KeyValuePair<string, FileLockRec> fileRec in _lockedFiles)
            {
                fileRec.Value.StopLockTimer();
                if (fileRec.Value.FileLock != null)
                {
                    fileRec.Value.FileLock.Close();
                }
            }
            _lockedFiles.Clear();
            BoxUtilObj.RefreshExplorer();
        }

        /// <System.summary>
        /// Locks the file, sets the registry key value and creates a new key if needed
        /// </System.summary>
        public void LockFile(string filePath, int currentUserID, string relativePath, int fileOwnerID, int lockOwnerID)
        {
            string filePathKey = filePath.Trim().ToLower();
            try
            {
                //if the file does not exist in the list of locked item then create one and add inside the locked item list
                FileLockRec lrec;
                if (!_lockedFiles.TryGetValue(filePathKey, out lrec))
                {
                    lrec = new FileLockRec(filePath, relativePath, fileOwnerID, lockOwnerID);
                    _lockedFiles.Add(filePathKey, lrec);
                }

                // During a temporary unlock the record and registry entry are still written, but
                // no handle is opened; EndTempUnlock opens it later.
                bool doLock = !_isTempUnlocking;

                //if the currently logged in user is not the lock owner then lock the file
                if (currentUserID != lockOwnerID)
                {
                    if (doLock)
                    {
                        // A file the current user holds the lock on is left open for that user's
                        // edits.
                        lrec.LockFile(lrec.FilePath);
                    }
                }

                //encode the file relative box path with Base64
                relativePath = BoxUtilObj.Base64EncodeRelativePath(relativePath);

                //save the knowledge of locked item in the registry
                BoxUtilObj.SetBoxUserRegistryDWORD("BelraTec", Path.Combine(_lastLockedFilesRegPath, relativePath), "locked", 1);
                // Registry keys are named by the Base64 form of the relative path, so the path's
                // separators do not become nested subkeys.
                BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastLockedFilesRegPath, relativePath), "fileownerid", fileOwnerID.ToString());
                BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastLockedFilesRegPath, relativePath), "ownerid", lockOwnerID.ToString());

                //shows the icon overlay after locking the file
                BoxUtilObj.RefreshExplorer(filePath);

            }
            catch (Exception ex)
            {
                s_logger.LogErrorEntry(ex.ToString());
            }
        }

        /// <System.summary>
        /// Unlock the file, removes the file from locked items dictionary, remove it from register
        /// </System.summary>
        public void UnlockFile(string filePath)
        {
            string filePathKey = filePath.Trim().ToLower();
            
            string relativePath; 
            try
            {
                FileLockRec lrec;
                if (_lockedFiles.TryGetValue(filePathKey, out lrec))  //found the key.
                {

                    relativePath = lrec.BoxRelativePath;
                    _lockedFiles.Remove(filePathKey);
                    lrec.StopLockTimer();

                    if (lrec != null && lrec.FileLock != null)
                    {
                        lrec.FileLock.Close();
                        lrec.FileLock = null;
                    }
                } else {        //can't find it in the dictionary. fall back to the file's path below the sync folder.
                    relativePath = BoxUtilObj.GetRelativePath(filePath);
                }



                //encode the file relative box path with Base64
                relativePath = BoxUtilObj.Base64EncodeRelativePath(relativePath);	    

                //remove the knowledge of locked item in the registry
                BoxUtilObj.DeleteBoxUserRegistryKeySubTree("BelraTec", Path.Combine(_lastLockedFilesRegPath, relativePath));

                //shows the icon overlay after unlocking the file
                BoxUtilObj.RefreshExplorer(filePath);

            } catch (KeyNotFoundException exKnf) {
                s_logger.LogDebugEntry("known issue; see SNC-5090\n" + exKnf.ToString());
            } catch (Exception ex) {     //a real error occured.
                s_logger.LogErrorEntry(ex.ToString());
            }
        }

        /// <System.summary>
        /// Locks the file
        /// </System.summary>
        public void BoxLockFile(string filePath, bool preventDownload, long duration)
        {
            BoxPyMethods.Current.LockFile(filePath, preventDownload, duration);
        }

        /// <System.summary>
        /// Unlocks the file
        /// </System.summary>
        public void BoxUnlockFile(string filePath)
        {
            BoxPyMethods.Current.UnlockFile(filePath);
        }

        /// <System.summary>
        /// Gets the lock info of a file
        /// </System.summary>
        public void BoxGetLockInfo(string filePath, out bool isLocked, out bool isDownloadable, out int lockOwnerID, out string lockOwnerName, out DateTime lockedOn, out DateTime expireOn)
        {
            isLocked = false;
            isDownloadable = false;
            lockOwnerID = -1;
            lockOwnerName = "";
            lockedOn = DateTime.FromFileTimeUtc(0);
            expireOn = DateTime.FromFileTimeUtc(0);

            BoxPyMethods.Current.GetLockInfo(filePath, out isLocked, out isDownloadable, out lockOwnerID, out lockOwnerName, out lockedOn, out expireOn);
        }
        

        /// <summary>
        /// Releases every held handle while keeping the records, so files can be changed until
        /// EndTempUnlock; records with no handle throw here and are skipped.
        /// </summary>
        public void BeginTempUnlock()
        {
            _isTempUnlocking = true;
            foreach (var fileRec in _lockedFiles.Values)
            {
                try
                {
                    fileRec.FileLock.Close();
                    fileRec.FileLock = null;
                }
                catch
                {
                }
            }
        }
        public void EndTempUnlock()
        {
            _isTempUnlocking = false;
            foreach (var fileRec in _lockedFiles.Values)
            {
                try
                {
                    // Reopens handles for the records locked by other users; files the current
                    // user holds the lock on stay open for that user's edits, as in LockFile.
                    if (fileRec.LockOwnerID != _userID)
                    {
                        fileRec.LockFile(fileRec.FilePath);
                    }
                }
                catch
                {
                }
            }
        }
    }//class FileLockUnlockManager...
}//namespace BelraTec.MainUI...
