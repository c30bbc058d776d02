/*
 * Deletes everything that matches a filter under a source folder, at every depth. The constructor
 * requires "source" and "filter". DoExecute resolves the source against the input folder and
 * passes it to ProcessDirectory, which globs the current folder, removes the matches and then
 * recurses into each remaining subdirectory. Nothing is restored on unwind.
 */
using System.Collections.Generic;
using Install;
using System.IO;

namespace Install
{
    public class CleanupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            AssertParameters(parameters, "filter");

            return new CleanupTransaction(name, parameters);
        }

        public CleanupTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            string path = Parameters["source"];
            string filter = Parameters["filter"];
            ProcessDirectory(Path.Combine(Context.InputFolder, path), filter);
        }

        /// <summary>
        /// Matches are removed before subdirectories are listed, so a matched directory is deleted
        /// whole and not descended into. A filter without '*' names one entry per folder, and
        /// EnsureRemoved skips it when it is absent.
        /// </summary>
        private void ProcessDirectory(string directory, string filter)
        {
            List<string> toRemove = Utils.Glob(filter, directory);
            foreach (string file in toRemove)
            {
                Utils.EnsureRemoved(file);
            }

            foreach (string dir in Directory.GetDirectories(directory))
            {
                ProcessDirectory(dir, filter);
            }
        }

        protected override void DoUnwind()
        {
            // nothing else to do
        }
    }
}
