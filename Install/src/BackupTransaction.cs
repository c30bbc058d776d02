using System.Collections.Generic;
using Install;
using System.IO;

namespace Install
{
    /// <summary>
    /// Copies source to a backup path, which defaults to source plus ".bak". The source is left
    /// untouched.
    /// </summary>
    public class BackupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            return new BackupTransaction(name, parameters);
        }

        private string source = "";
        private string backup = "";

        public BackupTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            source = Path.Combine(Context.InputFolder, Parameters["source"]);
            backup = Path.Combine(Context.InputFolder, GetParameter("backup", source + ".bak"));
            // Sanity check
            Utils.AssertFileSystemTypes(source, backup);

            // Delete any existing backup, then copy files
            Utils.EnsureRemoved(backup);
            // Any old backup was removed first, so a directory copy does not merge into stale
            // contents.
            Utils.EnsureCopy(source, backup);
        }

        /// <summary>
        /// Removing the backup is enough, because the source was never changed.
        /// </summary>
        protected override void DoUnwind()
        {
            // Delete the backup path
            Utils.EnsureRemoved(backup);
            // No need to copy it back to source since it was not removed in forward execution
        }
    }
}
