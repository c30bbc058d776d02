/*
 * Decodes a binary best-solution message into position, accuracy, velocity, DOP and heading
 * values, satellite masks and station ids, and turns them into a Position with fix mode and
 * service. SetFrom is the entry point: it clears state with Zero, reads fixed fields in a set
 * order, then the constellation masks and station ids, and finally expands the masks into PRN
 * lists and a used-satellite count. GetPosition works only from the state SetFrom left behind, so
 * it must be called after a successful SetFrom. Any parse failure returns false and calls Zero to
 * reset the decoded fields.
 */
using System;
using System.Text;
using System.Collections.Generic;

using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Cracks a LorlerixBestSolution message into its log elements.
    /// </summary>
    public class LorlerixBestSolution : GPSPositionInfo, IWelterexInfo
    {
        /// <summary>
        /// SetFrom compares the incoming message's type string with this value and rejects anything
        /// that differs.
        /// </summary>
        public static string Type = "LorlerixBestSolution";
        public static int Ident = 2030;

        /// <summary>
        /// Time of week arrives in milliseconds, so multiplying by this gives seconds; for example,
        /// a tow of 345600000 becomes 345600 s.
        /// </summary>
        public const double TowScaleFactor = 0.001; // ms

        public LorlerixBestSolution()
            :
            base(LorlerixBestSolution.Type)
        {
            // Zero creates the constellation and station lists, so they exist before SetFrom adds
            // to them.
            this.Zero();
        }

        public LorlerixSolType SolType
        {
            get
            {
                return this.solType;
            }
        }

        /// <summary>
        /// Resets every decoded field to its empty state. It does not touch When, wnc, tow, utc,
        /// satsUsed, numSatMasks or numStations, so those keep whatever was last set.
        /// </summary>
        public void Zero()
        {
            this.solType = LorlerixSolType.UNKNOWN;

            this.solStat = LorlerixSolStatus.BAD;
            this.latitude = 0;
            this.longitude = 0;
            this.height = 0;
            this.undulation = 0;
            this.latStdDev = 0;
            this.longStdDev = 0;
            this.hgtStdDev = 0;
            this.eastingNorthingCovariance = 0;
            this.semiMajorAxis = 0;
            this.semiMinorAxis = 0;
            this.orientationDegrees = 0;
            this.horizontalSpeedKnots = 0;
            this.cogDegrees = 0;
            this.verticalSpeedKnots = 0;
            this.mde = 0;
            this.horizontal_mde = 0;
            this.correctionLatency = 0;
            this.solAge = 0;
            this.pdop = 0;
            this.hdop = 0;
            this.vdop = 0;
            this.elevMaskDegrees = 0;
            this.heading = 0;
            this.headingStdDev = 0;
            this.headingOffset = 0;
            this.utcOffset = 0;
            this.status = 0;
            // New lists are created on each reset, so entries from an earlier message never carry
            // over.
            this.constellations = new System.Collections.Generic.List<constellation>();
            this.stationIds = new List<String>();
        }

        /// <summary>
        /// Returns true only when every field, mask and station id was read. A query, a foreign
        /// message type, a bad constellation record or any thrown exception returns false with the
        /// decoded fields zeroed.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // Clearing first means a rejected message leaves no values from the previous one.
            this.Zero();

            if (message.IsQuery)
            {
                return false;
            }

            if (message.GetType() != LorlerixBestSolution.Type)
            {
                return false;
            }

            bool rc = true;
            try
            {
                Bytes data = message.Data;
                BytesReader bodyStream = new BytesReader(data);
                // The body is read in PC byte order, and every read below advances the same
                // stream. The field order must therefore match the message layout exactly.
                OrderedBinaryReader reader = new OrderedBinaryReader(bodyStream, IXMETRA.ByteOrder.PC);

                this.When = message.When;
                this.wnc = message.wnc;
                this.tow = message.tow;
                // Builds the UTC time from the week number and the time of week converted from
                // milliseconds to seconds.
                GPSTime time = new GPSTime(wnc, LorlerixBestSolution.TowScaleFactor * tow);
                this.utc = time.UTC;

                // The solution type and status arrive as 32-bit values and are cast straight to
                // their enums. Values that match no named member keep their raw number.
                this.solType = (LorlerixSolType)reader.ReadULong();
                this.solStat = (LorlerixSolStatus)reader.ReadULong();
                this.latitude = reader.ReadDouble();
                this.longitude = reader.ReadDouble();
                this.height = reader.ReadDouble();
                this.undulation = reader.ReadSingle();
                this.latStdDev = reader.ReadSingle();
                this.longStdDev = reader.ReadSingle();
                this.hgtStdDev = reader.ReadSingle();
                this.eastingNorthingCovariance = reader.ReadSingle();
                this.semiMajorAxis = reader.ReadSingle();
                this.semiMinorAxis = reader.ReadSingle();
                this.orientationDegrees = reader.ReadSingle();
                this.horizontalSpeedKnots = reader.ReadSingle();
                this.cogDegrees = reader.ReadSingle();
                this.verticalSpeedKnots = reader.ReadSingle();
                this.mde = reader.ReadSingle();
                this.horizontal_mde = reader.ReadSingle();
                this.correctionLatency = reader.ReadSingle();
                this.solAge = reader.ReadSingle();
                this.pdop = reader.ReadSingle();
                this.hdop = reader.ReadSingle();
                this.vdop = reader.ReadSingle();
                this.elevMaskDegrees = reader.ReadSingle();
                this.heading = reader.ReadSingle();
                this.headingStdDev = reader.ReadSingle();
                this.headingOffset = reader.ReadSingle();
                this.utcOffset = reader.ReadULong();
                this.status = reader.ReadULong();
                // Bits 0 to 5 of the status word each become one flag. For example, status 0x11
                // sets bestSolution and velAvail and clears the other four.
                bestSolution = ((status & (uint)Bits.bit0) == (uint)Bits.bit0);
                ambiguitiesResolved = ((status & (uint)Bits.bit1) == (uint)Bits.bit1);
                fTest = ((status & (uint)Bits.bit2) == (uint)Bits.bit2);
                wTest = ((status & (uint)Bits.bit3) == (uint)Bits.bit3);
                velAvail = ((status & (uint)Bits.bit4) == (uint)Bits.bit4);
                hdgAvail = ((status & (uint)Bits.bit5) == (uint)Bits.bit5);

                // A count of constellation records follows, each read by constellation.SetFrom in
                // turn.
                this.numSatMasks = reader.ReadULong();
                for (int i = 0; i < (long)this.numSatMasks; ++i)
                {
                    constellation newCons = new constellation();
                    if (newCons.SetFrom(reader))
                    {
                        this.constellations.Add(newCons);
                    }
                    else
                    {
                        // One unreadable constellation record discards everything parsed so far
                        // rather than keeping a partial list.
                        this.Zero();
                        return false;
                    }
                }
                // Each station id occupies exactly 4 bytes. The count is read before the ids
                // themselves.
                this.numStations = reader.ReadULong();
                for (int i = 0; i < (long)this.numStations; ++i)
                {
                    byte[] bytes = new byte[4];
                    for (int j = 0; j < 4; ++j)
                    {
                        bytes[j] = reader.ReadByte();
                    }
                    // NUL padding is trimmed from both ends of the id; for example, bytes
                    // 'A','B',0,0 give "AB".
                    this.stationIds.Add(Encoding.ASCII.GetString(bytes, 0, 4).Trim(new char[] { '\0' }));
                }
                // PRN lists and satsUsed are filled only after all masks are read, because they
                // are derived from set1 and set2.
                this.satellitesUsed(this.constellations);
            }
            catch (Exception)
            {
                rc = false;
            }
            if (!rc)
            {
                this.Zero();
            }
            return rc;
        }

        /// <summary>
        /// Walks the set1 and set2 masks together, lowest bit first, for 32 steps. Each set bit j
        /// adds a PRN string of j+1, or j+193 for QZSS, or j+120 for SBAS, and increments satsUsed.
        /// For example, a GPS set1 of 0x5 adds "1" and "3" and adds 2 to the count. satsUsed is a
        /// byte, so counts above 255 wrap.
        /// </summary>
        private void satellitesUsed(List<constellation> local)
        {
            this.satsUsed = 0;
            foreach (constellation cons in local)
            {
                uint u = cons.set1;
                uint v = cons.set2;
                for (int j = 0; j < 32; ++j)
                {
                    if ((u & 0x0001) == 0x0001)
                    {
                        if (cons.system == LorlerixSystemType.QZSS)
                        {
                            // cons is a copy of the struct, but prns is a shared list reference.
                            // Adding to it therefore changes the list held in this.constellations.
                            cons.prns.Add((j + 193).ToString());
                        }
                        else if (cons.system == LorlerixSystemType.SBAS)
                        {
                            cons.prns.Add((j + 120).ToString());
                        }
                        else
                        {
                            cons.prns.Add((j + 1).ToString());
                        }
                        ++this.satsUsed;
                    }
                    if ((v & 0x0001) == 0x0001)
                    {
                        if (cons.system == LorlerixSystemType.QZSS)
                        {
                            cons.prns.Add((j + 193).ToString());
                        }
                        else if (cons.system == LorlerixSystemType.SBAS)
                        {
                            cons.prns.Add((j + 120).ToString());
                        }
                        else
                        {
                            cons.prns.Add((j + 1).ToString());
                        }
                        ++this.satsUsed;
                    }
                    u >>= 1;
                    v >>= 1;
                }
            }
        }

        /// <summary>
        /// Builds a Position from the current state. Latitude, longitude, height and UTC are filled
        /// only when the status is not BAD. Fix mode and service are then chosen from the solution
        /// type and the constellations present.
        /// </summary>
        public Position GetPosition()
        {
            Position position = new Position();
            FixInfo fix = new FixInfo();

            bool glo = false, galileo = false, beidou = false, qzss = false;

            if (this.solStat != LorlerixSolStatus.BAD)
            {
                Geog geog = new Geog();
                geog.Latitude = new Latitude(IXMETRA.Angle.FromDegrees(this.latitude));
                geog.Longitude = new Longitude(IXMETRA.Angle.FromDegrees(this.longitude));
                // The reported height is the stored height plus the undulation.
                geog.Height = this.height + (float)this.undulation;
                position.Geog = geog;

                // The time is rebuilt from wnc and tow here rather than read from the utc
                // property.
                GPSTime time = new GPSTime(wnc, LorlerixBestSolution.TowScaleFactor * tow);

                System.DateTime UTC = time.UTC;
                position.UTCTime = UTC;

                fix.NmrSV = this.satsUsed;
                fix.UTCTime = UTC;
            }

            else
            {
                fix.Mode = PositionMode.None;
                fix.Service = PositionService.None;
                // This overwrites the stored solution type, so the switch below takes the UNKNOWN
                // branch. SolType then also reads UNKNOWN afterwards.
                this.solType = LorlerixSolType.UNKNOWN;
            }
            switch (this.solType)
            {
                case LorlerixSolType.UNKNOWN:
                    fix.Mode = PositionMode.None;
                    break;
                case LorlerixSolType.UNCORRECTED:
                    fix.Mode = PositionMode.No_Fix;
                    fix.Service = PositionService.Uncorrected;
                    break;
                case LorlerixSolType.STANDARD:
                    fix.Mode = PositionMode.Single;
                    // For a standard solution, the presence of any GLONASS constellation picks the
                    // GLONASS service over the GPS one.
                    foreach (constellation cons in this.constellations)
                    {
                        if (cons.system == LorlerixSystemType.GLONASS)
                        {
                            glo = true;
                        }
                    }
                    if (glo)
                    {
                        fix.Service = PositionService.RTCM_SBAS_GLONASS;
                    }
                    else
                    {
                        fix.Service = PositionService.RTCM_SBAS_GPS;
                    }
                    break;
                case LorlerixSolType.DIFFERENTIAL:
                    fix.Mode = PositionMode.Differential;
                    fix.Service = PositionService.SBASdGPS;
                    break;
                // SBAS and RTK set only the mode, so Service keeps the FixInfo default.
                case LorlerixSolType.SBAS:
                    fix.Mode = PositionMode.SBASNAV;
                    break;
                case LorlerixSolType.APEX:
                    fix.Mode = PositionMode.PPP;
                    //compile the constellations
                    foreach (constellation cons in this.constellations)
                    {
                        if (cons.system == LorlerixSystemType.GLONASS)
                        {
                            glo = true;
                        }
                        else if (cons.system == LorlerixSystemType.GALILEO)
                        {
                            galileo = true;
                        }
                        else if (cons.system == LorlerixSystemType.BEIDOU)
                        {
                            beidou = true;
                        }
                        if (cons.system == LorlerixSystemType.QZSS)
                        {
                            qzss = true;
                        }
                    }
                    // Multi-GNSS PPP needs more than two constellations and at least one of
                    // Galileo, BeiDou or QZSS. Otherwise GLONASS decides between PPP and
                    // Negotiated_GPS; for example, GPS plus GLONASS alone (count 2) gives PPP.
                    if (this.constellations.Count > 2)
                    {
                        if (galileo || beidou || qzss)
                        {
                            fix.Service = PositionService.PPP_MultiGNSS;
                            break;
                        }
                    }
                    if (glo)
                    {
                        fix.Service = PositionService.PPP;
                    }
                    else
                    {
                        fix.Service = PositionService.Negotiated_GPS;
                    }
                    break;
                case LorlerixSolType.ULTRA:
                    fix.Mode = PositionMode.PPPConv;
                    // The service choice here depends only on whether any GLONASS constellation is
                    // present.
                    foreach (constellation cons in this.constellations)
                    {
                        if (cons.system == LorlerixSystemType.GLONASS)
                        {
                            glo = true;
                        }
                    }
                    if (glo)
                    {
                        fix.Service = PositionService.Negotiated_GPSGlonass;
                    }
                    else
                    {
                        fix.Service = PositionService.Negotiated_GPSGlonass_Compat;
                    }
                    break;
                case LorlerixSolType.RTK:
                    fix.Mode = PositionMode.RTK;
                    break;
                // Any solution type without its own case reports an Unknown mode.
                default:
                    fix.Mode = PositionMode.Unknown;
                    break;
            }

            position.FixInfo = fix;
            return position;
        }

        public double HDOP
        {
            get
            {
                // The stored float is widened to double for the interface.
                return (float)this.hdop;
            }
        }
        public double PDOP
        {
            get
            {
                return (float)this.pdop;
            }
        }
        public double VDOP
        {
            get
            {
                return (float)this.vdop;
            }
        }
        public IXMETRA.Degree ElevMask
        {
            get
            {
                return this.elevMaskDegrees;
            }
        }
        public System.DateTime utc { get; set; }
        public Int32 wnc { get; set; }
        public TypeHolder<double> tow { get; set; }
        public LorlerixSolStatus solStat { get; set; }
        public TypeHolder<double> latitude { get; set; }
        public TypeHolder<double> longitude { get; set; }
        public TypeHolder<double> height { get; set; }
        public TypeHolder<float> undulation { get; set; }
        public TypeHolder<float> latStdDev { get; set; }
        public TypeHolder<float> longStdDev { get; set; }
        public TypeHolder<float> hgtStdDev { get; set; }
        public TypeHolder<float> eastingNorthingCovariance { get; set; }
        public TypeHolder<float> semiMajorAxis { get; set; }
        public TypeHolder<float> semiMinorAxis { get; set; }
        public TypeHolder<float> orientationDegrees { get; set; }
        public TypeHolder<float> horizontalSpeedKnots { get; set; }
        public TypeHolder<float> cogDegrees { get; set; }
        public TypeHolder<float> verticalSpeedKnots { get; set; }
        public TypeHolder<float> mde { get; set; }
        public TypeHolder<float> horizontal_mde { get; set; }
        public TypeHolder<float> correctionLatency { get; set; }
        public TypeHolder<float> solAge { get; set; }
        public TypeHolder<float> pdop { get; set; }
        public TypeHolder<float> hdop { get; set; }
        public TypeHolder<float> vdop { get; set; }
        public IXMETRA.Degree elevMaskDegrees { get; set; }
        public TypeHolder<float> heading { get; set; }
        public TypeHolder<float> headingStdDev { get; set; }
        public TypeHolder<float> headingOffset { get; set; }
        public uint utcOffset { get; set; }
        public uint status { get; set; }
        public uint numSatMasks { get; set; }
        public byte satsUsed { get; set; }
        public List<constellation> constellations { get; set; }
        public uint numStations { get; set; }
        public List<String> stationIds { get; set; }
        public bool ambiguitiesResolved { get; set; }
        public bool bestSolution { get; set; }
        public bool fTest { get; set; }
        public bool wTest { get; set; }
        public bool velAvail { get; set; }
        public bool hdgAvail { get; set; }

        private LorlerixSolType solType;

        /// <summary>
        /// One constellation's satellite-usage record: the system type, two 32-bit masks and the
        /// PRN strings derived from them. Being a struct, it is copied on assignment and in
        /// foreach, but every copy shares the same prns list.
        /// </summary>
        public struct constellation
        {
            public LorlerixSystemType system;
            public UInt32 set1;
            public UInt32 set2;
            public List<String> prns;

            public void reset()
            {
                this.set1 = 0;
                this.set2 = 0;
                this.prns = new System.Collections.Generic.List<string>();
            }

            /// <summary>
            /// Reads the system, set1 and set2 in that order. A failed read returns false, while
            /// fields read before the failure keep their new values. reset gives each record its
            /// own empty PRN list.
            /// </summary>
            public bool SetFrom(IXMETRA.IO.OrderedBinaryReader reader)
            {
                this.reset();
                bool rc = true;
                try
                {
                    this.system = (LorlerixSystemType)reader.ReadULong();
                    this.set1 = reader.ReadULong();
                    this.set2 = reader.ReadULong();
                }
                catch (Exception)
                {
                    return false;
                }
                return rc;
            }
        }
    }
}
