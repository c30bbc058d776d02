using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Container of GPS ephemerides.<br/>
	/// The ephemerides are held for an SV, sorted by IODE code.
	/// </summary>
	public class GPSEphemerisSV : IGPSEphemerisSV, System.ICloneable
	{
		/// <summary>
		/// Entries are kept newest first: index 0 is the current block, and older blocks follow in
		/// the order they were replaced.
		/// </summary>
		private PRN prn;
		private List<IGPSEphemeride> ephemerides;
		/// <summary>
		/// Update trims the list to this many blocks, so at most four ephemerides are held per SV.
		/// </summary>
		private const int Depth = 4;

		/// <summary>
		/// Default constructor.<br/>
		/// Creates an empty object.
		/// </summary>
		public GPSEphemerisSV(PRN _prn)
		{
			prn = _prn;
			ephemerides = new List<IGPSEphemeride>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public GPSEphemerisSV(IGPSEphemerisSV sv)
		{
			// Init must run first because Copy clears the list, which would otherwise still be
			// null.
			Init();
			Copy(sv);
		}

		#region Basic Data Management
		/// <summary>
		/// Creates a new object from a given one.
		/// </summary>
		/// <returns>cloned object</returns>
		public IGPSEphemerisSV Clone()
		{
			return new GPSEphemerisSV(this);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Set all parameters to default.
		/// </summary>
		public void SetToDefault()
		{
			Reset();
		}

		/// <summary>
		/// Create an object with defalt values.
		/// </summary>
		/// <returns>an object with defalt values</returns>
		public IGPSEphemerisSV CreateDefault()
		{
			return new GPSEphemerisSV(PRN.Null);
		}

		/// <summary>
		/// Initialize the object.<br/>
		/// Parameter values will be set to default.
		/// </summary>
		private void Init()
		{
			prn = PRN.Null;
			ephemerides = new List<IGPSEphemeride>();
		}

		/// <summary>
		/// Reset the object.<br/>
		/// Parameter values will be set to default.
		/// </summary>
		private void Reset()
		{
			prn = PRN.Null;
			ephemerides.Clear();
		}

		/// <summary>
		/// Make a copy of a given object.
		/// </summary>
		/// <param name="sv">object to copy</param>
		public void Copy(IGPSEphemerisSV sv)
		{
			prn = sv.PRN;
			ephemerides.Clear();

			// Every element is cast to GPSEphemeride, so a source holding another IGPSEphemeride
			// implementation throws InvalidCastException here.
			foreach (GPSEphemeride e in sv)
			{
				ephemerides.Add(e.Clone());
			}
		}
		#endregion

		#region Data Transmission
		/// <summary>
		/// Estimated number of bytes to represent an object.
		/// </summary>
		public int BytesRequired
		{
			// This is a capacity hint, not an exact size. It allows 1 byte for the PRN, 2 for the
			// count and 200 per block; with four blocks it gives 1 + 2 + 800 = 803.
			get { return 1 + BytesRequiredForEphemerides; }
		}

		/// <summary>
		/// Estimated number of bytes to represent the ephemerides.
		/// </summary>
		private int BytesRequiredForEphemerides
		{
			get { return 2 + ephemerides.Count * 200; }
		}

		/// <summary>
		/// Decode data from a byte array.
		/// </summary>
		/// <param name="bytes">Input byte array</param>
		/// <returns>True if success, else false</returns>
		public bool Decode(Bytes bytes)
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

			return ReadFrom(reader);
		}

		/// <summary>
		/// Encode an object to bytes.
		/// </summary>
		/// <returns>Encoded byte array</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

			WriteTo(writer);

			return bytes;
		}

		/// <summary>
		/// Reconstruct the object by reading the data from a binary reader.
		/// </summary>
		/// <param name="reader">Input binary reader</param>
		/// <returns>True if success, else false</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			// The SV is decoded into a temporary object, so on a failed block or an exception this
			// object keeps its previous PRN and blocks.
			try
			{
				GPSEphemerisSV sv = new GPSEphemerisSV(PRN.Null);

				// The wire layout is an Int16 PRN, then an Int16 block count, then each block,
				// matching WriteTo.
				int prn = reader.ReadInt16();
				sv.prn = new PRN(prn);

				int n = reader.ReadInt16();
				for (int i = 0; i < n; ++i)
				{
					GPSEphemeride ephemeride = new GPSEphemeride();
					if (!ephemeride.ReadFrom(reader))
						return false;

					sv.ephemerides.Add(ephemeride);
				}

				this.prn = sv.prn;
				this.ephemerides = sv.ephemerides;

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Copy the content of the object to a binary writer.
		/// </summary>
		/// <param name="writer">Output binary writer</param>
		public void WriteTo(BinaryWriter writer)
		{
			// The PRN and the count are written as Int16, so the reader reads them back with
			// ReadInt16.
			writer.Write((Int16)prn.Value);

			int n = ephemerides.Count;
			writer.Write((Int16)n);
			
			for (int i = 0; i < n; ++i)
			{
				GPSEphemeride e = (GPSEphemeride)ephemerides[i];
				e.WriteTo(writer);
			}
		}
		#endregion

		#region Data Assembly
		/// <summary>
		/// Update the ephemeris set from a given ephemeris block.
		/// </summary>
		/// <param name="ephemeride">ephemeris block</param>
		/// <returns>true if the container is updated, else false</returns>
		public bool Update(IGPSEphemeride ephemeride)
		{
			// Only the newest block is checked for a duplicate. A block equal to an older entry is
			// inserted again at the front.
			if (ephemerides.Count > 0 && GPSEphemeride.IsTheSameAs(ephemeride, ephemerides[0]))
				return false;

			ephemerides.Insert(0, ephemeride);

			int n = ephemerides.Count;
			if (n > Depth)
				ephemerides.RemoveRange(Depth, n - Depth);

			return true;
		}
		#endregion

		#region Data Accessing
		public PRN PRN
		{
			get { return prn; }
		}

		public bool IsHealthy
		{
			get
			{
				// With no ephemeris held, the SV counts as unhealthy.
				if (ephemerides.Count == 0)
					return false;

				return ephemerides[0].Health == 0;	// No problem
			}
		}

		public override string ToString()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.Capacity = 6 + 5 * ephemerides.Count;

			text.Append(prn.ToString());

			foreach (IGPSEphemeride e in ephemerides)
			{
				text.Append(string.Format(" {0:000}", e.IODE));
			}

			return text.ToString();
		}

		public int Count
		{
			get { return ephemerides.Count; }
		}

		public IGPSEphemeride this[int i]
		{
			get { return ephemerides[i]; }
		}

		public bool HasEphemeris
		{
			get { return ephemerides.Count > 0; }
		}

		/// <summary>
		/// This throws on an empty list; check HasEphemeris first.
		/// </summary>
		public IGPSEphemeride Current
		{
			get { return ephemerides[0]; }
		}
		#endregion

		#region Enumerator
		public IEnumerator<IGPSEphemeride> GetEnumerator()
		{
			return ephemerides.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ephemerides.GetEnumerator();
		}
		#endregion
	}
}
