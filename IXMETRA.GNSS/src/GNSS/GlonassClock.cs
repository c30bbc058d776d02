/*
 * Holds three clock terms for one Glonass satellite as doubles and moves them between objects and
 * byte buffers. Reset and the default constructor set all three to zero, while Copy and the copy
 * constructor take all three from another instance, and Clone builds on that. Encode and Decode
 * wrap a Bytes buffer in an ordered writer or reader using PC byte order and hand it to WriteTo or
 * ReadFrom. Those two keep one fixed field order (tauSys, tau, gamma), so each must change
 * together with the other.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace IXMETRA.GNSS
{
    public class GlonassClock : IRegularClass<GlonassClock>, System.ICloneable, IFlattenable
    {
        private double                  tauSys;
        private double                  tau;
        private double                  gamma;

        public GlonassClock()
        {
            Reset();
        }

        public GlonassClock(GlonassClock clock)
        {
            Copy(clock);
        }

        public void Reset()
        {
			tauSys			= 0.0;
			tau				= 0.0;
			gamma			= 0.0;
        }

        public GlonassClock CreateDefault()
        {
            return new GlonassClock();
        }

        public new GlonassClock Clone()
        {
            GlonassClock      result  = new GlonassClock(this);
            return result;
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public void Copy(GlonassClock t)
        {
			tauSys			= t.tauSys;
			tau				= t.tau;
			gamma			= t.gamma;
        }

        #region IFlattenable members

        public int BytesRequired
        {
            get
            {
                // Three doubles of 8 bytes each, so every encoded clock is exactly 24 bytes; this
                // must match what WriteTo writes.
                return 3 * 8;
            }
        }

        public bool Decode(Bytes bytes)
        {
            System.IO.Stream    reader  = new BytesReader(bytes);
            OrderedBinaryReader obr     = new OrderedBinaryReader(reader, ByteOrder.PC);
            return ReadFrom(obr);
        }

        public Bytes Encode()
        {

            Bytes               result  = new Bytes();
            // Setting Capacity up front sizes the buffer for the 24 bytes WriteTo will add.
            result.Capacity = this.BytesRequired;
            System.IO.Stream    writer  = new BytesWriter(result);
            OrderedBinaryWriter obw     = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(obw);
            return result;
        }

        public new bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                // Reads go into a temporary so that this object keeps its old values if the stream
                // ends part way through.
                GlonassClock         t    = new GlonassClock();
                t.tauSys     = reader.ReadDouble();
                t.tau        = reader.ReadDouble();
                t.gamma      = reader.ReadDouble();
                // Copy runs only after all three doubles have been read, so a partial read is
                // never committed.
                Copy(t);
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception, such as a stream that is too short, is reported as false rather
                // than thrown.
                return false;
            }
        }

        public new void WriteTo(System.IO.BinaryWriter writer)
        {
            // The write order must mirror the read order in ReadFrom: tauSys, then tau, then
            // gamma.
            writer.Write(tauSys);
            writer.Write(tau);
            writer.Write(gamma);
        }

        #endregion

		#region Members
		public double						TauSys		{ get { return tauSys; } set { tauSys = value; } }
		public double						Tau			{ get { return tau; } set { tau = value; } }
		public double						Gamma		{ get { return gamma; } set { gamma = value; } }

		#endregion
    }
}
