/*
 * Holds the status block of one ephemeris (channel, bn and four P values) and serialises it as a
 * fixed binary record. WriteTo and ReadFrom use the same field order, and Decode and Encode wrap
 * them over a byte buffer using ByteOrder.PC. Copy, the copy constructor and Clone copy only plain
 * ints, so a copy never shares state with its source. IsHealthy and IsUnhealthy test the same bit
 * and always return opposite values.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// Channel, Bn and P1 to P4 stored as 32-bit ints; the health decision rests only on bit 0 of
    /// bn.
    /// </summary>
    public class GlonassStatus : IRegularClass<GlonassStatus>, System.ICloneable, IFlattenable
    {
        private int                     channel;
        private int                     bn;
        private int                     p1;
        private int                     p2;
        private int                     p3;
        private int                     p4;

        public GlonassStatus()
        {
            Reset();
        }

        public GlonassStatus(GlonassStatus status)
        {
            // Copy assigns every field, so this constructor needs no Reset first.
            Copy(status);
        }

        public void Reset()
        {
            channel		= 0;
			bn			= 0;
			p1			= 0;
			p2			= 0;
			p3			= 0;
			p4			= 0;
        }

        public GlonassStatus CreateDefault()
        {
            return new GlonassStatus();
        }

        public new GlonassStatus Clone()
        {
            GlonassStatus      result  = new GlonassStatus(this);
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

        public void Copy(GlonassStatus t)
        {
            channel		= t.channel;
			bn			= t.bn;
			p1			= t.p1;
			p2			= t.p2;
			p3			= t.p3;
			p4			= t.p4;
        }

        #region IFlattenable members

        /// <summary>
        /// Six Int32 fields of 4 bytes each, written in declaration order.
        /// </summary>
        public int BytesRequired
        {
            get
            {
                return 24;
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
            // Capacity is set in advance to the 24 bytes that WriteTo will produce.
            result.Capacity = this.BytesRequired;
            System.IO.Stream    writer  = new BytesWriter(result);
            OrderedBinaryWriter obw     = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(obw);
            return result;
        }

        /// <summary>
        /// Reads into a temporary instance, so a stream that ends early returns false and leaves
        /// the current values in place.
        /// </summary>
        public new bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                GlonassStatus          t    = new GlonassStatus();
                t.channel       = reader.ReadInt32();
                t.bn            = reader.ReadInt32();
                t.p1            = reader.ReadInt32();
                t.p2            = reader.ReadInt32();
                t.p3            = reader.ReadInt32();
                t.p4            = reader.ReadInt32();
                // Copy runs only after all six ints have been read, so a partial read never leaves
                // a mix of old and new values.
                Copy(t);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public new void WriteTo(System.IO.BinaryWriter writer)
        {
            // The write order must match the read order in ReadFrom. Each int takes 4 bytes, which
            // gives the 24 reported by BytesRequired.
            writer.Write(channel);
            writer.Write(bn);
            writer.Write(p1);
            writer.Write(p2);
            writer.Write(p3);
            writer.Write(p4);
        }

        #endregion

        /// <summary>
        /// Bit 0 of bn set means unhealthy; the other bits of bn are ignored.
        /// </summary>
        public bool IsHealthy()
        {
            // Example: bn = 2 has bit 0 clear and counts as healthy, while bn = 3 has bit 0 set
            // and counts as unhealthy.
            return !((bn & 0x01) == 0x01);
        }
        public bool IsUnhealthy()
        {
            return ((bn & 0x01) == 0x01);
        }

		#region Members
		public int						Channel			{ get { return channel; } set { channel = value; } }
		/// <summary>
		/// IsHealthy reads bn on every call, so a value set here changes the health result at once.
		/// </summary>
		public int						BN				{ get { return bn; } set { bn = value; } }
		public int						P1				{ get { return p1; } set { p1 = value; } }
		public int						P2				{ get { return p2; } set { p2 = value; } }
		public int						P3				{ get { return p3; } set { p3 = value; } }
		public int						P4				{ get { return p4; } set { p4 = value; } }

		#endregion
    }
}
