/*
 * Value type holding the elevation and azimuth of one Glonass satellite, plus a flag saying
 * whether they are set. Its binary form has variable length: one flag byte, then, only when valid,
 * the elevation as an 8-byte double and the azimuth as a 4-byte float, both in radians. Because it
 * is a struct, every assignment copies it, and Copy or ReadFrom change only the variable they are
 * called on.
 */
using System;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
	public struct GlonassMeasSVInfo : IFlattenable, IRegularClass<GlonassMeasSVInfo>
	{
		public static GlonassMeasSVInfo Empty
		{ get { return new GlonassMeasSVInfo(Angle.Zero,Angle.Zero); } }

		private bool isValid;
		private Angle elev, azi;

		public GlonassMeasSVInfo(Angle _elev, Angle _azi)
		{
			this.isValid = true;
			this.elev = _elev;
			this.azi = _azi;
		}

		public GlonassMeasSVInfo(GPSMeasSVInfo info)
		{
			this.isValid = info.IsValid;
			this.elev = info.Elev;
			this.azi = info.Azi;
		}

		public void Copy(GlonassMeasSVInfo info)
		{
			this.isValid = info.isValid;
			this.elev = info.elev;
			this.azi = info.azi;
		}

		public GlonassMeasSVInfo Clone()
		{
			// new() on a struct gives all-default fields; Copy then overwrites all three.
			GlonassMeasSVInfo info = new GlonassMeasSVInfo();
			info.Copy(this);
			return info;
		}
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		/// <summary>
		/// Sets this object to default property values
		/// </summary>
		public void SetToDefault()
		{
			this.Reset();
		}

		/// <summary>
		/// Returns a freshly constructed object whose property values have been set to default
		/// </summary>
		public GlonassMeasSVInfo CreateDefault()
		{
			return new GlonassMeasSVInfo();
		}

		public int BytesRequired
		{
			get
			{
				// Example: a valid entry needs 1 + 8 + 4 = 13 bytes, an invalid one needs 1.
				return 1					// For valid flag
					+ (isValid ?
					8 + 4					// (double)elev + (float)azi
					: 0);
			}
		}

		public bool Decode(IO.Bytes bytes)
		{
			System.IO.Stream stream = new IO.BytesReader(bytes);
			IO.OrderedBinaryReader reader = new IO.OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public IXMETRA.IO.Bytes Encode()
		{
			IO.Bytes bytes = new IO.Bytes();
			bytes.Capacity = this.BytesRequired;
			System.IO.Stream stream = new IO.BytesWriter(bytes);
			IO.OrderedBinaryWriter writer = new IO.OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			writer.Write(isValid);
			if (isValid)
			{
				writer.Write(elev.AsRadian.Value);
				// The azimuth is narrowed to float, so a value read back can differ slightly from
				// the one written.
				writer.Write((float)azi.AsRadian.Value);
			}
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// Fields are filled into a local value and copied over only after every read
				// succeeds; if the reader throws, this value stays as it was.
				GlonassMeasSVInfo val = new GlonassMeasSVInfo();
				val.isValid = reader.ReadBoolean();
				if (val.isValid)
				{
					val.elev = new Angle(new Radian(reader.ReadDouble()));
					val.azi = new Angle(new Radian(reader.ReadSingle()));
				}

				Copy(val);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Set(Angle _elev, Angle _azi)
		{
			this.isValid = true;
			this.elev = _elev;
			this.azi = _azi;
		}

		public void Reset()
		{
			this.isValid = false;
			// Reset clears the flag, so WriteTo then writes only the flag byte and these zero
			// angles are not stored.
			this.elev = SAngle.Zero;
			this.azi = SAngle.Zero;
		}

		public bool IsValid
		{
			get { return this.isValid; }
			set { this.isValid = value; }
		}
		public Angle Elev
		{
			get { return this.elev; }
			set { this.elev = value; }
		}
		public Angle Azi
		{
			get { return this.azi; }
			set { this.azi = value; }
		}
	}
}
