using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// GPSTime to UTC correction parameters.
    /// # ICD-GPS-200, Rev C, Section 20.3.3.5.1.7 
    /// # Quick Sheet on GNSS, Revision 2.0, Word 6 DW09-10 IS-GPS-200
    /// </summary>
    public class UTC : IUTC, IRegularClass<UTC>, ICloneable, IFlattenable
    {
        #region Attributes

        /// <summary>
        /// Reference time
        /// </summary>
        private GPSTime toi;

        /// <summary>
        /// Actual parameters (ICD pg. 136)
        /// </summary>
        private double a0, a1;
        
        /// <summary>
        /// Current number of leap seconds (UTC=GPS+ΔtLS) (ICD pg. 136)
        /// </summary>
        private int dtLS;

        /// <summary>
        /// Reference time for UTC data (ICD pg. 136)
        /// </summary>
        private double tot;
        
        /// <summary>
        /// Ref week of UTC data (ICD pg. 136)
        /// </summary>
        private int wnT;
        
        /// <summary>
        /// Week of the future leap second (ICD pg. 136)
        /// </summary>
        private int wnLSF;
        
        /// <summary>
        /// Day number (within the leap second week) of the future leap second
        /// </summary>
        private int dn;

        /// <summary>
        /// Future number of leap seconds (UTC=GPS+ΔtLS+ΔtLSF) (ICD pg. 136)
        /// </summary>
        private int dtLSF;

        #endregion Attributes

        #region Construction

        /// <summary>
        /// Constructor. 
        /// </summary>
        public UTC()
        {
            Reset();
        }

        /// <summary>
        /// Copy constructor 
        /// </summary>
        public UTC(UTC utc)
        {
            Copy(utc);
        }

        #endregion Construction

        #region Operations

        /// <summary>
        /// Copy
        /// </summary>
        public void Copy(UTC utc)
        {
            toi = utc.toi;
            a0 = utc.a0;
            a1 = utc.a1;
            dtLS = utc.dtLS;
            tot = utc.tot;
            wnT = utc.wnT;
            wnLSF = utc.wnLSF;
            dn = utc.dn;
            dtLSF = utc.dtLSF;
        }

        /// <summary>
        /// Clone
        /// </summary>
        public UTC Clone()
        {
            return new UTC(this);
        }

        #region ICloneable Members

        /// <summary>
        /// Explicit implementation so that the public Clone can return the typed UTC.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion //ICloneable Members

        #region IRegularClass<Set> Members

        public void SetToDefault()
        {
            Reset();
        }

        public UTC CreateDefault()
        {
            return new UTC();
        }

        #endregion //IRegularClass<Set> Members

        #region IEquatable<UTC> Members

        public static bool operator ==(UTC one, UTC two)
        {
            if (Object.ReferenceEquals(one, two))
            {
                return true;
            }
            if (Object.ReferenceEquals(one, null) || Object.ReferenceEquals(two, null))
            {
                return false;
            }
            if (one.toi != two.toi)
            {
                return false;
            }
            if (one.a0 != two.a0)
            {
                return false;
            }
            if (one.a1 != two.a1)
            {
                return false;
            }
            if (one.dtLS != two.dtLS)
            {
                return false;
            }
            if (one.tot != two.tot)
            {
                return false;
            }
            if (one.wnT != two.wnT)
            {
                return false;
            }
            if (one.wnLSF != two.wnLSF)
            {
                return false;
            }
            if (one.dn != two.dn)
            {
                return false;
            }
            if (one.dtLSF != two.dtLSF)
            {
                return false;
            }
            return true;
        }
        public static bool operator !=(UTC one, UTC two)
        {
            return !(one == two);
        }


        /// <summary>
        /// Equals and GetHashCode keep reference semantics, so == compares field by field while
        /// Equals does not.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion //IEquatable<UTC> Members

        /// <summary>
        /// Is this valid?
        /// </summary>
        /// <returns>Is the given UTC a valid one?</returns>
        public bool IsValid()
        {
            // Valid only while toi is later than the GPS zero time.
            return toi > GPSTime.Zero;
        }

        /// <summary>
        /// Set all attributes to default
        /// </summary>
        public void Reset()
        {
            // These defaults are a fixed parameter set that is overwritten by any decode or by the
            // setters.
            toi = new GPSTime(1433, 560502.0);
            a0 = 0.0;
            a1 = -6.217248937900877e-15;
            dtLS = 14;
            tot = 61440;
            wnT = 1434;
            wnLSF = 1355;
            dn = 7;
            dtLSF = 14;
        }

        /// <summary>
        /// Formulas presented here apply to all time references except for GLONASS (Ref ICD-GNSS Section 20.3.3.5.2.4)
        /// </summary>
        public DateTime CalcUTC(GPSTime when)
        {
            // The leap-second instant is built from wnLSF and dn, and the whole time span from
            // this instant to 'when', weeks included, is compared below.
            GPSTime dot = new GPSTime(wnLSF, dn * GPSTime.SecsInDay);
            TimeSpan sinceLSF = when - dot;

            // Case A
            // t < tLSF − 21600
            if (sinceLSF.TotalSeconds < -21600)
            {
                return CaseA(when);
            }

            // Case B
            // (t ≥ tLSF - 21600) & (t < tLSF + 21600)
            if (sinceLSF.TotalSeconds < 21600)
            {
                return CaseB(when);
            }

            // Case C
            // t ≥ tLSF + 21600
            return CaseC(when);
        }

        /// <summary>
        /// Formulas presented here apply to all time references except for GLONASS (Ref ICD-GNSS Section 20.3.3.5.2.4)
        /// Only the leap second counts are applied.
        /// </summary>
        public DateTime CalcUTCShort(GPSTime when)
        {
            GPSTime dot = new GPSTime(wnLSF, dn * GPSTime.SecsInDay);
            TimeSpan sinceLSF = when - dot;

            // Case A
            // t < tLSF − 21600
            if (sinceLSF.TotalSeconds < -21600)
            {
                return CaseAShort(when);
            }

            // Case B
            // (t ≥ tLSF - 21600) & (t < tLSF + 21600)
            if (sinceLSF.TotalSeconds < 21600)
            {
                return CaseBShort(when);
            }

            // Case C
            // t ≥ tLSF + 21600
            return CaseCShort(when);
        }

        /// <summary>
        /// Case A - GPSTime time prior to the UTC data reference time 
        /// </summary>
        public DateTime CaseA(GPSTime when)
        {
            // Elapsed time since the reference point (wnT, tot) drives the drift term a1. With a1
            // about -6.2e-15 s/s, a whole week (604800 s) adds only about -3.8e-9 s.
            TimeSpan tSV_UTC = when - new GPSTime(wnT, tot);
            // The total offset is the current leap count plus the bias a0 plus the drift, and it
            // is taken off the seconds-of-week.
            double delta = (dtLS + a0) + a1 * tSV_UTC.TotalSeconds;
            GPSTime utcGPS = new GPSTime(when.Week, when.Seconds - delta);
            return utcGPS.DateTime;
        }

        /// <summary>
        /// Case B - GPSTime within the one-day window that spans the end-of-week boundary.
        /// </summary>
        public DateTime CaseB(GPSTime when)
        {
            // C# - difference between variable % operation in c++ and C#
            // http://stackoverflow.com/questions/8981390/c-sharp-difference-between-variable-operation-in-c-and-c-sharp
            // http://stackoverflow.com/questions/2650370/modulo-operator-in-c-sharp
            // http://stackoverflow.com/questions/535820/what-does-a-b-mean-in-c?rq=1

            TimeSpan tSV_UTC = when - new GPSTime(wnT, tot);
            double delta = (dtLS + a0) + a1 * tSV_UTC.TotalSeconds;
            // Adds 43200 s of offset, folds into [0, 86400) by a modulo that never goes negative,
            // then shifts back up by 43200 s. With when.Seconds 3600 and delta 14 the inner value
            // is -39614, folded to 46786, giving 89986.
            double deltaPlusOffset = Number.Modulo(when.Seconds - delta - 12 * 3600, GPSTime.SecsInDay) + 12 * 3600;

            // The modulus is the length of the leap-second day. With dtLSF 15 and dtLS 14 it is
            // 86401, so a value of 86400 stays as the extra second instead of wrapping to 0.
            double utc = Number.Modulo(deltaPlusOffset, GPSTime.SecsInDay + dtLSF - dtLS);

            // The date is built from day 7*wnLSF+dn counted from the GPS zero date, so dn is taken
            // as a day offset inside week wnLSF.
            Date d1 = Date.GPSZero + (7 * wnLSF + dn);
            // A result over half a day lands on the leap-second day, the day before the date built
            // above, so step back one day before adding the seconds.
            if (utc > 12 * 3600)
            {
                d1 = d1 - 1;
            }
            return d1.AsDateTime + TimeSpan.FromSeconds(utc);
        }

        /// <summary>
        /// Case C - GPSTime time is after the UTC data reference time.
        /// </summary>
        public DateTime CaseC(GPSTime when)
        {
            TimeSpan tSV_UTC = when - new GPSTime(wnT, tot);
            // After the leap second, the future count dtLSF takes the place of dtLS.
            double delta = (dtLSF + a0) + a1 * tSV_UTC.TotalSeconds;
            GPSTime utcGPS = new GPSTime(when.Week, when.Seconds - delta);
            return utcGPS.DateTime;
        }

        /// <summary>
        /// Case A - GPSTime time prior to the UTC data reference time 
        /// </summary>
        public DateTime CaseAShort(GPSTime when)
        {
            // Only the integer leap-second count is used here; a0, a1 and the reference time are
            // ignored.
            double delta = dtLS;
            GPSTime utcGPS = new GPSTime(when.Week, when.Seconds - delta);
            return utcGPS.DateTime;
        }

        /// <summary>
        /// Case B - GPSTime within the one-day window that spans the end-of-week boundary.
        /// </summary>
        public DateTime CaseBShort(GPSTime when)
        {
            // C# - difference between variable % operation in c++ and C#
            // http://stackoverflow.com/questions/8981390/c-sharp-difference-between-variable-operation-in-c-and-c-sharp
            // http://stackoverflow.com/questions/2650370/modulo-operator-in-c-sharp
            // http://stackoverflow.com/questions/535820/what-does-a-b-mean-in-c?rq=1

            double delta = dtLS;
            double deltaPlusOffset = Number.Modulo(when.Seconds - delta - 12 * 3600, GPSTime.SecsInDay) + 12 * 3600;

            double utc = Number.Modulo(deltaPlusOffset, GPSTime.SecsInDay + dtLSF - dtLS);

            // Here the day is stepped back when the result is above half a day, as in CaseB.
            Date d1 = Date.GPSZero + 7 * wnLSF + dn;
            if (utc > 12 * 3600)
            {
                d1 = d1 - 1;
            }
            return d1.AsDateTime + TimeSpan.FromSeconds(utc);
        }

        /// <summary>
        /// Case C - GPSTime time is after the UTC data reference time.
        /// </summary>
        public DateTime CaseCShort(GPSTime when)
        {
            double delta = dtLSF;
            GPSTime utcGPS = new GPSTime(when.Week, when.Seconds - delta);
            return utcGPS.DateTime;
        }
        #endregion Operations

        #region IBinaryEncodable Members

        public int BytesRequired
        {
            get
            {
                // Ten bytes for toi, three doubles (24), and five Int32 values (20); WriteTo
                // writes 2+8+8+8+4+8+4+4+4+4 = 54 bytes.
                return toi.BytesRequired +                              // 2+8
                       24 +
                       20;
            }
        }
        public bool Decode(Bytes bytes)
        {
            Stream s = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream s = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        #endregion //IBinaryEncodable Members

        #region IBinaryWritable Members

        public void WriteTo(BinaryWriter writer)
        {
            // The field order here must match ReadFrom and toi.ReadFrom exactly, since the format
            // carries no tags.
            writer.Write((Int16)toi.Week);
            writer.Write((double)toi.Seconds);
            writer.Write(a0);
            writer.Write(a1);
            writer.Write(dtLS);
            writer.Write(tot);
            writer.Write(wnT);
            writer.Write(wnLSF);
            writer.Write(dn);
            writer.Write(dtLSF);
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Decoding goes into a temporary object so that a short or bad stream leaves this
                // instance unchanged.
                UTC temp = new UTC();
                temp.toi.ReadFrom(reader);
                temp.a0 = reader.ReadDouble();
                temp.a1 = reader.ReadDouble();
                temp.dtLS = reader.ReadInt32();
                temp.tot = reader.ReadDouble();
                temp.wnT = reader.ReadInt32();
                temp.wnLSF = reader.ReadInt32();
                temp.dn = reader.ReadInt32();
                temp.dtLSF = reader.ReadInt32();
                Copy(temp);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion //IBinaryWritable Members

        #region Properties

        public GPSTime ToI
        {
            get { return toi; }
            set { toi = value; }
        }

        public double A0
        {
            get { return a0; }
            set { a0 = value; }
        }

        public double A1
        {
            get { return a1; }
            set { a1 = value; }
        }

        public int DtLS
        {
            get { return dtLS; }
            set { dtLS = value; }
        }

        public double ToT
        {
            get { return tot; }
            set { tot = value; }
        }

        public int WnT
        {
            get { return wnT; }
            set { wnT = value; }
        }

        public int WnLSF
        {
            get { return wnLSF; }
            set { wnLSF = value; }
        }

        public int Dn
        {
            get { return dn; }
            set { dn = value; }
        }

        public int DtLSF
        {
            get { return dtLSF; }
            set { dtLSF = value; }
        }

        #endregion Properties
    }
}
