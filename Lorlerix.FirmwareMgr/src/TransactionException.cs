/*
 * Exception that carries the Transaction that failed and puts its name into the message. Without
 * an inner exception the message goes on a new line after the name; with one, it follows ": " on
 * the same line.
 */
using System;

namespace Lorlerix.FirmwareMgr
{
    public class TransactionException : Exception
    {
        public TransactionException(Transaction transaction, string message)
            : base("Transaction error for TXO " + transaction.Name + ":\n" + message)
        {
            Transaction = transaction;
        }

        public TransactionException(Transaction transaction, string message, Exception innerException)
            : base("Transaction error for TXO " + transaction.Name + ": " + message, innerException)
        {
            Transaction = transaction;
        }

        public Transaction Transaction { get; set; }
    }
}
