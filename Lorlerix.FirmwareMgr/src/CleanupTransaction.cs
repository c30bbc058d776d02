/*
 * Removes every path that Utils.Glob matches for the filter, in the source folder under the input
 * folder and in each folder below it. Unwinding restores nothing.
 */
using System.IO;
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
    public class CleanupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source" });
            Transaction.AssertParameters(parameters, new string[] { "filter" });
            return new CleanupTransaction(name, parameters);
        }

        public CleanupTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters) { }

        protected override void DoExecute()
        {
            string source = Parameters["source"];
            string filter = Parameters["filter"];

            ProcessDirectory(Path.Combine(Context.InputFolder, source), filter);
        }

        /// <summary>
        /// Removes this folder's matches before listing its subfolders and recursing into each one.
        /// Example: source "logs" with filter "*.tmp" handles InputFolder\logs first, then every
        /// folder beneath it, depth first.
        /// </summary>
        private void ProcessDirectory(string directory, string filter)
        {
            List<string> matches = Utils.Glob(filter, directory);
            foreach (string f in matches)
            {
                Utils.EnsureRemoved(f);
            }
            foreach (string dir in Directory.GetDirectories(directory))
            {
                ProcessDirectory(dir, filter);
            }
        }

        /// <summary>
        /// Empty on purpose, so removed files are not brought back.
        /// </summary>
        protected override void DoUnwind()
        {
        }
    }
}
