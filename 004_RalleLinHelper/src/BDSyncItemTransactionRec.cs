using System;
using System.Diagnostics.CodeAnalysis;

namespace RalleLinHelper
{
    /// <summary>
    /// Our encapsulation of a file/folder system operation including event type
    /// </summary>
    public class BDSyncItemTransactionRec
    {
        /// <summary>
        /// Fields are split by four slashes and both paths are wrapped in quotes, so a path may
        /// contain spaces. For example, a created file gives Created////"C:\a b.txt"////""////1.
        /// </summary>
        private const string ctSyncFolderTransactionStringFormat = "{0}////\"{1}\"////\"{2}\"////{3}";

        /// <summary>
        /// These words are what the serialized record carries, so changing one changes what any
        /// reader of the record sees.
        /// </summary>
        private const string ctNoneStr = "NoChange";
        private const string ctCreatedStr = "Created";
        private const string ctDeletedStr = "Deleted";
        private const string ctMovedStr = "Moved";
        private const string ctModifiedStr = "Edited";
        private const string ctRenamedStr = "Renamed";

        private readonly BDSyncItemTransactionType _opType;
        private readonly BDItemType _itemType;

        private readonly string _srcPath = string.Empty;
        private readonly string _dstPath = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="BDSyncItemTransactionRec"/> class.
        /// </summary>
        /// <param name="opType">Type of the op.</param>
        /// <param name="srcPath">The source path.</param>
        /// <param name="dstPath">The DST path.</param>
        public BDSyncItemTransactionRec(BDSyncItemTransactionType opType, 
                                                string srcPath, 
                                                string dstPath,
                                                BDItemType itemType)
        {
            _opType = opType;
            // Both paths are trimmed, so a null path throws NullReferenceException here; callers
            // pass string.Empty when there is no destination.
            _srcPath = srcPath.Trim();
            _dstPath = dstPath.Trim();
            _itemType = itemType;
            // New records always start at zero; only code outside this class can set it.
            timeout = 0;
        }

        /// <summary>
        /// Gets a value indicating the timeout period for move transactions.
        /// </summary>
        public long timeout
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the source file path.
        /// </summary>
        /// <value>The source file path.</value>
        public string SourceFilePath
        {
            get { return _srcPath; }
        }
        
        /// <summary>
        /// Gets the destination file path.
        /// </summary>
        /// <value>The destination file path.</value>
        public string DestinationFilePath
        {
            get { return _dstPath; }
        }
        
        /// <summary>
        /// Gets the type of the operation.
        /// </summary>
        /// <value>The type of the op.</value>
        public BDSyncItemTransactionType TransactionType
        {
            get { return _opType; }
            
        }
        
        /// <summary>
        /// Gets the type of the item transacted on.
        /// </summary>
        /// <value>The type of the item.</value>
        public BDItemType ItemType
        {
            get { return _itemType; }
        }

        /// <summary>
        /// Serializes the sync file transaction rec's data.
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            return Serialize(this);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="p">The object to compare to this object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(BDSyncItemTransactionRec p)
        {
            // If parameter is null return false:
            if (p == null)
            {
                // A null argument is never equal, even when this record holds only empty paths.
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, p))
            {
                return true;
            }

            // When comparing Syncfoldertransactions, the type, the two paths and the item type are compared.
            return ((TransactionType == p.TransactionType) && SourceFilePath == p.SourceFilePath &&
                    DestinationFilePath == p.DestinationFilePath && ItemType == p.ItemType);
                
        }

        /// <summary>
        /// Serializes the specified rec.
        /// </summary>
        /// <param name="rec">The rec.</param>
        /// <returns></returns>
        public static string Serialize(BDSyncItemTransactionRec rec)
        {
            // Any value not listed, including None, is written as NoChange.
            string transactionTypeStr;
            switch (rec.TransactionType)
            {
                case BDSyncItemTransactionType.None:
                    transactionTypeStr = ctNoneStr;
                    break;
                case BDSyncItemTransactionType.Created:
                    transactionTypeStr = ctCreatedStr;
                    break;
                case BDSyncItemTransactionType.Deleted:
                    transactionTypeStr = ctDeletedStr;
                    break;
                case BDSyncItemTransactionType.Moved:
                    transactionTypeStr = ctMovedStr;
                    break;
                case BDSyncItemTransactionType.Changed:
                    transactionTypeStr = ctModifiedStr;
                    break;
                case BDSyncItemTransactionType.Renamed:
                    transactionTypeStr = ctRenamedStr;
                    break;
                default:
                    transactionTypeStr = ctNoneStr;
                    break;
            }

            // The item type is written as a digit: 0 for unknown, 1 for file and 2 for folder.
            string itemType = "0"; //signifies unknown item type
            if (rec.ItemType == BDItemType.Folder)
            {
                // Folder
                itemType = "2";
            }
            else if (rec.ItemType == BDItemType.File)
            {
                // File
                itemType = "1";
            }

            // A null rec throws NullReferenceException when its TransactionType is read.
            return string.Format(ctSyncFolderTransactionStringFormat, transactionTypeStr, rec.SourceFilePath, rec.DestinationFilePath, itemType);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Equals(System.String)", Justification="We dont care about case sensitive compares")]
        public override bool Equals(object obj)
        {
            bool isEqual = false;

            if(obj is BDSyncItemTransactionRec)
            {
                BDSyncItemTransactionRec syncFolderTransaction = (BDSyncItemTransactionRec) obj;
                // The same fields as the typed overload, and the == operator compares paths by
                // exact case. GetHashCode is not overridden, so hash-based collections cannot rely
                // on this equality.
                isEqual = (_opType == syncFolderTransaction._opType &&
                            _srcPath == syncFolderTransaction._srcPath &&
                            _dstPath == syncFolderTransaction._dstPath &&
                            _itemType == syncFolderTransaction._itemType);
            }

            return isEqual;
        }
    }
}
