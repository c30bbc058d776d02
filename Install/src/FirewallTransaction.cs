/*
 * Adds a program to, or removes it from, the Windows firewall allowed-program list through netsh,
 * then checks the result. DoExecute resolves "target" against the input folder and reads "action":
 * "open" in any case opens, and anything else closes. It stores both in fields so DoUnwind can
 * apply the opposite action. After each change EnsureAction reads the list back and throws a
 * TransactionException if the target's state differs from the one requested.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Install
{
    public class FirewallTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "target", "action");
            return new FirewallTransaction(name, parameters);
        }

        private string target = "";
        private bool openFirewall = true;

        public FirewallTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            target = Path.Combine(Context.InputFolder, Parameters["target"]);
            // For example, "Open" gives true, while "close" or "remove" gives false.
            openFirewall = Parameters["action"].ToLower() == "open";

            UpdateFirewall(openFirewall);
        }

        protected override void DoUnwind()
        {
            UpdateFirewall(!openFirewall);
        }

        private void UpdateFirewall(bool open)
        {
            string name = Path.GetFileName(target);
            string quotedTarget = Utils.Quote(target);
            if (open)
            {
                // The display name is the target's file name, for example "svc.exe" for
                // C:\app\svc.exe.
                Utils.Execute("netsh.exe", new ProcessStarter.StreamOutHandler(LogOutput), "firewall add allowedprogram", quotedTarget, Utils.Quote(name), "ENABLE");
            }
            else
            {
                Utils.Execute("netsh.exe", new ProcessStarter.StreamOutHandler(LogOutput), "firewall delete allowedprogram", quotedTarget);
            }

            // make sure firewall accepted our request
            if (!EnsureAction(open))
            {
                throw new TransactionException(this, "Unable to " + (open ? "open" : "close") + " firewall for target " + quotedTarget);
            }
        }

        /// <summary>
        /// Returns true when the target's listed state matches shouldBeOpen. A target counts as
        /// open only if some line starts with "Enable" followed by three spaces and contains the
        /// target path, compared case-insensitively. Missing or disabled entries count as closed.
        /// </summary>
        private bool EnsureAction(bool shouldBeOpen)
        {
            string firewallInfo = Utils.Execute("netsh.exe", "firewall show allowedprogram");
            // Splitting on both newline characters leaves empty entries between "\r" and "\n";
            // these fail the prefix test and are ignored.
            string[] allowedPrograms = firewallInfo.Split(Environment.NewLine.ToCharArray());

            string lcTarget = target.ToLower();
            bool isOpen = false;
            foreach (string entry in allowedPrograms)
            {
                if (entry.StartsWith("Enable   ") && entry.ToLower().Contains(lcTarget))
                {
                    isOpen = true;
                    break;
                }
            }

            return isOpen == shouldBeOpen;
        }
    }
}
