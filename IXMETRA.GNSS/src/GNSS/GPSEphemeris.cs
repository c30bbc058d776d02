using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Container of GPS ephemerdes for satellites.
	/// </summary>
	public class GPSEphemeris : IGPSEphemeris, System.ICloneable
	{
		/// <summary>
		/// The list is kept in ascending PRN order by AddToList, and Find depends on that order.
		/// </summary>
		private List<IGPSEphemerisSV> svs;

		/// <summary>
		/// Default constructor.<br/>
		/// Creates an empty object.
		/// </summary>
		public GPSEphemeris()
		{
			svs = new List<IGPSEphemerisSV>();
		}

		/// <summary>
		/// The flag is ignored. This builds the same empty container as the default constructor.
		/// </summary>
		public GPSEphemeris(bool dummy)
		{
			svs = new List<IGPSEphemerisSV>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="ephem">object to copy</param>
		public GPSEphemeris(IGPSEphemeris ephem)
		{
			Init();
			Copy(ephem);
		}

		#region Basic Data Management
		/// <summary>
		/// Creates a new object from a given one.
		/// </summary>
		/// <returns>cloned object</returns>
		public IGPSEphemeris Clone()
		{
			return new GPSEphemeris(this);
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
		public IGPSEphemeris CreateDefault()
		{
			return new GPSEphemeris();
		}

		private void Init()
		{
			svs = new List<IGPSEphemerisSV>();
		}

		/// <summary>
		/// Set the object to default.
		/// </summary>
		private void Reset()
		{
			svs.Clear();
		}

		/// <summary>
		/// Make a copy of an object.
		/// </summary>
		/// <param name="gpsEphem">object to copy</param>
		public void Copy(IGPSEphemeris gpsEphem)
		{
			svs.Clear();

			foreach (IGPSEphemerisSV sv in gpsEphem)
			{
				svs.Add(sv.Clone());
			}
		}
		#endregion

		#region Data Transfer
		/// <summary>
		/// Estimated number of bytes to represent an object.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				int n = 2;

				// Only the first SV's estimate is added, so the result is a starting capacity
				// rather than the full encoded size.
				if (svs.Count > 0)
					n += svs[0].BytesRequired;
				
				return n;
			}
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
			// Each SV is decoded into a temporary container, and the list is replaced only at the
			// end. An exception returns false and leaves the current content unchanged.
			GPSEphemeris ephem = new GPSEphemeris(true);

			int n = reader.ReadInt16();
			for (int i = 0; i < n; ++i)
			{
				try
				{
					IGPSEphemerisSV sv = new GPSEphemerisSV(PRN.Null);
					// An SV whose ReadFrom returns false is dropped without failing the whole
					// read, and the loop goes on reading from wherever the reader stopped.
					if (sv.ReadFrom(reader))
						ephem.svs.Add(sv);
				}
				catch (Exception)
				{
					return false;
				}
			}

			this.svs = ephem.svs;

			return true;
		}

		/// <summary>
		/// Copy the content of the object to a binary writer.
		/// </summary>
		/// <param name="writer">Output binary writer</param>
		public void WriteTo(BinaryWriter writer)
		{
			int n = svs.Count;
			writer.Write((Int16)n);

			for (int i = 0; i < n; ++i)
			{
				IGPSEphemerisSV sv = svs[i];
				sv.WriteTo(writer);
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
			// An SV is created and inserted in PRN order the first time its PRN is seen.
			GPSEphemerisSV sv = Obtain(ephemeride.PRN);
			return sv.Update(ephemeride);
		}
		#endregion

		#region Data Accessing
		/// <summary>
		/// Check if the SV is found in the container.
		/// </summary>
		/// <param name="prn">SV number</param>
		/// <returns>true if found, else false</returns>
		public bool Contains(PRN prn)
		{
			return Find(prn) != null;
		}

		/// <summary>
		/// Find the SV and return it.
		/// </summary>
		/// <param name="prn">SV number</param>
		/// <returns>SV if found, else null</returns>
		public IGPSEphemerisSV Find(PRN prn)
		{
			foreach (IGPSEphemerisSV sv in svs)
			{
				int svValue = sv.PRN.Value;
				if (svValue == prn.Value)
					return sv;

				// Because the list is sorted, the search stops once it passes the wanted PRN.
				if (sv.PRN.Value > prn.Value)
					return null;
			}

			return null;
		}

		/// <summary>
		/// Get a SV and create it if it does not exist in the container.
		/// </summary>
		/// <param name="prn">SV number</param>
		/// <returns>a SV</returns>
		private GPSEphemerisSV Obtain(PRN prn)
		{
			IGPSEphemerisSV sv = Find(prn);
			if (sv != null)
				return (GPSEphemerisSV)sv;

			GPSEphemerisSV ephemerisSV = new GPSEphemerisSV(prn);
			AddToList(ephemerisSV);

			return ephemerisSV;
		}

		private void AddToList(GPSEphemerisSV sv)
		{
			PRN prn = sv.PRN;

			int n = NmrSV;
			// The new SV goes before the first larger PRN, or at the end, so ascending order is
			// kept.
			for (int i = 0; i < n; ++i)
			{
				IGPSEphemerisSV sv1 = svs[i];
				if (prn.Value < sv1.PRN.Value)
				{
					svs.Insert(i, sv);
					return;
				}
			}

			svs.Add(sv);
		}
		#endregion

		#region Data I/O
		/// <summary>
		/// Set the container from a given ALF file.
		/// </summary>
		/// <param name="path">path to a ALF file</param>
		public void SetFromFile(string path)
		{
			ALFHeader hdr = new ALFHeader();
			hdr.Read(path);

			ALFStreamSet streamSet = hdr.Streams;
			int n = streamSet.Count;
			for (int i = 0; i < n; ++i)
			{
				ALFStream stream = streamSet[i];
				// Only GPS navigation-data streams are tried. The first one that decodes
				// successfully wins, and later streams are ignored.
				if (stream.DataType.Ident == ALFStream.GPSNavDataType.Ident)
				{
					Bytes bytes = hdr.GetStaticData(stream.Handle);
					BytesReader streamReader = new BytesReader(bytes);
					OrderedBinaryReader reader = new OrderedBinaryReader(streamReader, ByteOrder.PC);
					if (ReadFrom(reader))
						break;
				}
			}
		}

		/// <summary>
		/// Write the content of the object to a file.
		/// </summary>
		/// <param name="path">file path to write the object to</param>
		public void WriteToFile(string path)
		{
			Bytes bytes = new Bytes();
			// This is only the starting capacity; the writer fills the buffer as needed.
			bytes.Capacity = 8000;
			BytesWriter memory = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(memory, ByteOrder.PC);

			WriteTo(writer);

			QuickFile.Write(path, bytes, true);
		}
		#endregion

		public int NmrSV
		{
			get { return svs.Count; }
		}

		public IGPSEphemerisSV GetSV(int i)
		{
			return svs[i];
		}

		#region Enumerator
		public IEnumerator<IGPSEphemerisSV> GetEnumerator()
		{
			return svs.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return svs.GetEnumerator();
		}
		#endregion
	}
}
