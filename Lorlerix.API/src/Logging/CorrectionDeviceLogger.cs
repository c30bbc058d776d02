/*
 * Holds a list of loggers together with a correction device configuration and a timer, and exposes
 * the list through a count, an index and enumeration.
 */
using System;

using IXMETRA;

using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// Logger set for a correction device.
	/// </summary>
	public partial class CorrectionDeviceLogger : ILoggerSet
	{
		#region Data

		private ICorrectionDeviceConfig correctionDevice;
		private CheckedClientSocketDevice rtcmStream;

		private System.Collections.Generic.List<ILogger> loggers;

		private IXMETRA.Timer timer;
		#endregion

		#region Construction
		/// <summary>
		/// Setup a template with which to create local logger sets.
		/// </summary>
		public CorrectionDeviceLogger(Timer timer)
		{
			// The timer is stored as passed, and the logger list starts empty, so Count is 0 until
			// loggers are added.
			this.timer = timer;
			this.loggers = new System.Collections.Generic.List<ILogger>();
		}
		#endregion


		#region CorrectionDevice
		/// <summary>
		/// Gets or sets the correction device object.
		/// </summary>
		public ICorrectionDeviceConfig CorrectionDevice
		{
			get { return correctionDevice; }
			set { SetCorrectionDevice(value); }
		}

		void SetCorrectionDevice(ICorrectionDeviceConfig value)
		{
			// This is a reference comparison, so assigning the object already held does nothing;
			// null is accepted and clears the device.
			if(correctionDevice == value) return;

			correctionDevice = value;
		}

		#endregion


		#region AddStream

		/// <summary>
		/// This port-only form targets the local machine by passing "localhost" as the host to the
		/// overload that takes a host.
		/// </summary>
		public void AddStream(IXMETRA.IO.ALFStream.Type type, int port)
		{
			AddStream(type, "localhost", port);
		}

		#endregion



		
		#region IArray

		public int Count
		{
			get { return loggers.Count; }
		}

		/// <summary>
		/// The index must lie in 0..Count-1; the list throws for any other value.
		/// </summary>
		public ILogger this[int index]
		{
			get { return loggers[index]; }
		}

		public System.Collections.Generic.IEnumerator<ILogger> GetEnumerator()
		{
			return loggers.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

	}
}
