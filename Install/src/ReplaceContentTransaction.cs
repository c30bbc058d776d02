/*
 * Replaces a destination file or folder with a copy of the source and keeps the old one as a
 * backup. DoExecute resolves all three paths against the input folder and stores them in fields,
 * which DoUnwind relies on, so execute must run first.
 */
using System.Collections.Generic;
using Install;
using System.IO;

namespace Install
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
        {
        }

        /// <summary>
        /// The old backup is cleared first because a folder cannot be moved onto an existing path.
        /// The destination is moved only if present, so a first install leaves no backup.
        /// </summary>
        protected override void DoExecute()
        {
            source = Path.Combine(Context.InputFolder, Parameters["source"]);
            destination = Path.Combine(Context.InputFolder, Parameters["destination"]);
            backup = Path.Combine(Context.InputFolder, GetParameter("backup", destination + ".bak"));
            // Sanity check
            Utils.AssertFileSystemTypes(source, destination);

            // Delete any existing backup, then move existing data to backup area, if it exists
            Utils.EnsureRemoved(backup);
            if (Utils.Exists(destination))
            {
                Utils.EnsureMoved(destination, backup);
            }
            // Copy source files over
            Utils.EnsureCopy(source, destination);
        }

        /// <summary>
        /// Moves the installed copy aside to "&lt;destination&gt;.failed", clearing any earlier
        /// one, then moves the backup back if one exists. For example, C:\app\cfg becomes
        /// C:\app\cfg.failed and C:\app\cfg.bak returns to C:\app\cfg.
        /// </summary>
        protected override void DoUnwind()
        {
            string failed = destination + ".failed";
            Utils.EnsureRemoved(failed);
            
            Utils.EnsureMoved(destination, failed);
            
            if (Utils.Exists(backup))
            {
                Utils.EnsureMoved(backup, destination);
            }
        }
    }

}
