/*
 * Holds four extended reliability values as doubles, with copy, reset and clone support for the
 * shared class interface. It converts them to and from a 16-byte record of four floats in PC byte
 * order. Encode and Decode wrap WriteTo and ReadFrom over a Bytes buffer.
 */
using System;
using System.IO;


using IXMETRA.IO;
using IXMETRA.IO.RTCM;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Extended Reliability Parameters
	/// ED 3 Table 3.4.8
	/// </summary>
	public class ExtRel : IRegularClass<ExtRel>
	{
		/// <summary>
		/// Stored as double but serialized as 32-bit float, so an Encode/Decode round trip can lose
		/// precision.
		/// </summary>
		private double herlPos;
		private double verlPos;
		private double herlVel;
		private double verlVel;

		// constructors and copy
		public ExtRel()
		{ Reset(); }
		public ExtRel(double _herlPos, double _verlPos, double _herlVel, double _verlVel)
		{
			herlPos = _herlPos;
			verlPos = _verlPos;
			herlVel = _herlVel;
			verlVel = _verlVel;
		}
		public ExtRel(ExtRel toCopy)
		{ Copy(toCopy); }
		private void Reset()
		{
			herlPos = 0;
			verlPos = 0;
			herlVel = 0;
			verlVel = 0;
		}

		// IRegularClass methods...
		// constructor		
		public ExtRel CreateDefault() { return new ExtRel(); }

		// clone
		public ExtRel Clone() { return new ExtRel(this); }
		/// <summary>
		/// The interface clone delegates to the typed Clone, which builds a new instance through
		/// the copy constructor.
		/// </summary>
		Object ICloneable.Clone() { return Clone(); }

		// set to default values
		public void SetToDefault() { Reset(); }

		// copy
		public void Copy(ExtRel toCopy)
		{
			herlPos = toCopy.herlPos;
			verlPos = toCopy.verlPos;
			herlVel = toCopy.herlVel;
			verlVel = toCopy.verlVel;
		}

		// encoding/decoding of object
		public int BytesRequired { get { return 16; } }

		public bool Decode(Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(reader);
		}
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// 16 bytes matches the four 4-byte floats that WriteTo emits.
			bytes.Capacity = BytesRequired;

			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

			WriteTo(writer);
			return bytes;
		}

		// read: caller must catch exceptions
		public bool ReadFrom(BinaryReader reader)
		{
			// A short stream makes this return false, but any fields already read keep their new
			// values.
			try
			{
				herlPos = reader.ReadSingle();
				verlPos = reader.ReadSingle();
				herlVel = reader.ReadSingle();
				verlVel = reader.ReadSingle();
				return true;
			}
			catch (Exception) { }
			return false;
		}

		// write
		public void WriteTo(BinaryWriter writer)
		{
			// The field order here must match ReadFrom exactly.
			writer.Write((float)herlPos);
			writer.Write((float)verlPos);
			writer.Write((float)herlVel);
			writer.Write((float)verlVel);
		}

		// access
		public double HERLPos { get { return herlPos; } }
		public double VERLPos { get { return verlPos; } }
		public double HERLVel { get { return herlVel; } }
		public double VERLVel { get { return verlVel; } }
	}
}
