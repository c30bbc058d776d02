/*
 * Copies the entries that the "source" patterns name in the input folder to a "destination"
 * resolved against the same folder. Glob expands the '|'-separated patterns, and each result goes
 * through Utils.EnsureCopy, which copies into the destination when it is an existing directory.
 * CopyExistingTransaction reuses this path with forceCopy cleared, so literal names, which Glob
 * returns whether or not they exist, are skipped when missing. Unwind leaves the copies in place.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Install
{
    public class CopyTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new CopyTransaction(name, parameters);
        }

        /// <summary>
        /// When true, every globbed path is copied; when false, only paths that exist are copied.
        /// </summary>
        protected bool forceCopy = true;

        public CopyTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            string source = Parameters["source"];
            string destination = Path.Combine(Context.InputFolder, Parameters["destination"]);

            List<string> files = Utils.Glob(source, Context.InputFolder);

            // copy all files
            foreach (string file in files)
            {
                // With forceCopy set, a missing literal name reaches EnsureCopy, which takes it
                // for a directory and fails when listing it.
                if (forceCopy || Utils.Exists(file))
                {
					Utils.EnsureCopy(file, destination);
                }
            }
        }

        protected override void DoUnwind()
        {
            // nothing to do
        }
    }

	#region operates like copy transaction except file is only copied when it already exists
	public class CopyExistingTransaction : CopyTransaction
	{
		public static new Transaction Constructor(string name, IDictionary<string, string> parameters)
		{
			AssertParameters(parameters, "source", "destination");
			return new CopyExistingTransaction(name, parameters);
		}
		public CopyExistingTransaction(string name, IDictionary<string, string> parameters)
			: base(name, parameters)
		{
			forceCopy = false;
		}
	}
	#endregion
}
