using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Returns whether the message produced usable data.
    /// </summary>
    public interface IWelterexInfo
    {
        /// <summary>
        /// Read an Info from message.
        /// </summary>
        bool SetFrom(Message message);
    }
}
