/*
 * Removes each path that Utils.Glob matches for the source pattern under the input folder.
 * DoUnwind is empty, so unwinding this transaction restores nothing.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
    public class RemoveTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source" });
            return new RemoveTransaction(name, parameters);
        }

        public RemoveTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters) { }

        protected override void DoExecute()
        {
            string source = Parameters["source"];

            List<string> matches = Utils.Glob(source, Context.InputFolder);
            foreach (string f in matches)
            {
                Utils.EnsureRemoved(f);
            }
        }

        protected override void DoUnwind()
        {
        }
    }
}
