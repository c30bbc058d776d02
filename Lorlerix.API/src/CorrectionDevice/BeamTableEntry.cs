/*
 * Holds one beam table row as settable properties: a string channel identifier, a name, a region
 * byte, a frequency, a data rate and an enabled flag.
 */
using System.Xml.Serialization;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
    public class BeamTableEntry
    {
        /// <summary>
        /// Resets every property except Enabled, which keeps its current value; ChannelId becomes
        /// the string "0" rather than null.
        /// </summary>
        public void Zero()
        {
            ChannelId = "0";
            Name = null;
            RegionId = 0;
            Frequency = 0;
            DataRate = 0;
        }

        public string ChannelId { get; set; }
        
        public string Name { get; set; }
        
        public byte RegionId { get; set; }

        public int Frequency { get; set; }

        public int DataRate { get; set; }

        public bool Enabled { get; set; }
    }
}
