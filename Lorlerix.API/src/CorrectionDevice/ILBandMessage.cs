using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Passes the sender and the L-band message.
    /// </summary>
    public delegate void LBandMessageHandler( object sender, ILBandMessage message );

    /// <summary>
    /// A message from the L-band demodulator; the ILBand* messages extend it.
    /// </summary>
    public interface ILBandMessage : Lorlerix.API.Device.IMessage { }

}
