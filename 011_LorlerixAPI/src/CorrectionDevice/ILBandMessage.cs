using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Passes the sender and the L-band message.
    /// </summary>
    public delegate void LBandMessageHandler( object sender, ILBandMessage message );

}
