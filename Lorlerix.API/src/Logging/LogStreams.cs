/*
 * Declares shared logging stream type descriptors, each pairing an ALFStream ident with a display
 * label.
 */
using System;

namespace Lorlerix.API.Logging
{
  public static class LogStreams 
	{
    public static IXMETRA.IO.ALFStream.Type RTCMa = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "LBand Primary RTCM");
    public static IXMETRA.IO.ALFStream.Type RTCMb = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "LBand Secondary RTCM");
    public static IXMETRA.IO.ALFStream.Type MF = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "MF RTCM");
    public static IXMETRA.IO.ALFStream.Type HF = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "HF RTCM");
    public static IXMETRA.IO.ALFStream.Type UHF = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "UHF RTCM");
    /// <summary>
    /// RTCMDevice and GNSSDevice take the IODeviceType ident while the other six take the
    /// IODataType ident. The fields are static but not readonly, so any code can replace them.
    /// </summary>
    public static IXMETRA.IO.ALFStream.Type RTCMDevice = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODeviceType.Ident, "RTCM Device");
    public static IXMETRA.IO.ALFStream.Type GNSS = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODataType.Ident, "GPS Receiver : IO");
    public static IXMETRA.IO.ALFStream.Type GNSSDevice = new IXMETRA.IO.ALFStream.Type(IXMETRA.IO.ALFStream.IODeviceType.Ident, "GNSS Device");
	}
}
