using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Read the subsidiary "base SV info" block.
    /// </summary>
    public interface ISatInfoBaseSV
    {
        /// <summary>
        /// Read the block of the given length from the reader.
        /// </summary>
        bool SetFrom(OrderedBinaryReader reader, int length);
    }
}
