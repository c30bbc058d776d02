/*
 * Copies each path that Utils.Glob matches for the source pattern under the input folder to the
 * destination path under that folder. DoUnwind does nothing, so copies are not undone.
 */
using System.IO;
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
    public class CopyTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source", "destination" });
            return new CopyTransaction(name, parameters);
        }

        /// <summary>
        /// CopyExistingTransaction sets this to false; a match is then copied only if Utils.Exists
        /// reports it.
        /// </summary>
        protected bool forceCopy = true;

        public CopyTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters) { }

        protected override void DoExecute()
        {
            string source = Parameters["source"];
            string destination = Path.Combine(Context.InputFolder, Parameters["destination"]);

            // The source is passed as a raw pattern with InputFolder as its base, while the
            // destination is first combined into a full path.
            List<string> matches = Utils.Glob(source, Context.InputFolder);
            foreach (string f in matches)
            {
                if (forceCopy || Utils.Exists(f))
                {
                    Utils.EnsureCopy(f, destination);
                }
            }
        }

        protected override void DoUnwind()
        {
        }
    }
}
