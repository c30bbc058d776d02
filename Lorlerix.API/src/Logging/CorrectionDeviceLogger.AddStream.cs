using System;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// Logger set for a correction device: the streams read from the device's data ports.
	/// </summary>
	public partial class CorrectionDeviceLogger
	{
		/// <summary>
		/// Reads the stream on host:port and logs it as one more logger of the given type.
		/// </summary>
		public void AddStream(ALFStream.Type type, string host, int port)
		{
			IOLogger logger = new IOLogger(type, ALFStream.IODeviceType);
			rtcmStream = new CheckedClientSocketDevice(host, port);
			rtcmStream.OnBytes += logger.LiveBytesInput;
			loggers.Add(logger);
		}
	}
}
