/*
 * Adds or removes a program in the Windows firewall allowed-program list through netsh, then reads
 * the list back to confirm the change. Execute stores the resolved target path and the requested
 * direction in fields. Unwind reuses those fields to apply the opposite action, so it relies on
 * execute having set them first.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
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
		{ }

		protected override void DoExecute()
		{
			target = System.IO.Path.Combine(Context.InputFolder, Parameters["target"]);
			// Any action other than "open", compared case-insensitively, is treated as close.
			openFirewall = Parameters["action"].ToLower() == "open";

			UpdateFirewall(openFirewall);
		}

		protected override void DoUnwind()
		{
			UpdateFirewall(!openFirewall);
		}

		private void UpdateFirewall(bool open)
		{
			string target_name = System.IO.Path.GetFileName(target);
			string qtarget = Utils.Quote(target);

			if (open)
			{
				Utils.Execute("netsh.exe", LogOutput,
                    "firewall add allowedprogram",
                    qtarget,
                    Utils.Quote(target_name),
                    "ENABLE");
            }
			else
			{
				Utils.Execute("netsh.exe", LogOutput,
					"firewall delete allowedprogram", qtarget);
			}

			// If the state read back differs from the requested one, a TransactionException is
			// thrown rather than a value returned.
			if (!EnsureAction(open))
			{
				throw new TransactionException(this,
					"Unable to " + (open ? "open" : "close") + " firewall for target " + qtarget);
			}
		}

		// Returns whether the ending state is what we wanted (will unwind/abort if not)
		private bool EnsureAction(bool shouldBeOpen)
		{
			string output = Utils.Execute("netsh.exe", "firewall show allowedprogram");
			string[] lines = output.Split(Environment.NewLine.ToCharArray());
			string lookingFor = this.target.ToLower();
			bool isOpen = false;
			foreach (string line in lines)
			{
				// A line counts only if it starts with "Enable" followed by three spaces and
				// contains the full target path, compared case-insensitively.
				if (line.StartsWith("Enable   ") && line.ToLower().Contains(lookingFor))
				{
					isOpen = true;
					break;
				}
			}
			// For a close, success means that no enabled line mentions the target.
			return isOpen == shouldBeOpen;
		}
	}

}
