/*
 * Replaces a destination with new content, then lays the previous content back over it. DoExecute
 * builds two child steps on the same context. The first, a ReplaceContentTransaction, moves the
 * old destination to the backup path and copies the source in. The second, a
 * CopyExistingTransaction, copies that backup onto the destination, but only if a backup was made.
 * Unwind calls them in reverse order: the merge step keeps its copies and the replace step
 * restores the backup.
 */
using System;
using System.Collections.Generic;
using Install;
using System.IO;

namespace Install
{
    public class MergeContentTransaction : Transaction
    {
        private ReplaceContentTransaction copier;
        private CopyExistingTransaction merger;

        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new MergeContentTransaction(name, parameters);
        }

        public MergeContentTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            // Expand paths
            string destination = Path.Combine(Context.InputFolder, Parameters["destination"]);
            string backup = Path.Combine(Context.InputFolder, GetParameter("backup", destination + ".bak"));

            // The paths are written back as absolute paths so the child steps, which combine them
            // with the input folder again, get the same paths; Path.Combine returns an absolute
            // second argument unchanged.
            Parameters["destination"] = destination;
            Parameters["backup"] = backup;

            copier = new ReplaceContentTransaction(Name + " (copy)", Parameters);
            copier.Context = Context;

            // A copy is made so that pointing "source" at the backup does not change the
            // parameters the replace step uses.
            Dictionary<string, string> altParams = new Dictionary<string, string>(Parameters);
            altParams["source"] = backup;
            merger = new CopyExistingTransaction(Name + " (merge)", altParams);
            merger.Context = Context;

            try
            {
                copier.Execute();
                merger.Execute();
            }
            catch (Exception error)
            {
                // Wraps any failure in a child step so it is reported against this step.
                throw new TransactionException(this, "Exception in delegated transaction", error);
            }
        }

        protected override void DoUnwind()
        {
            merger.Unwind();
            copier.Unwind();
        }
    }
}
