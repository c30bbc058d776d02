/*
 * Installs or uninstalls a .NET service executable with installutil, and can also open or close
 * its firewall entry through a nested FirewallTransaction. Execute resolves the target against the
 * input folder. When "fromgui" is true, it runs a copy whose name ends in ".Service.exe". Unwind
 * reverses the install direction and unwinds the nested firewall step if one ran. After an
 * install, it also moves the target's folder aside with a ".failed" suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Lorlerix.FirmwareMgr
{
	public class ServiceInstallerTransaction : Transaction
	{
		public static Transaction Constructor(string name, IDictionary<string, string> parameters)
		{
			AssertParameters(parameters, "target", "action");
			return new ServiceInstallerTransaction(name, parameters);
		}

		private string target = "";
		private bool installing = true;
		private bool fromGUI;

		private FirewallTransaction firewallTXO;

		public ServiceInstallerTransaction(string name, IDictionary<string, string> parameters)
			: base(name, parameters)
		{ }


		protected override void DoExecute()
		{
			target = Parameters["target"];
			installing = Parameters["action"].ToLower() == "install";
			fromGUI = GetParameter("fromgui", "false").ToLower() == "true";
			
			bool updateFirewall = (GetParameter("updatefirewall", "false").ToLower() == "true");

			target = Path.Combine(Context.InputFolder, target);
			if (fromGUI)
			{
				// Replace affects every ".exe" occurrence in the path; for example, "app.exe"
				// becomes "app.Service.exe".
				string newTarget = target.Replace(".exe", ".Service.exe");
				Utils.EnsureCopy(target, newTarget);
				target = newTarget;
			}
			DoInstall(installing);
			if (updateFirewall)
			{
				// Parameters is modified in place and handed to the firewall transaction, which
				// reads "action" and "target" from it.
				Parameters["action"] = installing ? "open" : "close";
				Parameters["target"] = target;
				firewallTXO = new FirewallTransaction(Name + " (firewall)", Parameters);
				// Context is assigned before Execute because the firewall step combines its target
				// with Context.InputFolder.
				firewallTXO.Context = Context;
				firewallTXO.Execute();
			}

		}

		protected override void DoUnwind()
		{
			DoInstall(!installing);
			if (firewallTXO != null)
			{
				firewallTXO.Unwind();
			}

			// The folder is taken from the final target path, which is the renamed copy when
			// "fromgui" was set.
			string dir = Path.GetDirectoryName(target);
			if (installing)
			{
				string failedDir = dir + ".failed";
				Utils.EnsureRemoved(failedDir);
				Utils.EnsureMoved(dir, failedDir);
			}
		}

		private void DoInstall(bool install)
		{
			string qtarget = Utils.Quote(target);
			if (install)
			{
				Utils.Execute("c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\installutil.exe", LogOutput, qtarget);
			}
			else
			{
				Utils.Execute("c:\\WINDOWS\\Microsoft.NET\\Framework\\v2.0.50727\\installutil.exe", LogOutput, "/u", qtarget);
			}
		}
	}
}
