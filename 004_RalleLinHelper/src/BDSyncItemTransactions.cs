using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RalleLinHelper
{
    /// <summary>
    /// This class maintains a list of file system transactions directed at the same file/folder
    /// The transactions are not necessarily chronologically ordered
    /// </summary>
    public class BDSyncItemTransactions
    {
        /// <summary>
        /// Identifies the single file or folder all held transactions refer to; it is fixed at
        /// construction and has no setter.
        /// </summary>
        private readonly string _hashKey = string.Empty;
        /// <summary>
        /// Nothing in this class adds or removes entries, so the count and indexer only reflect
        /// whatever the list already holds.
        /// </summary>
        private List<BDSyncItemTransactionRec> _transactions = new List<BDSyncItemTransactionRec>();
 
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSyncItemTransactions"/> class.
        /// </summary>
        /// <param name="hashKey">The hash key.</param>
        public BDSyncItemTransactions(string hashKey)
        {
            _hashKey = hashKey;
        }

        /// <summary>
        /// Gets the hash key.
        /// </summary>
        /// <value>The hash key.</value>
        public string HashKey
        {
            get { return _hashKey; }
        }

        /// <summary>
        /// Gets the transaction count.
        /// </summary>
        /// <value>The transaction count.</value>
        public int TransactionCount
        {
            get { return _transactions.Count; }
        }

        /// <summary>
        /// Gets the <see cref="BDSyncItemTransactionRec"/> with the specified index.
        /// </summary>
        public BDSyncItemTransactionRec this[int index]
        {
            // Throws ArgumentOutOfRangeException unless 0 <= index < TransactionCount.
            get { return _transactions[index]; }
        }

        /// <summary>
        /// Gets the transactions.
        /// </summary>
        /// <value>The transactions.</value>
        public IEnumerable<BDSyncItemTransactionRec> Transactions
        {
            // Hands out the live list, so a caller can cast it back to a List and change it.
            get { return _transactions; }
        }
    }
}
