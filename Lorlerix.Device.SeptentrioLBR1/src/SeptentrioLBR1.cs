/*
 * Builds the LBR1 controller on the standard L-band base. It wraps the given settings so the
 * control type is "SEPTENTRIO", takes the port from the original LBR1Port and registers a Factory.
 */
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;

namespace Lorlerix.Device.SeptentrioLBR1
{
	public class SeptentrioLBR1 : StdLBandController
	{
		public SeptentrioLBR1(int threadID, ILBandSettings lbandSettings, ILoggingSettings loggingSettings, int id)
			: base(threadID, new LBR1Settings(lbandSettings), loggingSettings, id)
		{
			Status.Port = lbandSettings.LBR1Port;
			moduleInfo.DisplayName = "LBR1";

			Industry.Add(new Factory());
		}
	}

}
