/*
 * Copies a source file under the context's input folder to a backup path, after calling
 * Utils.EnsureRemoved on any earlier backup, and removes that backup again on unwind. DoExecute
 * keeps both resolved paths in fields so that DoUnwind targets the same file.
 */
using System.IO;
using System.Collections.Generic;
using IXMETRA.IO;

namespace Lorlerix.FirmwareMgr
{
    public class BackupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            Transaction.AssertParameters(parameters, new string[] { "source" });
            return new BackupTransaction(name, parameters);
        }

        private string source = "";
        private string backup = "";

        public BackupTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters) { }

        protected override void DoExecute()
        {
            source = Path.Combine(Context.InputFolder, Parameters["source"]);
            // Example: with InputFolder "C:\fw" and source "app.bin", source becomes
            // "C:\fw\app.bin" and the default backup becomes "C:\fw\app.bin.bak". Path.Combine
            // returns that rooted second argument unchanged.
            backup = Path.Combine(Context.InputFolder, GetParameter("backup", source + ".bak"));

            Utils.AssertFileSystemTypes(source, backup);
            Utils.EnsureRemoved(backup);
            Utils.EnsureCopy(source, backup);
        }
        protected override void DoUnwind()
        {
            Utils.EnsureRemoved(backup);
        }
    }
}
