/*
 * Reads one signal record, a signal type followed by its C/N0 value, from the shared reader.
 * Returns false on a read failure, leaving any field read before the failure set and the later one
 * at its reset value.
 */
using System;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    partial class LorlerixTrackStat
    {
        /// <summary>
        /// Cracks a series of LorlerixTrackStat Sat records into its log elements.
        /// </summary>
        public struct SatRecord
        {
            public void reset()
            {
                this.sigType = SignalType.UNKNOWN;
                this.cNo = 0;
            }

            public bool SetFrom(IXMETRA.IO.OrderedBinaryReader reader)
            {
                this.reset();
                bool rc = true;
                try
                {
                    this.sigType = (SignalType)reader.ReadULong();
                    this.cNo = reader.ReadSingle();
                }
                catch (Exception)
                {
                    return false;
                }
                return rc;
            }

            public SignalType sigType;
            public TypeHolder<float> cNo;
        }

    }
}
