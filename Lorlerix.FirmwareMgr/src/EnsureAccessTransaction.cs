/*
 * Defines a transaction type whose factory requires "path" and "user" parameters before
 * construction; its execute and unwind steps perform no work.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
{
	public class EnsureAccessTransaction : Transaction
	{
		public static Transaction Constructor(string name, IDictionary<string, string> parameters)
		{
			AssertParameters(parameters, "path", "user");
			return new EnsureAccessTransaction(name, parameters);
		}

		public EnsureAccessTransaction(string name, IDictionary<string, string> parameters)
			: base(name, parameters)
		{ }

		protected override void DoExecute()
		{

		}

		protected override void DoUnwind()
		{

		}
	}
}
