/*
 * Decodes a GLONASS almanac message into a list of per-satellite records, then converts those
 * records into an IXMETRA almanac set. SetFrom reads a record count followed by that many
 * fixed-layout records. Each record is parsed by sGloAlmSV.SetFrom from the same shared reader, so
 * every record must consume exactly its own bytes for the next one to line up. GetGlonassAlmanac
 * resets the idx cursor and calls Extract once per stored record; Extract copies the record at idx
 * and advances the cursor. If any record fails, every record parsed so far is discarded.
 */
using System;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    public class GloAlmanac : GPSInfo, IWelterexInfo
    {
        public static string Type = "GloAlm";
        public static int Ident = 718;
        public static Message Query = new Message(Type, true);

        public GloAlmanac()
            : base(Ident, Type, Type)
        {
            // The list must exist before Zero runs, because Zero clears it.
            sv = new List<SV>();
            this.Zero();
        }

        public enum eSatType
        {
            GLO_SAT = 0,
            GLO_SAT_M = 1,
            GLO_SAT_K = 2,
        }

        public enum eHealth
        {
             GOOD = 0,
             BAD  = 1
        }

        public struct sGloAlmSV
        {
            public UInt32 wnc;
            public UInt32 tow;
            public Slot slot;
            public SByte freq;
            public eSatType satType;
            public eHealth health;
            public double tLambdaN;
            public double lambdaN;
            public double deltaI;
            public double ecc;
            public double argPerig;
            public double deltaT;
            public double deltaTD;
            public double tau;
            public GPSTime toi;

            public void Reset()
            {
                wnc = 0;
                tow = 0;
                slot = Slot.Null;
                freq = 0;
                satType = eSatType.GLO_SAT;
                health = eHealth.BAD;
                tLambdaN = 0;
                lambdaN = 0;
                deltaI = 0;
                ecc = 0;
                argPerig = 0;
                deltaT = 0;
                deltaTD = 0;
                tau = 0;
            }

            /// <summary>
            /// Reads fields in wire order: two unsigned 32-bit values, then four single bytes
            /// (slot, signed frequency, type, health), then eight doubles. Reset runs first, so a
            /// record that throws midway is left with defaults rather than a mix of old and new
            /// values. toi is rebuilt only after every read succeeds, with tow scaled by 0.001, so
            /// a tow of 5000 gives 5.0.
            /// </summary>
            public bool SetFrom(OrderedBinaryReader reader)
            {
                this.Reset();

                try
                {
                    this.wnc = reader.ReadULong();
                    this.tow = reader.ReadULong();
                    this.slot.Set(reader.ReadByte());
                    this.freq = reader.ReadSByte();
                    this.satType = (eSatType)reader.ReadByte();
                    this.health = (eHealth)reader.ReadByte();
                    this.tLambdaN = reader.ReadDouble();
                    this.lambdaN = reader.ReadDouble();
                    this.deltaI = reader.ReadDouble();
                    this.ecc = reader.ReadDouble();
                    this.argPerig = reader.ReadDouble();
                    this.deltaT = reader.ReadDouble();
                    this.deltaTD = reader.ReadDouble();
                    this.tau = reader.ReadDouble();
                }
                catch (Exception)
                {
                    return false;
                }
                this.toi = new GPSTime((int)this.wnc, this.tow * 0.001);
                return true;
            }
        }

        public class SV
        {
            public sGloAlmSV local;

             public SV()
            {
            }

            /// <summary>
            /// local is a field, not a property, so calling SetFrom on it updates the stored struct
            /// in place rather than a copy.
            /// </summary>
            public virtual bool SetFrom(OrderedBinaryReader reader)
            {
                try
                {
                    if (!this.local.SetFrom(reader)) return false;
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        List<SV> sv;

        bool isValid;
        UInt32 tow;
        UInt16 wnc;
        UInt32 rec;

        IXMETRA.GNSS.IAlmanacGlonassSVSet svs;
        int idx;

        public void Zero()
        {
            this.isValid = false;
            this.sv.Clear();
            this.idx = 0;
        }

        /// <summary>
        /// Zero runs first, so a rejected query or a message of another type leaves an empty list
        /// and isValid false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            if (message.IsQuery) return false;
            if (message.GetType() != Type) return false;

            bool isGood = true;

            try
            {
                OrderedBinaryReader reader = message.Reader;
                this.When = message.When;
                // rec comes from the payload itself. A count larger than the records present makes
                // a read throw, and the catch turns that into a full reset.
                this.rec = reader.ReadULong();
                for (uint i = 0; i < this.rec; i++)
                {
                    var almSV = new SV();
                    // A record that reports failure clears every earlier record as well, so the
                    // list holds either all rec records or none.
                    if (almSV.SetFrom(reader)) this.sv.Add(almSV);
                    else { this.Zero(); return false; }
                }
            }
            catch (Exception)
            {
                isGood = false;
            }

            if (!isGood) this.Zero();
            return isGood;
        }

        /// <summary>
        /// Copies the record at the idx cursor and then advances it, so idx must be below the
        /// record count on entry. The longitude of the ascending node, the perigee argument and the
        /// inclination correction are wrapped with SAngle.FromRadians; the other values are copied
        /// unchanged. Returns true in every case.
        /// </summary>
        public bool Extract(IXMETRA.GNSS.AlmanacGlonassSV gloSV)
        {
            gloSV.Reset();

            gloSV.ToI = sv[idx].local.toi;
            gloSV.Slot = sv[idx].local.slot;
            gloSV.Channel = sv[idx].local.freq;

            gloSV.Health = (int)sv[idx].local.health;  /*!< Satellite health indicator. */
            gloSV.TLambda = sv[idx].local.tLambdaN;          //!< Sat. time for longitude of AN.
            gloSV.Lambda = SAngle.FromRadians(sv[idx].local.lambdaN);         //!< Longitude of first ascending node.
            gloSV.Eccent = sv[idx].local.ecc;       //!< Eccentricity.
            gloSV.Perigee = SAngle.FromRadians(sv[idx].local.argPerig);         //!< Argument of Perigee.
            gloSV.DeltaI = SAngle.FromRadians(sv[idx].local.deltaI);
            gloSV.DeltaDrac = sv[idx].local.deltaT;           //!< Correction to mean draconic period.
            gloSV.DeltaDracDot = sv[idx].local.deltaTD;          //!< Rate of change of mean draconic period.
            gloSV.TauN = sv[idx].local.tau;             //!< Coarse time correction to system time.

            // The day number is a fixed value; health keeps the value parsed from the message.
            gloSV.DNA = 1299;
            gloSV.Health = (int)sv[idx].local.health;
            idx++;

            return true;
        }

        public IAlmanacGlonassSVSet GetGlonassAlmanac()
        {
            svs = new AlmanacGlonassSVSet();
            AlmanacGlonassSV gloSV;     
            // Resetting the cursor here makes each Extract call in the loop pick up the next
            // record in list order, one per entry.
            this.idx = 0;

            foreach (SV almSV in sv)
            {
                gloSV = new AlmanacGlonassSV();
                this.Extract(gloSV);
                ((List<IAlmanacGlonassSV>)svs.SVs).Add(gloSV);
            }
            return svs;
        }
    }
}
