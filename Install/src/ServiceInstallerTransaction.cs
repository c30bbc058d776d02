/*
 * Installs or uninstalls a .NET service executable with installutil and can also open or close its
 * firewall entry. DoExecute resolves "target" and reads "action": "install" in any case installs,
 * and anything else uninstalls. The "fromgui" and "updatefirewall" flags count only when they
 * equal "true", ignoring case. Unwind runs installutil the opposite way, unwinds the firewall
 * child if one was created, and after an install moves the target's folder aside.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Install
{
    public class ServiceInstallerTransaction : Transaction
    {
        private bool fromGUI;
        private FirewallTransaction firewallTXO;

        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "target", "action");
            return new ServiceInstallerTransaction(name, parameters);
        }

        private string target = "";
        private bool installing = true;

        public ServiceInstallerTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            target = Parameters["target"];
            installing = Parameters["action"].ToLower() == "install";
            fromGUI = GetParameter("fromgui", "false").ToLower() == "true";
            bool updateFirewall = GetParameter("updatefirewall", "false").ToLower() == "true";

            target = Path.Combine(Context.InputFolder, target);

            // Transform source if operation is triggered by GUI
            if (fromGUI)
            {
                // Every ".exe" in the path is replaced, case-sensitively. For example,
                // C:\app\Svc.exe is copied to C:\app\Svc.Service.exe, which is then installed
                // instead.
                string guiTarget = target.Replace(".exe", ".Service.exe");
                Utils.EnsureCopy(target, guiTarget);
                target = guiTarget;
            }

            // Install service
            DoInstall(installing);

            // Update firewall
            if (updateFirewall)
            {
                // The shared parameters are overwritten so the firewall child sees "open" or
                // "close" and the absolute target, which Path.Combine keeps unchanged.
                Parameters["action"] = installing ? "open" : "close";
                Parameters["target"] = target;
                firewallTXO = new FirewallTransaction(Name + " (firewall)", Parameters);
                firewallTXO.Context = Context;
                firewallTXO.Execute();
            }
        }

        protected override void DoUnwind()
        {
            // Unwind service installation
            DoInstall(!installing);

            // Unwind firewall
            if (firewallTXO != null)
            {
                firewallTXO.Unwind();
            }

            // For example, target C:\app\Svc.exe gives C:\app. That folder is moved to
            // C:\app.failed after any older C:\app.failed is removed, because a folder cannot be
            // moved onto an existing path.
            string dir = Path.GetDirectoryName(target);
            if (installing)
            {
                // Since folder was installed, 'failed' folder contents should be cleared before moving
                string failed = dir + ".failed";
                Utils.EnsureRemoved(failed);
                Utils.EnsureMoved(dir, failed);
            }
        }

        /// <summary>
        /// installutil receives the quoted target, with "/u" placed first when uninstalling;
        /// Utils.Execute sets AllowNonZeroExit to false for the run.
        /// </summary>
        private void DoInstall(bool install)
        {
            string quotedTarget = Utils.Quote(target);
            if (install)
            {
                Utils.Execute("c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\installutil.exe", new ProcessStarter.StreamOutHandler(LogOutput), quotedTarget);
            }
            else
            {
                Utils.Execute("c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\installutil.exe", new ProcessStarter.StreamOutHandler(LogOutput), "/u", quotedTarget);
            }
        }
    }
}
