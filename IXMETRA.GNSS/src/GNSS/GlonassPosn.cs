/*
 * Holds the orbit block of one broadcast ephemeris and moves it to and from a fixed 92-byte binary
 * record. ReadFrom and WriteTo share one field order, and Decode and Encode wrap them around a
 * byte buffer using ByteOrder.PC. Copy and the copy constructor take over the source's three ECEF
 * objects, while Clone goes on to replace them with clones of its own. TbCount lives only in
 * memory and is -1 after every successful read.
 */
using System;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// Orbit block: day number, tk, tb, update counter, the position, velocity and acceleration
    /// vectors, and en.
    /// </summary>
    public class GlonassPosn : IRegularClass<GlonassPosn>, System.ICloneable, IFlattenable
    {
        private int                     dayNo;
        private double                  tk;
        private double                  tb;
        private int                     tbCount;
        private ECEF                    position;
        private ECEF                    velocity;
        private ECEF                    acceleration;
        private int                     en;

        public GlonassPosn()
        {
            Init();
        }

        public GlonassPosn(GlonassPosn posn)
        {
            // Init is not called here, so the new instance holds the source's own position,
            // velocity and acceleration objects until something replaces them.
            Copy(posn);
        }

        private void Init()
        {
			dayNo			= 0;
			tk				= 0.0;
			tb				= 0.0;
			// -1 means the tb counter is unknown; CanCalcWith then skips its parity check.
			tbCount			= -1;
			position		= new ECEF();
			velocity		= new ECEF();
			acceleration	= new ECEF();
			en				= 0;
        }

        public void Reset()
        {
			dayNo			= 0;
			tk				= 0.0;
			tb				= 0.0;
			tbCount			= -1;
			// The vectors are cleared in place rather than reallocated, so an instance that shares
			// them through Copy sees them cleared too.
			position		.Reset();
			velocity		.Reset();
			acceleration	.Reset();
			en				= 0;
        }

        public GlonassPosn CreateDefault()
        {
            return new GlonassPosn();
        }

        public new GlonassPosn Clone()
        {
            GlonassPosn      result  = new GlonassPosn(this);
            // These lines replace the vectors shared by the copy constructor with separate clones,
            // so changes made through the clone's Position, Velocity or Acceleration do not reach
            // this instance.
            result.position     = position.Clone();
            result.velocity     = velocity.Clone();
            result.acceleration = acceleration.Clone();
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

        /// <summary>
        /// The vectors are assigned, not copied field by field, so both instances may then hold the
        /// same ECEF objects and a later change through one can show in the other.
        /// </summary>
        public void Copy(GlonassPosn t)
        {
			dayNo			= t.dayNo;
			tk				= t.tk;
			tb				= t.tb;
			tbCount			= t.tbCount;
			position		= t.position;
			velocity		= t.velocity;
			acceleration	= t.acceleration;
			en				= t.en;
        }

        #region IFlattenable members

        /// <summary>
        /// 92 = Int16 day + 11 doubles (tk, tb and nine vector components) + Int16 en. tbCount is
        /// not serialised and reads back as -1.
        /// </summary>
        public int BytesRequired
        {
            get
            {
                return 92;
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
            // The buffer is sized in advance to the 92 bytes that WriteTo emits.
            result.Capacity = this.BytesRequired;
            System.IO.Stream    writer  = new BytesWriter(result);
            OrderedBinaryWriter obw     = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(obw);
            return result;
        }

        /// <summary>
        /// dayNo and en travel as Int16, so values beyond 16 bits are truncated on write.
        /// </summary>
        public new bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                // Reading goes into a fresh instance, so a read that throws, such as a stream
                // ending early, leaves this object unchanged. The fresh instance's tbCount is
                // still -1, and Copy carries that value over.
                GlonassPosn         t    = new GlonassPosn();
                t.dayNo             = reader.ReadInt16();
                t.tk                = reader.ReadDouble();
                t.tb                = reader.ReadDouble();
                t.position.X        = reader.ReadDouble();
                t.position.Y        = reader.ReadDouble();
                t.position.Z        = reader.ReadDouble();
                t.velocity.X        = reader.ReadDouble();
                t.velocity.Y        = reader.ReadDouble();
                t.velocity.Z        = reader.ReadDouble();
                t.acceleration.X    = reader.ReadDouble();
                t.acceleration.Y    = reader.ReadDouble();
                t.acceleration.Z    = reader.ReadDouble();
                t.en                = reader.ReadInt16();
                // Copy runs only after all thirteen values have been read, so this object changes
                // all at once or not at all. It takes t's newly made vectors, which nothing else
                // holds.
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
            // The order here must match ReadFrom exactly: Int16 day, tk, tb, then position,
            // velocity and acceleration as X, Y, Z, and finally Int16 en.
            writer.Write((Int16)dayNo);
            writer.Write(tk);
            writer.Write(tb);

            writer.Write(position.X);
            writer.Write(position.Y);
            writer.Write(position.Z);

            writer.Write(velocity.X);
            writer.Write(velocity.Y);
            writer.Write(velocity.Z);

            writer.Write(acceleration.X);
            writer.Write(acceleration.Y);
            writer.Write(acceleration.Z);

            writer.Write((Int16)en);
        }

        #endregion

        #region Another comparison
        /// <summary>
        /// tb values within 0.001 of each other count as equal.
        /// </summary>
        public bool IsTheSameTb(GlonassPosn posn)
        {
            return Number.Compare(tb, posn.tb, 0.001) == 0;
        }
        #endregion

		#region Members
		public int						DayNo			{ get { return dayNo; } set { dayNo = value; } }
		public double					Tk				{ get { return tk; } set { tk = value; } }
		public double					Tb				{ get { return tb; } set { tb = value; } }
		/// <summary>
		/// TbCount is not part of the binary record, so a value set here comes back as -1 after an
		/// Encode and Decode round trip.
		/// </summary>
		public int						TbCount			{ get { return tbCount; } set { tbCount = value; } }
		/// <summary>
		/// The setter stores the given object itself, so the caller and this instance then share
		/// one ECEF.
		/// </summary>
		public ECEF						Position		{ get { return position; } set { position = value; } }
		public ECEF						Velocity		{ get { return velocity; } set { velocity = value; } }
		public ECEF						Acceleration	{ get { return acceleration; } set { acceleration = value; } }
		public int						En				{ get { return en; } set { en = value; } }

		#endregion
    }
}
