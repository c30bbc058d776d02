/*
 * Holds three fields for the Glonass M data of one ephemeris (isM, ft and health) and moves them
 * between objects and byte buffers. Reset and the default constructor clear them, while Copy and
 * the copy constructor take all three. Encode and Decode wrap a Bytes buffer in an ordered writer
 * or reader using PC byte order. They then call WriteTo or ReadFrom, which keep the fixed order
 * isM, ft, health and store both integers as 16-bit values.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace IXMETRA.GNSS
{
    public class GlonassM : IRegularClass<GlonassM>, System.ICloneable, IFlattenable
    {
        private bool                    isM;
        private int                     ft;
        private int                     health;

        public GlonassM()
        {
            Reset();
        }

        public GlonassM(GlonassM m)
        {
            Copy(m);
        }

        public void Reset()
        {
			isM			= false;
			ft			= 0;
			health		= 0;
        }

        public GlonassM CreateDefault()
        {
            return new GlonassM();
        }

        public new GlonassM Clone()
        {
            GlonassM      result  = new GlonassM(this);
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

        public void Copy(GlonassM t)
        {
			isM			= t.isM;
			ft			= t.ft;
			health		= t.health;
        }

        #region IFlattenable members

        public int BytesRequired
        {
            get
            {
                // One byte for the boolean and two for each 16-bit integer, 5 in all; this must
                // match WriteTo.
                return 1 + 2 + 2;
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
            // Sizes the buffer for the 5 bytes before writing.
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
                // Values are read into a temporary and copied only after all three reads succeed,
                // so a short stream leaves this object unchanged.
                GlonassM         t    = new GlonassM();
                t.isM           = reader.ReadBoolean();
                t.ft            = reader.ReadInt16();
                t.health        = reader.ReadInt16();
                Copy(t);
                return true;
            }
            catch (System.Exception ex)
            {
                // Any exception during reading is turned into a false return.
                return false;
            }
        }

        public new void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(isM);
            // The int is cast to Int16, so values outside -32768..32767 do not keep their value
            // after encoding.
            writer.Write((Int16)ft);
            writer.Write((Int16)health);

        }

        #endregion

		#region Members
		public bool						IsM			{ get { return isM; } set { isM = value; } }
		public int						FT			{ get { return ft; } set { ft = value; } }
		public int						Health		{ get { return health; } set { health = value; } }

		#endregion
    }
}
