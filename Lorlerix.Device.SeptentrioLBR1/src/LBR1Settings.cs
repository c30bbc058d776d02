/*
 * Holds the connection settings and age thresholds for an LBR1, with defaults set in the
 * parameterless constructor. The copying constructor takes every value from another settings
 * object except ControlType, which it always forces to "SEPTENTRIO". LBR1Port is not copied there
 * and stays null.
 */
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
	public class LBR1Settings : Lorlerix.API.CorrectionDevice.ILBandSettings
	{
		public LBR1Settings()
		{
			ControlNmr     = 1;
			ControlHost    = "localhost";
			ControlPort    = "9003";
			ControlLogging = "true";
			ControlType    = "SEPTENTRIO";
			LBandErrorAge   = 90.0;
			LBandWarningAge = 60.0;
		}

		public LBR1Settings(ILBandSettings original)
		{
			this.ControlNmr = original.ControlNmr;
			this.ControlHost = original.ControlHost;
			this.ControlPort = original.ControlPort;
			this.ControlLogging = original.ControlLogging;
			this.ControlType = "SEPTENTRIO";
			this.LBandErrorAge = original.LBandErrorAge;
			this.LBandWarningAge = original.LBandWarningAge;
		}

		#region ILBandSettings Members

		public int ControlNmr { get; set; }
		public string ControlHost { get; set; }
		public string ControlPort { get; set; }
		public string ControlLogging { get; set; }
		/// <summary>
		/// Only the constructors can set this value, so it is always "SEPTENTRIO".
		/// </summary>
		public string ControlType { get; private set; }

		public double LBandErrorAge { get; set; }
		public double LBandWarningAge { get; set; }

		public string LBR1Port { get; set; }

		#endregion
	}
}
