using System;

namespace BelraTec.MainUI
{
    /// <summary>
    /// Status codes the Python sync engine sends through the status update callback. The engine
    /// uses the same numbers.
    /// </summary>
    public enum PyStatusUpdateType
    {
        kSyncStart = 0,
        kSyncEnd = 1,
        kSyncError = 2,
        kSyncAction = 3,
        kSyncProgress = 4,
        kSyncFileTransferProgress = 5,
        kSyncQuotaUpdate = 6,
        kSyncLastSyncedTime = 7,
        kSyncLastUpdatedFile = 8,
        kSyncActionComplete = 9,
        kSyncConflictReport = 10,
        kSyncInternetConnectionStatus = 11,
        kSyncPointLocalFolderStatus = 12,
        kSyncRealSyncEnd = 13,
        kReleasePrivateMemory = 14,
        kSyncLoggedOutError = 15,
        kLocalEventMerged = 16
    }

    /// <summary>
    /// A Python engine method answered with a status other than "success"; the message is meant
    /// for the user.
    /// </summary>
    public class BoxPyMethodFailedEx : Exception
    {
        public BoxPyMethodFailedEx(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The Python engine is not initialized, or its Initialize call failed.
    /// </summary>
    public class PyEngineNotInitializedEx : Exception
    {
        public PyEngineNotInitializedEx()
            : base("Python engine is not initialized.")
        {
        }

        public PyEngineNotInitializedEx(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The engine's Python module (WinAppInitImport) is not loaded.
    /// </summary>
    public class BoxPyModuleNotLoadedEx : Exception
    {
        public BoxPyModuleNotLoadedEx()
            : base("Box python module WinAppInitImport is not loaded.")
        {
        }
    }
}
