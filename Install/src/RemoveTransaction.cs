/*
 * Deletes every entry that the "source" patterns name in the input folder, using Glob to expand
 * '|'-separated and '*' patterns and EnsureRemoved for each result. Literal names that do not
 * exist are skipped quietly. Unwind restores nothing.
 */
using System.Collections.Generic;
using Install;

namespace Install
{
    public class RemoveTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            return new RemoveTransaction(name, parameters);
        }

        public RemoveTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            string source = Parameters["source"];

            List<string> files = Utils.Glob(source, Context.InputFolder);

            // remove all files
            foreach (string file in files)
            {
				Utils.EnsureRemoved(file);
			}
		}

		protected override void DoUnwind()
        {
            // nothing else to do
        }
    }
}
