/*
 * Holds one Beidou satellite's elevation and azimuth with a validity flag, and converts the entry
 * to and from bytes. Encode and Decode wrap a Bytes buffer in an ordered writer or reader using
 * ByteOrder.PC and hand off to WriteTo or ReadFrom. Both use one layout: a boolean flag, then the
 * two angles as single-precision radians only when the flag is set. Clone and the copy constructor
 * go through Copy, while Set and Reset mark the entry valid or invalid.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Summary description for BeidouMeasSVInfo.
	/// </summary>
	public struct BeidouMeasSVInfo : IFlattenable, IRegularClass<BeidouMeasSVInfo>, System.ICloneable {
		bool		isValid;
		SAngle		elev;
		SAngle		azi;

		public BeidouMeasSVInfo(bool _isValid, SAngle _elev, SAngle _azi) {
			isValid = _isValid;
			elev = _elev;
			azi = _azi;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public BeidouMeasSVInfo(BeidouMeasSVInfo info) {
			// A struct constructor must assign every field before it may call an instance method
			// such as Copy, so the fields are zeroed first and then overwritten.
			isValid = false;
			elev = SAngle.Zero;
			azi = SAngle.Zero;

			Copy(info);
		}

		public void Copy(BeidouMeasSVInfo info) {
			isValid = info.isValid;
			elev = info.elev;
			azi = info.azi;
		}

		public BeidouMeasSVInfo Clone() { return new BeidouMeasSVInfo(this); }
		object System.ICloneable.Clone() {
			return Clone();
		}

		public void SetToDefault() { Reset(); }

		public BeidouMeasSVInfo CreateDefault() { return new BeidouMeasSVInfo(); }

		#region IFlattenable Members
		public int BytesRequired {
			get {
				// One byte for the flag plus two 4-byte singles when valid: 9 bytes for a valid
				// entry, 1 for an invalid one.
				return 1 + (isValid ? 8 : 0);
			}
		}

		public bool Decode(Bytes bytes) {
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

			return ReadFrom(reader);
		}

		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;

			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

			WriteTo(writer);

			return bytes;
		}

		public void WriteTo(BinaryWriter writer) {
			writer.Write(isValid);

			if (isValid) {
				// Angles are narrowed to single-precision radians, so a round trip through Encode
				// and Decode can lose precision.
				writer.Write((Single) elev.AsRadian.Value);
				writer.Write((Single) azi.AsRadian.Value);
			}
		}

		public bool ReadFrom(BinaryReader reader) {
			try {
				// Values are read into a temporary and copied only after every read succeeds, so a
				// short stream returns false and leaves this instance unchanged; when the flag is
				// false the angles keep the temporary's default values.
				BeidouMeasSVInfo info = new BeidouMeasSVInfo();
				info.isValid = reader.ReadBoolean();
				if (info.isValid) {
					info.elev = new Radian(reader.ReadSingle());
					info.azi = new Radian(reader.ReadSingle());
				}

				Copy(info);
				return true;
			} catch(Exception ) {
				return false;
			}
		}
		#endregion

		// Public accessor methods
		public bool		IsValid		{ get { return isValid; }	set { isValid = value; }	}
		public SAngle	Elev		{ get { return elev; }		set { elev = value; }		}
		public SAngle	Azi			{ get { return azi; }		set { azi = value; }		}

		public void Reset() {
			isValid = false;
			elev = SAngle.Zero;
			azi = SAngle.Zero;
		}

		/// <summary>
		/// Setting the angles always marks the entry valid; Reset is the way to clear it.
		/// </summary>
		public void Set(SAngle _elev, SAngle _azi) {
			isValid = true;
			elev = _elev;
			azi = _azi;
		}
	}
}
