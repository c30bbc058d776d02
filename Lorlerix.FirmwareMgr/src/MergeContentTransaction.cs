/*
 * Runs two delegated transactions in order on the same context. The first is a
 * ReplaceContentTransaction built from this transaction's own parameters, with destination and
 * backup rewritten to full paths. The second is a CopyExistingTransaction whose source is that
 * backup path. An exception from either is wrapped in a TransactionException, and unwind undoes
 * the second stage before the first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Lorlerix.FirmwareMgr
{
    public class MergeContentTransaction : Transaction
    {
        private ReplaceContentTransaction copier;
        private CopyExistingTransaction merger;

        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source", "destination" });
            return new MergeContentTransaction(name, parameters);
        }

        public MergeContentTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters) { }

        protected override void DoExecute()
        {
            string destination = Path.Combine(Context.InputFolder, Parameters["destination"]);
            string backup = Path.Combine(Context.InputFolder, GetParameter("backup", destination + ".bak"));

            // These are written back into Parameters itself, so the copier receives the resolved
            // paths. Example: destination "cfg.xml" with InputFolder "C:\fw" becomes
            // "C:\fw\cfg.xml", and the default backup becomes "C:\fw\cfg.xml.bak".
            Parameters["destination"] = destination;
            Parameters["backup"] = backup;
            copier = new ReplaceContentTransaction(Name + " (copy)", Parameters);
            copier.Context = Context;
            
            // This is a separate dictionary, so changing source here leaves the parameters the
            // copier was built with untouched.
            Dictionary<string, string> new_parameters = new Dictionary<string, string>(Parameters);
            new_parameters["source"] = backup;
            //second stage needs to insert content from backup into destination
            merger = new CopyExistingTransaction(Name + " (merge)", new_parameters);
            merger.Context = Context;

            try
            {
                copier.Execute();
                merger.Execute();
            }
            catch (Exception e)
            {
                throw new TransactionException(this, "Exception in delegated transaction", e);
            }
        }
        /// <summary>
        /// Unwinds in the reverse of execution order.
        /// </summary>
        protected override void DoUnwind()
        {
            merger.Unwind();
            copier.Unwind();
        }
    }
}
