/*
 * Replaces a destination file with a copy of a source file and keeps the old destination as a
 * backup, so unwind can restore it. Execute sets the three path fields that unwind later reads.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
	public class ReplaceContentTransaction : Transaction
	{
		public static Transaction Constructor(string name, IDictionary<string, string> parameters)
		{
			AssertParameters(parameters, "source", "destination");
			return new ReplaceContentTransaction(name, parameters);
		}

		private string source = "";
		private string destination = "";
		private string backup = "";

		public ReplaceContentTransaction(string name, IDictionary<string, string> parameters)
			: base(name, parameters)
		{ }

		protected override void DoExecute()
		{
			source = System.IO.Path.Combine(Context.InputFolder, Parameters["source"]);
			destination = System.IO.Path.Combine(Context.InputFolder, Parameters["destination"]);
			// The backup path defaults to the destination path followed by ".bak".
			backup = System.IO.Path.Combine(Context.InputFolder, GetParameter("backup", destination + ".bak"));

			Utils.AssertFileSystemTypes(source, destination);
			
			// Any earlier backup is removed before the current destination is moved into its
			// place.
			Utils.EnsureRemoved(backup);
			
			if (Utils.Exists(destination))
			{
				Utils.EnsureMoved(destination, backup);
			}
			Utils.EnsureCopy(source, destination);
		}

		protected override void DoUnwind()
		{
			// The installed copy is kept beside the destination with a ".failed" suffix instead of
			// being deleted. After that, the backup is moved back, if one was made.
			string failure = destination + ".failed";
			Utils.EnsureRemoved(failure);
			Utils.EnsureMoved(destination, failure);
			if (Utils.Exists(backup))
			{
				Utils.EnsureMoved(backup, destination);
			}
		}
	}
}
