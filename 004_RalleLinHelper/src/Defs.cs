/*
 * Enumerations for the kind of change a sync transaction records and whether its item is a file or
 * folder, plus the application name constants.
 */
namespace RalleLinHelper
{
    public enum BDSyncItemTransactionType
    {
        None = 0,
        Created,
        Deleted,
        Moved,      // destfilepath may be null 
        Changed,
        Renamed,    // destfilepath may be null 
    }

    public enum BDItemType
    {
        Unknown = 0,
        File = 1,
        Folder = 2,
    }

    internal static class Constants
    {
        public const string ctApplicationName = "RalleLinHelper";
        public const string ctApplicationFileName = "RalleLinHelper.exe";
    }
}
