/*
 * Exception that records the transaction step it was raised for and can wrap the underlying
 * exception; FirewallTransaction and MergeContentTransaction throw it.
 */
using System;

namespace Install {
    /// <summary>
    /// Special exception class to support wrapping transaction-specific exceptions
    /// </summary>
    public class TransactionException : Exception {
        Transaction transaction;

        public TransactionException(Transaction step, string message)
            : base(message) {
            this.transaction = step;
        }

        /// <summary>
        /// Keeps innerException so the original failure can still be reached from the wrapper.
        /// </summary>
        public TransactionException(Transaction step, string message, Exception innerException)
            : base(message, innerException) {
            this.transaction = step;
        }
    }
}
