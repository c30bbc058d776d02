using System;
using System.Collections.Generic;

namespace Install
{
    public class TransactionException : Exception
    {
        public TransactionException(Transaction transaction, string message)
            : base("Transaction error for TXO " + transaction.Name + ":\n" + message)
        {
            this.Transaction = transaction;
        }

        public TransactionException(Transaction transaction, string message, Exception innerException)
            : base("Transaction error for TXO " + transaction.Name + ": " + message, innerException)
        {
            this.Transaction = transaction;
        }

        /// <summary>
        /// Transaction that caused this exception to be raised
        /// </summary>
        public Transaction Transaction { get; set; }
    }

    /// <summary>
    /// Abstract base-class that can be overridden to add new functionality to the installer progress
    /// </summary>
    public abstract class Transaction
    {
        /// <summary>
        /// Basic constructor for the Transaction class, from which all transaction objects should descend
        /// </summary>
        /// <param name="name">Human-readable name describing the transactional operation being performed</param>
        /// <param name="parameters">Arbitrary parameters needed by the transaction implementation</param>
        public Transaction(String name, IDictionary<String, String> parameters)
        {
            this.Name = name;
            // The parameters are copied so later changes to the caller's dictionary do not affect
            // this transaction.
            this.Parameters = new Dictionary<String, String>(parameters);
            Context = null;
        }

        /// <summary>
        /// Human-readable name for this transaction
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Parameters needed for this transaction's operation
        /// </summary>
        public IDictionary<String, String> Parameters { get; private set; }

        /// <summary>
        /// The installer running this transaction
        /// </summary>
        public Installer Context { get; set; }
        /// <summary>
        /// Whether a failure of this transaction is permitted
        /// </summary>
        public Boolean CanFail { get; private set; }


        /// <summary>
        /// Execute the transaction's functionality
        /// </summary>
        public void Execute()
        {
            // Both Execute and Unwind need the installer that runs them. Installer sets Context
            // before Execute, and Unwind relies on the same object having been executed first.
            if (this.Context == null)
                throw new TransactionException(this, "No installation context defined");

            // Only the exact lowercase string "true" enables a permitted failure.
            CanFail = GetParameter("canfail", "false") == "true";
            DoExecute();
        }

        /// <summary>
        /// Unwind the actions made by 'Execute', to restore previous state in the event that a later transaction
        /// within a sequence fails
        /// </summary>
        public void Unwind()
        {
            if (this.Context == null)
                throw new TransactionException(this, "No installation context defined");

            DoUnwind();
        }

        # region implementation

        /// <summary>
        /// Implements a transaction's execution functionality
        /// </summary>
        protected abstract void DoExecute();


        /// <summary>
        /// Implements the unwinding of a transaction's execution functionality
        /// </summary>
        protected abstract void DoUnwind();

        #endregion


        /// <summary>
        /// Get the value of a specified parameter, or a default value if not defined
        /// </summary>
        /// <param name="parameter">Name of the required parameter</param>
        /// <param name="defaultValue">Value to use if parameter value not specified</param>
        /// <returns>The requested parameter value</returns>
        protected String GetParameter(String parameter, String defaultValue)
        {
            // Key lookup is case-sensitive, using the default comparer.
            if (Parameters.ContainsKey(parameter))
                return Parameters[parameter];
            else
                return defaultValue;
        }

        /// <summary>
        /// Helper function for transactions to define required items in in the passed collection
        /// </summary>
        /// <param name="parameters">Collection of inputs given to the transaction</param>
        /// <param name="assertions">Required parameters</param>
        protected static void AssertParameters(IDictionary<String, String> parameters, params String[] assertions)
        {
            // Check all the assertions (required keys) are in the passed dictionary
            foreach (String assertion in assertions)
            {
                // Only the key's presence is checked, so an empty value passes.
                if (!parameters.ContainsKey(assertion))
                    throw new System.ArgumentException("Input parameter not defined", assertion);
            }
        }

        // Useful for callbacks from starter
        protected void LogOutput(ProcessStarter processStarter, String text)
        {
            // Report child process data at detailed verbosity
            Utils.Log(LogVerbosity.Detailed, "Program output: " + text);
        }

        public override string ToString()
        {
            return this.Name;
        }
   }
}
