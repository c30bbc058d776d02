using System;

using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Integer_NarrowLane_fix and doppler_velocity share the value 8, so a cast of 8 compares equal
    /// to both names.
    /// </summary>
    public enum GGAPosType
    {
        none                        = 0,         // No solution
        fixedpos                    = 1,         // Position has been fixed by the FIX POSITION command or by position averaging
        fixedheight                 = 2,         // Position has been fixed by the FIX HEIGHT/AUTO command 
        Floating_L1_ionofree        = 3,
        Floating_Narrow_Lane        = 4,
        Floating_L2                 = 5,
        Integer_NarrowLane_search   = 6,
        Integer_Nearest             = 7,
        Integer_NarrowLane_fix      = 8,

        doppler_velocity            = 8,         // Velocity computed using instantaneous Doppler
        single                      = 16,        // Single point position
        psrdiff                     = 17,        // Standard Differential solution
        waas                        = 18,        // Wide Area Augmentation System position
        ppp_converging              = 20,        // Converging TerraStar Precise Point Positioning (PPP) solution
        ppp                         = 21,        // Converged TerraStar PPP solution
        Operational                 = 22        // Solution accuracy is within UAL operational limit
    }

    /// <summary>
    /// GGA quality
    /// 
    /// Use of this log is not recommended for use with output from a PPP firmware model. Developers wanting to migrate to L-band based
    /// decision logic should use the PPPPOS log, which allows for greater flexibility in dealing with atypical operations modes, such as
    /// UAL enable/disabled state.
    /// 
    /// get from VeltaVel Firmware Reference Manual -  https://www.welterex.com/support/known-solutions/oem6-firmware-reference-manual/#ggaquality
    /// </summary>
    public class GGAQuality : GGAQualInfo, IWelterexInfo
    {
        public static string Type = "GgaQual";
        public static int Ident = 691;     

        public GGAQuality()
            : base(GGAQuality.Type)
        {
            this.Zero();
        }

        private UInt32 entries;
        GGAPosType posType;
        UInt32 pppDQI;

        public void Zero()
        {
            posType = GGAPosType.none;
            pppDQI = 0;
        }

        /// <summary>
        /// Unlike the other logs, this one does not check for queries or the message type, and it
        /// does not clear fields before parsing.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            bool isGood = true;

            try
            {
                Bytes payload = message.Data;
                BytesReader data = new BytesReader(payload);
                OrderedBinaryReader reader = new OrderedBinaryReader(data, IXMETRA.ByteOrder.PC);

                this.When = message.When;

                // Reads entries as pairs of a position type and a value. posType ends as the last
                // entry, and pppDQI holds the value from the last ppp entry seen.
                entries = reader.ReadULong();
                for (int i=0; i< entries; i++)
                {
                    posType = (GGAPosType)reader.ReadULong();
                    // Any entry with no solution makes the whole message bad, but reading
                    // continues so the rest of the payload is still consumed.
                    if (posType == GGAPosType.none)
                        isGood = false;
                        
                    if (posType == GGAPosType.ppp)
                        pppDQI = reader.ReadULong();
                    else
                        reader.ReadULong();
                }
            }
            catch (Exception)
            {
                isGood = false;
            }

            if (!isGood) this.Zero();
            return isGood;
        }

        public GGAPosType PosType { get { return posType; } }
        public UInt32 DQI { get { return pppDQI; }  }
    }
}
