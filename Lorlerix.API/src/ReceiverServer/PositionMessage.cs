/*
 * Carries a receiver position report in which a 16-bit flags word says which optional parts
 * follow: ECEF position (0x1), UTC (0x2), GPS week and seconds (0x4) and geoid separation (0x8).
 * Update fills it from an IPosition and sets the flags. WriteTo writes the flags and then only the
 * flagged parts. ReadFrom reverses that and rebuilds a Position from the decoded values through
 * CalculateIPosition, decoding into a temporary message that is copied over this one only on
 * success.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer {
    public class PositionMessage {
        // Public definitions...
        public const int Ident = 5;

        // Local variables...
        private UInt16 flags;
        private ECEF ecefPosition;
        private DateTime utc;
        private GPSTime time;
        private double separation;
        private Position position;

        // Constructors...
        public PositionMessage() {
            Init();
        }

        public PositionMessage(PositionMessage positionReceiver) {
            Init();
            Copy(positionReceiver);
        }

        // Methods...
        public void Copy(PositionMessage positionReceiver) {
            // Value fields are assigned, while ECEF, GPS time and position are copied into this
            // message's existing objects, which Init must already have created.
            flags = positionReceiver.flags;
            ecefPosition.Copy(positionReceiver.ecefPosition);
            utc = positionReceiver.utc;
            time.Copy(positionReceiver.time);
            separation = positionReceiver.separation;
            position.Copy(positionReceiver.position);
        }

        public PositionMessage Clone() {
            return new PositionMessage(this);
        }

        /// <summary>
        /// These defaults also stand for absent parts after ReadFrom: flags 0, a new ECEF and GPS
        /// time, separation -1 and utc from Timer.Now.
        /// </summary>
        private void Init() {
            flags = 0;
            ecefPosition = new ECEF();
            utc = Timer.Now;
            time = new GPSTime();
            separation = -1;
            position = new Position();
        }

        private void Reset() {
            flags = 0;
            ecefPosition.Reset();
            time.SetToDefault();
            separation = -1;
        }

        public static bool CanDecode(Telegram tele) {
            int rxID;
            return CanDecode(tele, out rxID);
        }

        public static bool CanDecode(Telegram tele, out int rxID) {
            rxID = -1;
            if (tele.Head.one != 99) {
                return false;
            }
            if (tele.Head.three != Ident) {
                return false;
            }
            rxID = tele.Head.two;
            return true;
        }

        public static PositionMessage Decode(Telegram tele) {
            BytesReader bytes = new BytesReader(tele.Body);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytes, Telegram.Order);

            PositionMessage positionReceiver = new PositionMessage();
            if (!positionReceiver.ReadFrom(reader)) {
                return null;
            }
            return positionReceiver;
        }

        public Telegram Encode(int rxID) {
            Telegram telegram = new Telegram(99, rxID, Ident);
            Bytes bytes = new Bytes();

            bytes.Capacity = 1024;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter ordered = new OrderedBinaryWriter(writer, Telegram.Order);
            WriteTo(ordered);

            telegram.SetBody(bytes);
            return telegram;
        }

        /// <summary>
        /// Example: flags 0x5 means an ECEF block follows, then the week as a 32-bit integer and
        /// the seconds as a double; UTC and separation are absent and keep their defaults. Any
        /// exception returns false and leaves this message unchanged, because Copy runs only after
        /// all parts are read.
        /// </summary>
        public bool ReadFrom(BinaryReader reader) {
            try {
                PositionMessage positionReceiver = new PositionMessage();
                positionReceiver.flags = reader.ReadUInt16();
                if (positionReceiver.HasPositionECEF) {
                    positionReceiver.ecefPosition.ReadFrom(reader);
                }
                if (positionReceiver.HasUTC) {
                    // UTC is sent as a Julian day number plus seconds into that day; for instance
                    // 45000 seconds adds 12:30:00 to the day's midnight.
                    int julian = reader.ReadInt32();
                    double secOfDay = reader.ReadDouble();
                    Date d = new Date(julian);
                    positionReceiver.utc = d.AsDateTime;
                    positionReceiver.utc += TimeSpan.FromSeconds(secOfDay);
                }
                if (positionReceiver.HasTime) {
                    int week = reader.ReadInt32();
                    double seconds = reader.ReadDouble();
                    positionReceiver.time.SetTo(week, seconds);
                }
                if (positionReceiver.HasSeparation) {
                    positionReceiver.separation = reader.ReadDouble();
                }
                // Runs before Copy because Copy takes the position from the temporary message.
                positionReceiver.CalculateIPosition();
                Copy(positionReceiver);
            }
            catch (Exception) {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Only parts whose flag bit is set are written, in the order ReadFrom reads them, so the
        /// flags must describe exactly what follows.
        /// </summary>
        public void WriteTo(BinaryWriter writer) {
            writer.Write(flags);
            if (HasPositionECEF) {
                ecefPosition.WriteTo(writer);
            }
            if (HasUTC) {
                Date date = new Date(this.utc);
                writer.Write(date.JulianDay);
                writer.Write(utc.TimeOfDay.TotalSeconds);
            }
            if (HasTime) {
                writer.Write(time.Week);
                writer.Write(time.Seconds);
            }
            if (HasSeparation) {
                writer.Write(separation);
            }
        }
        
        /// <summary>
        /// Flags restart at 0 on each call, so parts the new input lacks are marked absent even
        /// though their old values stay in the fields. ECEF is derived from the geographic position
        /// on the WGS84 spheroid whenever the fix mode is not NoFix. When UTC is present, both the
        /// UTC and GPS time flags are set, with the GPS time computed from that UTC.
        /// </summary>
        public void Update(IPosition input) {
            position.Copy(input);
            flags = 0;
            if (input.FixInfo.Mode != PositionMode.NoFix) {
                Spheroid s = Spheroid.WGS84;
                Geog geog = new Geog();
                s.GeogToECEF(input.Geog, ecefPosition);
                this.flags |= 1;
            }
            if (input.GeoidSeparation.HasSeparation) {
                separation = input.GeoidSeparation.Separation;
                flags |= 0x8;
            }
            if (input.FixInfo.HasUTC) {
                utc = input.FixInfo.UTCTime;
                flags |= 0x2;
                time = GPSTime.FromUTC(utc);
                flags |= 0x4;
            }
        }

        /// <summary>
        /// Uses whatever the fields hold, flagged or not: separation tagged
        /// GeoidModel.BesselUnknown, a FixInfo carrying only the UTC time, and the ECEF point
        /// converted to geographic coordinates on WGS84.
        /// </summary>
        private void CalculateIPosition() {
            position.SetToDefault();

            GeoidSeparation geoid = new GeoidSeparation();
            geoid.Set(separation, GeoidModel.BesselUnknown);
            position.GeoidSeparation = geoid;

            FixInfo fix = new FixInfo();
            fix.SetUTC(utc);
            position.FixInfo = fix;

            Spheroid s = Spheroid.WGS84;
            Geog geog = new Geog();
            s.ECEFToGeog(ecefPosition, geog);
            position.Geog = geog;
        }

        // Properties...
        public ECEF PositionECEF {
            get { return ecefPosition; }
        }

        public DateTime UTC {
            get { return utc; }
        }

        public GPSTime Time {
            get { return time; }
        }

        public double Separation {
            get { return separation; }
        }

        public Position Position {
            get { return position; }
        }

        // Helper properties...
        public bool HasPositionECEF {
            get { return (flags & 0x1) == 1; }
        }

        public bool HasUTC {
            get { return (flags & 0x2) == 2; }
        }

        public bool HasTime {
            get { return (flags & 0x4) == 4; }
        }

        public bool HasSeparation {
            get { return (flags & 0x8) == 8; }
        }
    }
}
