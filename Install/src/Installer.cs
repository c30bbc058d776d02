/*
 * Runs an ordered list of transactions. On the first failure that is not permitted, it unwinds
 * every transaction started so far, newest first. Each step is reported through ProgressUpdate and
 * written to the log. Completed is raised once with the overall result on the thread that called
 * Install, and the same result is then returned. Subscribers are added and removed under a lock on
 * the instance. Each event delegate is copied to a local before it is invoked, so a concurrent
 * removal cannot null it mid-call.
 */
using System;
using System.Collections.Generic;

namespace Install
{
    public class Installer
    {
        /// <summary>
        /// Successful means every transaction ran. Unwound means a transaction failed and every
        /// unwind succeeded. FailedToUnwind means at least one unwind threw.
        /// </summary>
        public enum Result { Successful, Unwound, FailedToUnwind };

        public delegate void ProgressHandler(Installer installer, Transaction transaction, String progress);
        public delegate void CompletionHandler(Installer installer, Installer.Result result);

        private ProgressHandler eventProgressUpdate;
        private CompletionHandler eventCompleted;

        public event ProgressHandler ProgressUpdate
        {
            add
            {
                lock (this)
                    eventProgressUpdate += value;
            }
            remove
            {
                lock (this)
                    eventProgressUpdate -= value;
            }
        }

        public event CompletionHandler Completed
        {
            add
            {
                lock (this)
                    eventCompleted += value;
            }
            remove
            {
                lock (this)
                    eventCompleted -= value;
            }
        }
        /// <summary>
        /// Get the folder holding the installation inputs
        /// </summary>
        public String InputFolder { get; private set; }
        /// <summary>
        /// Install the specified collection of transaction objects in order, passing on the specified parameters to each as
        /// necessary
        /// </summary>
        /// <param name="transactions">The transactions to invoke in order</param>
        /// <param name="inputsFolder">Folder holding files and other items commonly used by the transactions</param>
        public Result Install(ICollection<Transaction> transactions, String inputsFolder)
        {
            Result returning = Result.Successful;
            // Set before any transaction runs. Transactions reach it through their Context, which
            // ExecuteTransaction sets to this installer.
            InputFolder = inputsFolder;
            List<Transaction> completedTransactions = new List<Transaction>();

            foreach (Transaction t in transactions)
            {
                // The transaction is added before it runs, so a failing transaction is itself
                // unwound, and first. Example: with A, B and C where C fails, the list is C, B, A
                // and the unwinds run C, then B, then A.
                completedTransactions.Insert(0, t);	// To unwind in reverse order

                if (!ExecuteTransaction(t))
                {
                    // Problem - inform the user and attempt to unwind any completed transactions
                    returning = Result.Unwound;
                    ReportProgress(null, "Unwinding installation");

                    foreach (Transaction tUnwind in completedTransactions)
                    {
                        // Attempt to unwind transaction, logging any failure and carrying on with the rest
                        try
                        {
                            ReportProgress(tUnwind, "Rolling back");
                            tUnwind.Unwind();
                        }
                        catch (Exception e)
                        {
                            // One unwind failure downgrades the result, but the loop still tries
                            // every remaining transaction.
                            returning = Result.FailedToUnwind;
                            ReportProgress(tUnwind, "Failed unwind");
                            Utils.Log(LogVerbosity.Summary, String.Format("Transaction {0} failed to unwind: {1}", tUnwind, e));
                        }
                    }

                    ReportProgress(null, "Stopping installation");
                    Utils.Log(LogVerbosity.Summary, String.Format("Stopping installation after transaction '{0}' failed", t.Name));
                    // Transactions after the failing one are never executed.
                    break;
                }
            }

            // Raised after success and after failure alike, before the result is returned.
            CompletionHandler handler = eventCompleted;
            if (handler != null)
                handler(this, returning);

            return returning;
        }

        /// <summary>
        /// Returns true when the transaction ran, or when it threw but its canfail parameter is
        /// "true"; otherwise it returns false. Transaction.Execute reads canfail before calling
        /// DoExecute, so CanFail is already set when the catch below inspects it.
        /// </summary>
        private bool ExecuteTransaction(Transaction transaction)
        {
            bool completed = false;
            try
            {
                transaction.Context = this;

                // The log line lists every parameter, e.g. "Executing 'Copy files'. Input
                // parameters : 'source' = 'a' : 'target' = 'b'".
                String executing = "Executing '" + transaction.Name + "'.";

                if (transaction.Parameters.Count > 0)
                    executing += " Input parameters";
                foreach (KeyValuePair<String, String> parameter in transaction.Parameters)
                    executing += " : '" + parameter.Key + "' = '" + parameter.Value + "'";

                ReportProgress(transaction, "Executing");
                Utils.Log(LogVerbosity.Detailed, executing);
                transaction.Execute();

                ReportProgress(transaction, "Complete");
                completed = true;
            }
            catch (Exception e)
            {
                if (transaction.CanFail)
                {
                    ReportProgress(transaction, "Complete (permitted failure)");
                    completed = true;
                }
                else
                {
                    ReportProgress(transaction, "Failed execution");
                    Utils.Log(LogVerbosity.Detailed, String.Format("Transaction {0} failed execution: {1}", transaction, e));
                }
            }

            return completed;
        }

        private void ReportProgress(Transaction transaction, String message)
        {
            // Messages without a transaction omit the bracketed name, e.g. "Progress update:
            // Unwinding installation" versus "Progress update (Copy files): Executing".
            String transName = (transaction != null) ? " (" + transaction.Name + ")" : "";
            Utils.Log(LogVerbosity.Summary, String.Format("Progress update{0}: {1}", transName, message));

            ProgressHandler handler = eventProgressUpdate;
            if (handler != null)
                handler(this, transaction, message);
        }
    }
}
