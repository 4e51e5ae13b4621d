/*
 * Records file-system sync transactions on a background worker. Callers queue records through
 * AddSyncItemTransaction. The worker thread, started by the constructor, swaps the queue out under
 * a lock, filters and de-duplicates the records, appends the kept ones as serialized lines to the
 * transaction file, and marks the affected paths in the user registry. The queue and its lock are
 * the only state shared between caller threads and the worker; the transaction file path and the
 * registry keys are touched only by the worker after construction. Terminate raises a manual-reset
 * stop event, after which the worker makes two more passes over anything queued and exits;
 * Terminate(true) also waits for that.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using BelraTec.GalsaZo;

namespace RalleLinHelper
{
    public class BoxThreadedTransactionRecorder
    {
        /// <summary>
        /// Case-insensitive stopping point for the ancestor walks in the UpdateRegistryOn* methods;
        /// this folder and those above it never get a per-path key.
        /// </summary>
        private String _targetFolderPath = String.Empty;
        /// <summary>
        /// When empty, the worker asks BoxUtilObj for the last logged-in user's path before each
        /// chunk until it gets a non-empty one, then keeps it for the life of the recorder.
        /// </summary>
        private String _transactionRecFilePath = String.Empty;
        /// <summary>
        /// Root registry key. Each marked path gets a subkey under it named by its Base64-encoded
        /// full path, and the root key itself is set to "2" after every marking.
        /// </summary>
        private String _lastSyncRegistryPath = String.Empty;
        private Object _syncItemTransactionsLock = new Object();
        /// <summary>
        /// Pending records from any thread. They are guarded by _syncItemTransactionsLock and
        /// replaced wholesale by the worker, so producers never add to a list the worker is
        /// iterating.
        /// </summary>
        private List<BDSyncItemTransactionRec> _syncItemTransactions = new List<BDSyncItemTransactionRec>();

        /// <summary>
        /// Auto-reset: one wake-up covers however many records were added before the worker next
        /// waits.
        /// </summary>
        private AutoResetEvent _hasTransactionEvent = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset, so once Terminate sets it the stop stays raised for every later wait.
        /// </summary>
        private EventWaitHandle _stoppedTransactionThreadEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
        private Thread _transactionRecorderThread;
        private BoxLogger m_BoxLogger;
        private MainFrm m_MainFrm;
        private String m_MultilineTransactions = String.Empty;

        /// <summary>
        /// Starts the worker at once, so records can be queued as soon as the constructor returns;
        /// each instance owns one thread until Terminate.
        /// </summary>
        public BoxThreadedTransactionRecorder(String targetFolderPath, String transactionRecFilePath, String lastSyncRegistryPath, BoxLogger logger, MainFrm mainFrm)
        {
            _targetFolderPath = targetFolderPath;
            _transactionRecFilePath = transactionRecFilePath;
            _lastSyncRegistryPath = lastSyncRegistryPath;
            m_BoxLogger = logger;
            m_MainFrm = mainFrm;
            m_MultilineTransactions = String.Empty;
            _transactionRecorderThread = new Thread(new ThreadStart(doWork));
            // A recorder still running when the helper exits (its sync folder went) does not keep the process alive
            _transactionRecorderThread.IsBackground = true;
            _transactionRecorderThread.Start();
        }

        /// <summary>
        /// The finalizer raises the stop and blocks until the worker has run its final passes and
        /// exited.
        /// </summary>
        ~BoxThreadedTransactionRecorder()
        {
            Terminate(true);
        }

        /// <summary>
        /// Add and Set happen together under the lock, so the worker's swap-and-Reset under the
        /// same lock sees either both or neither.
        /// </summary>
        public void AddSyncItemTransaction(BDSyncItemTransactionRec rec)
        {
            lock (_syncItemTransactionsLock)
            {
                _syncItemTransactions.Add(rec);
                _hasTransactionEvent.Set();
            }
        }

        /// <summary>
        /// Worker loop; index counts how far the stop has progressed. While index is 0 the worker
        /// blocks in WaitAny. The pass on which the stop handle is reported raises index to 1. With
        /// index at 1 no further wait happens: the next pass raises index to 2 and is the last. The
        /// two passes after the stop therefore pick up records queued during the first of them,
        /// including re-queued deletes.
        /// </summary>
        private void doWork()
        {
            int index = 0;
            int signaledEventIndex = 0;

            EventWaitHandle[] waitHandleArray = new EventWaitHandle[] {_hasTransactionEvent, _stoppedTransactionThreadEvent};

            while (index < 2)
            {
                if (index == 0)
                {
                    // WaitAny returns the lowest signaled index, so while a record is pending the
                    // stop (index 1) is not reported. Re-queued deletes keep this going until
                    // their time-out has passed.
                    signaledEventIndex = EventWaitHandle.WaitAny(waitHandleArray);
                }

                // After last transactions are processed, we will exit the thread
                if (signaledEventIndex == 1)
                {
                    index++;
                }

                List<BDSyncItemTransactionRec> transactions = null;

                lock (_syncItemTransactionsLock)
                {
                    // Take the whole queue and leave producers a fresh list; the records are then
                    // processed from this local reference without holding the lock.
                    transactions = _syncItemTransactions;
                    _syncItemTransactions = new List<BDSyncItemTransactionRec>();

                    // Be careful that this line shouldn't be before _syncItemTransactions = new List<BDSyncItemTransactionRec>();
                    _hasTransactionEvent.Reset();
                }

                // Last file record handled in this batch. A record equal to it (by its Equals) is
                // skipped entirely, registry update included, and it is the reference for the
                // Created-then-Changed rule. Directory records never replace it.
                BDSyncItemTransactionRec lastTransactionItem = null;
                int i = 0;
                // Each round of this loop writes one chunk through a freshly opened appending
                // writer; i carries over, so the next round resumes at the first record not yet
                // handled.
                while (i < transactions.Count)
                {
                    if (_transactionRecFilePath == String.Empty)
                    {
                        _transactionRecFilePath = BoxUtilObj.GetSyncFolderTransactionsFilePathOfLastLoggedInUser(m_BoxLogger);
                    }
                    // Reported but not returned from: with an empty path the directory lookup or
                    // creation below throws, and the retry catch takes over.
                    if (_transactionRecFilePath == String.Empty)
                    {
                        Exception exc = new Exception("transaction record file path is empty. Cannot store transactions");
                        m_MainFrm.HandleFolderMonitoringError(exc, "BoxThreadedTransactionRecorder::doWork(): ");
                    }

                    // Two attempts per chunk. After the second failure the rest of this pass is
                    // given up, so a path that keeps failing does not hold up later records or a stop.
                    int numberOfRetries = 2;
                    // balance counts failed attempts for the current chunk; a success sets it to
                    // numberOfRetries to leave the loop.
                    int balance = 0;
                    while (balance < numberOfRetries)
                    {
                        try
                        {
                            String targetFolder = Path.GetDirectoryName(_transactionRecFilePath);
                            if (!Directory.Exists(targetFolder))
                            {
                                Directory.CreateDirectory(targetFolder);
                            }
                            Boolean exceptionOccurredWhileWritingToFile = false;
                            // Append mode keeps earlier transactions in the file; the writer is
                            // closed at the end of every chunk.
                            using (StreamWriter writer = new StreamWriter(_transactionRecFilePath, true))
                            {
                                try
                                {
                                    // Ticks are 100 ns, so 10 * 1000 * 1000 ticks is one second.
                                    // Each chunk handles records for about one second, then closes
                                    // the file and, after the sleep below, reopens it for the
                                    // rest.
                                    long currentTime = DateTime.Now.Ticks;
                                    while (i < transactions.Count
                                        && (currentTime + 10 * 1000 * 1000 > DateTime.Now.Ticks))
                                    {
                                        if (lastTransactionItem == null ||
                                            (!lastTransactionItem.Equals(transactions[i])))
                                        {
                                            Boolean recordTransaction = false;
                                            String transactionItemPath = transactions[i].SourceFilePath;

                                            switch (transactions[i].TransactionType)
                                            {
                                                case BDSyncItemTransactionType.Changed:
                                                    // A Changed that directly follows a Created of the
                                                    // same file is dropped, leaving only the Created
                                                    // line for it. A Changed on an existing directory is
                                                    // never recorded.
                                                    if (lastTransactionItem == null ||
                                                        lastTransactionItem.TransactionType != BDSyncItemTransactionType.Created ||
                                                        !lastTransactionItem.SourceFilePath.Equals(transactionItemPath))
                                                    {
                                                        if (Directory.Exists(transactionItemPath) == false && BoxUtilObj.IsItemSyncable_Minimal(transactionItemPath, true))
                                                        {
                                                            recordTransaction = true;
                                                            UpdateRegistryOnChanged(transactionItemPath);
                                                        }
                                                    }
                                                    break;

                                                case BDSyncItemTransactionType.Created:
                                                    if (BoxUtilObj.IsItemSyncable_Minimal(transactionItemPath, true))
                                                    {
                                                        recordTransaction = true;
                                                        UpdateRegistryOnCreated(transactionItemPath);
                                                    }
                                                    break;

                                                case BDSyncItemTransactionType.Deleted:
                                                    if (BoxUtilObj.IsItemSyncable_Minimal(transactionItemPath, true))
                                                    {
                                                        // PDF_SNC2020_delete_handling marks deletes that are
                                                        // held back: during normal running (index 0), until
                                                        // their time-out passes, such a record is re-queued
                                                        // instead of written.
                                                        if (BoxUtilObj.PDF_SNC2020_delete_handling(transactionItemPath))
                                                        {
                                                            // already selected item is a PDF snc file; the final
                                                            // pass after a stop records it at once
                                                            if (index == 0 &&
                                                                ((transactions[i].timeout == 0) ||
                                                                 (transactions[i].timeout > currentTime)))
                                                            {
                                                                // Just re-queue it if it's a .PDF/.SNC2020 (until new time-out is reached)
                                                                if (transactions[i].timeout == 0)
                                                                {
                                                                    // 50 * 1000 * 1000 ticks is five seconds from the
                                                                    // start of the current chunk. With a chunk starting
                                                                    // at tick T the time-out is T + 50,000,000, and the
                                                                    // delete is written in the first chunk starting at
                                                                    // or after that tick.
                                                                    transactions[i].timeout = currentTime + 50 * 1000 * 1000;
                                                                }

                                                                // Re-queuing sets the wake event, so the record
                                                                // comes back on the next wait, after the one-second
                                                                // pause. The break skips recording only;
                                                                // lastTransactionItem is still updated below for
                                                                // files.
                                                                AddSyncItemTransaction(transactions[i]);
                                                                break;
                                                            }

                                                        }

                                                        recordTransaction = true;
                                                        UpdateRegistryOnDeleted(transactionItemPath);
                                                    }
                                                    break;

                                                case BDSyncItemTransactionType.Renamed:
                                                    // we get both source and destination path

                                                    String oldPath = transactionItemPath;
                                                    // From here transactionItemPath is the destination.
                                                    // The record is kept if either path is syncable, but
                                                    // UpdateRegistryOnRenamed marks keys only when the
                                                    // destination itself is syncable.
                                                    transactionItemPath = transactions[i].DestinationFilePath;

                                                    if (BoxUtilObj.IsItemSyncable_Minimal(oldPath, true) ||
                                                        BoxUtilObj.IsItemSyncable_Minimal(transactionItemPath, true))
                                                    {
                                                        recordTransaction = true;
                                                        UpdateRegistryOnRenamed(transactionItemPath, oldPath);
                                                    }
                                                    break;
                                            }

                                            if (transactions[i].ItemType == BDItemType.File)
                                            {
                                                lastTransactionItem = transactions[i];
                                            }

                                            if (recordTransaction)
                                            {
                                                try
                                                {
                                                    // One serialized record per line. A failure flags
                                                    // the chunk as not fully saved, and the loop moves
                                                    // on to the next record.
                                                    writer.WriteLine(transactions[i].Serialize());
                                                }
                                                catch (Exception ex)
                                                {
                                                    BoxUtilObj.LogAndReportException(m_BoxLogger, ex, "BoxThreadedTransactionRecorder::doWork: ", "error when serializing tranaction as string", typeof(BoxThreadedLogger).Assembly, "", true);
                                                    exceptionOccurredWhileWritingToFile = true;
                                                }
                                            }
                                        }

                                        ++i;
                                    }
                                }
                                catch (Exception exc)
                                {
                                    BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "BoxThreadedTransactionRecorder::doWork: ", "error when processing transactions", typeof(BoxThreadedLogger).Assembly, "", true);
                                    exceptionOccurredWhileWritingToFile = true;
                                    // The record that failed is skipped, so it is not tried again forever
                                    ++i;
                                }
                            }

                            // The count logged is the size of the whole batch, not the number of
                            // lines written in this chunk.
                            if (!exceptionOccurredWhileWritingToFile)
                            {
                                BoxUtilObj.LogInfoEntry(m_BoxLogger, "BoxThreadedTransactionRecorder::doWork: Successfully saved " + transactions.Count + " transaction strings to a file");
                            }

                            // Success: leave the retry loop. The one-second pause comes before the
                            // next chunk or the next wait.
                            balance = numberOfRetries;
                            Thread.Sleep(1000);
                        }
                        catch (Exception exc)
                        {
                            // Reached when the directory or file cannot be opened or the writer
                            // fails to close; i is left as it was, so the same chunk is attempted
                            // again.
                            BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "BoxThreadedTransactionRecorder::doWork: ", "Error when writing the transactions to the file. Will try again.", typeof(BoxThreadedLogger).Assembly, "", true);
                            Thread.Sleep(1000);
                            ++balance;
                            if (balance == numberOfRetries)
                            {
                                i = transactions.Count;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without waiting unless waitUntilTerminated is set. A repeated call only sets the
        /// already-set event again, and joining a finished thread returns at once.
        /// </summary>
        public void Terminate(Boolean waitUntilTerminated)
        {
            if (_stoppedTransactionThreadEvent != null)
            {
                // terminate the thread
                _stoppedTransactionThreadEvent.Set();
            }

            if ((waitUntilTerminated) && (_transactionRecorderThread != null))
            {
                _transactionRecorderThread.Join();
            }
        }

        /// <summary>
        /// Marks the item "0" in the user registry and each ancestor below the target folder "2",
        /// then the root key "2". Ancestors whose value there is "0" are left as they are. Errors are
        /// logged and swallowed.
        /// </summary>
        private void UpdateRegistryOnChanged(String fullPath)
        {
            try
            {
                String parentDir = Directory.GetParent(fullPath).FullName;
                Boolean recordAll = true;
                if (recordAll)
                {
                    if (!BoxUtilObj.IsItemSyncable_Minimal(fullPath, true))
                    {
                        return;
                    }

                    BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(fullPath)), "", "0");
                }

                // Example: with target C:\T and item C:\T\a\b\f.txt, f.txt is marked "0", then
                // C:\T\a\b and C:\T\a become "2", and the walk stops at C:\T. A path outside the
                // target climbs to the drive root, where GetParent returns null and the method
                // ends in its catch.
                while (parentDir.ToLower() != _targetFolderPath.ToLower())
                {
                    if (BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "1") != "0")
                    {
                        BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "2");
                    }

                    parentDir = Directory.GetParent(parentDir).FullName;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", _lastSyncRegistryPath, "", "2");
            }
            catch (Exception exc)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "UpdateRegistryOnChanged()", "Error when monitoring" + _targetFolderPath, typeof(MainFrm).Assembly, "", true);
            }
        }

        /// <summary>
        /// Same marking as UpdateRegistryOnChanged: the item "0", its ancestors below the target
        /// folder "2", then the root key "2". Returns without writing anything when the item is not
        /// syncable.
        /// </summary>
        private void UpdateRegistryOnCreated(String fullPath)
        {
            try
            {
                String parentDir = Directory.GetParent(fullPath).FullName;
                if (!BoxUtilObj.IsItemSyncable_Minimal(fullPath, true))
                {
                    return;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(fullPath)), "", "0");

                while (parentDir.ToLower() != _targetFolderPath.ToLower())
                {
                    // A missing key reads as "1", so an ancestor never marked before becomes "2",
                    // while one already holding "0" keeps it.
                    if (BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "1") != "0")
                    {
                        BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "2");
                    }

                    parentDir = Directory.GetParent(parentDir).FullName;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", _lastSyncRegistryPath, "", "2");
            }
            catch (Exception exc)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "UpdateRegistryOnCreated()", "Error when monitoring" + _targetFolderPath, typeof(MainFrm).Assembly, "", true);
            }
        }

        /// <summary>
        /// Marks the deleted item like the other methods, but has no syncable check of its own;
        /// doWork calls it only after that check has passed.
        /// </summary>
        private void UpdateRegistryOnDeleted(String fullPath)
        {
            try
            {
                String parentDir = null;
                // Parent is taken from the string, not Directory.GetParent, so this does not
                // depend on the path still existing. With no separator parentDir stays null and
                // the loop throws into the catch.
                int charIndex = fullPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (charIndex >= 0)
                {
                    parentDir = fullPath.Substring(0, charIndex);
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(fullPath)), "", "0");

                // Example: deleting C:\T\a\f.txt with target C:\T gives parentDir C:\T\a from the
                // string, which is marked "2" unless it holds "0", and the walk then stops at
                // C:\T.
                while (parentDir.ToLower() != _targetFolderPath.ToLower())
                {
                    if (BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "1") != "0")
                    {
                        BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "2");
                    }

                    parentDir = Directory.GetParent(parentDir).FullName;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", _lastSyncRegistryPath, "", "2");
            }
            catch (Exception exc)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "UpdateRegistryOnDeleted()", "Error when monitoring" + _targetFolderPath, typeof(MainFrm).Assembly, "", true);
            }
        }

        /// <summary>
        /// Only the destination path and its ancestors are marked. It returns without writing when
        /// the destination is not syncable, even though doWork recorded the rename because the old
        /// path was syncable.
        /// </summary>
        private void UpdateRegistryOnRenamed(String fullPath, String oldPath)
        {
            try
            {
                String parentDir = Directory.GetParent(fullPath).FullName;
                if (!BoxUtilObj.IsItemSyncable_Minimal(fullPath, true))
                {
                    return;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(fullPath)), "", "0");

                while (parentDir.ToLower() != _targetFolderPath.ToLower())
                {
                    if (BoxUtilObj.GetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "1") != "0")
                    {
                        BoxUtilObj.SetBoxUserRegistryString("BelraTec", Path.Combine(_lastSyncRegistryPath, BoxUtilObj.Base64EncodeFullPath(parentDir)), "", "2");
                    }

                    parentDir = Directory.GetParent(parentDir).FullName;
                }

                BoxUtilObj.SetBoxUserRegistryString("BelraTec", _lastSyncRegistryPath, "", "2");
            }
            catch (Exception exc)
            {
                BoxUtilObj.LogAndReportException(m_BoxLogger, exc, "UpdateRegistryOnRenamed()", "Error when monitoring: " + _targetFolderPath, typeof(MainFrm).Assembly, "", true);
            }
        }
    }
}
