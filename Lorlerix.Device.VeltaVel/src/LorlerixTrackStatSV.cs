/*
 * Decodes one tracked-satellite entry: system, packed satellite id, status word, azimuth,
 * elevation and a counted series of per-signal records. It exposes the id, channel and status bits
 * as properties.
 */
using System;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    partial class LorlerixTrackStat
    {
        /// <summary>
        /// Cracks a series of LorlerixTrackStat SV records into its log elements.
        /// </summary>
        public class SV
        {
            public SV()
            {
                this.system = LorlerixSystemType.NONE;
                this.satId = 0;
                this.status = 0;
                this.azimuth = 0;
                this.elevation = 0;
                this.satRecords = new System.Collections.Generic.List<Lorlerix.Device.VeltaVel.LorlerixTrackStat.SatRecord>();
            }

            /// <summary>
            /// Fields are read in a fixed order from the shared reader, then numDataLogs
            /// SatRecords. Any failure returns false without undoing fields or records already
            /// read. satRecords is created only in the constructor, so repeated calls append to it.
            /// </summary>
            public virtual bool SetFrom(IXMETRA.IO.OrderedBinaryReader reader)
            {
                try
                {
                    this.system = (LorlerixSystemType)reader.ReadULong();
                    this.satId = reader.ReadULong();
                    this.status = reader.ReadULong();
                    this.azimuth = reader.ReadSingle();
                    this.elevation = reader.ReadSingle();

                    UInt32 numDataLogs = reader.ReadULong();
                    for (int i = 0; i < (long)numDataLogs; ++i)
                    {
                        SatRecord satRecord = new SatRecord();
                        if (!satRecord.SetFrom(reader))
                        {
                            return false;
                        }
                        this.satRecords.Add(satRecord);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// The id is the low 8 bits of satId; for example, 0x0305 gives 5.
            /// </summary>
            public TypeHolder<short> id
            {
                get
                {
                    return System.Convert.ToInt16(this.satId & 0xFF);
                }
            }

            /// <summary>
            /// channel is bits 8 to 15 of satId, shifted down. For example, 0x0305 gives
            /// 3.
            /// </summary>
            public TypeHolder<short> channel
            {
                get
                {
                    return System.Convert.ToInt16((this.satId & 0xFF00) >> 8);
                }
            }

            /// <summary>
            /// True only when bit 0 of the status word is set.
            /// </summary>
            public bool goodHealth
            {
                get
                {
                    if ((this.status & 0x00000001) != 0x00000001)
                    {
                        return false;
                    }
                    return true;
                }
            }
            /// <summary>
            /// True only when bit 1 of the status word is set.
            /// </summary>
            public bool goodAzimuth
            {
                get
                {
                    if ((this.status & 0x00000002) != 0x00000002)
                    {
                        return false;
                    }
                    return true;
                }
            }

            public LorlerixSystemType system;
            private UInt32 satId;
            public UInt32 status;
            public IXMETRA.Degree azimuth;
            public IXMETRA.Degree elevation;
            public List<SatRecord> satRecords;
        }
    }
}
