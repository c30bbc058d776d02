using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	public class GlonassEphemerisSV: IGlonassEphemerisSV, IRegularClass<IGlonassEphemerisSV>, ICloneable, IFlattenable, IArray<IGlonassEphemeride>, IEnumerable<IGlonassEphemeride>, IEnumerable
	{
		/// <summary>
		/// The ephemerides below are kept newest first, so index 0 is always the current block.
		/// </summary>
		private Slot slot;
		/// <summary>
		/// The ephemeris block in use, and up to 3 backups, with the current ephemeris first
		/// </summary>
		private List<GlonassEphemeride> ephem;
		/// <summary>
		/// 10800 seconds is three hours. Blocks further apart than this are treated as separate
		/// series, and their TbCount is not linked.
		/// </summary>
		public static TimeSpan	GapStarts = new TimeSpan(0, 0, 10800);
		/// <summary>
		/// Update trims the list back to this many blocks after each insertion.
		/// </summary>
		private const int Depth = 4;
		/// <summary>
		/// Create a GlonassEphemerisSV
		/// </summary>
		/// <param name="_slot">The slot number for the ephemeris</param>
		public GlonassEphemerisSV(Slot _slot)
		{
			slot = _slot;
			ephem = new List<GlonassEphemeride>();
		}
		/// <summary>
		/// Create a GlonassEphemerisSV
		/// </summary>
		/// <param name="sv">The GlonassEphemerisSV to be copied.</param>
		public GlonassEphemerisSV(GlonassEphemerisSV sv)
		{
			ephem = new List<GlonassEphemeride>();
			Copy(sv);
		}
		/// <summary>
		/// Copy one GlonassEphemerisSV to this one
		/// </summary>
		/// <param name="sv">The GlonassEphemerisSV to be copied.</param>
		public void Copy(IGlonassEphemerisSV sv)
		{
			slot = sv.Slot;
			ephem.Clear();
			int	nmr = sv.NmrEphem;
			for (int i = 0; i < nmr; i++) {
				GlonassEphemeride glo = sv.GetEphem(i) as GlonassEphemeride;
				if (glo != null) {
					ephem.Add(glo);
				}
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Copy this GlonassEphemerisSV to a new GlonassEphemerisSV
		/// </summary>
		/// <returns>The freshly-created copy</returns>
		public IGlonassEphemerisSV Clone() 
		{
			return new GlonassEphemerisSV(this);
		}

		/// <summary>
		/// Copy this GlonassEphemerisSV to a new GlonassEphemerisSV
		/// </summary>
		/// <returns>The freshly-created copy</returns>
		object ICloneable.Clone() 
		{
			return Clone();
		}

		#endregion

		#region IRegularClass Members

		/// <summary>
		/// Set this GlonassEphemerisSV blocks to default empty state
		/// </summary>
		public void SetToDefault()
		{
			Reset();
		}

		/// <summary>
		/// Create a new GlonassEphemerisSV in the default state
		/// </summary>
		/// <returns>A default GlonassEphemerisSV blocks</returns>
		public IGlonassEphemerisSV CreateDefault() 
		{
			return new GlonassEphemerisSV(Slot.Null);
		}

		#endregion

		#region IFlattenable Members

		/// <summary>
		/// How many bytes will be required to send this item
		/// </summary>
		/// <returns>The required count</returns>
		public int BytesRequired {

			get {
				// The layout is the slot, then a 2-byte count, then the blocks. The size assumes
				// every block encodes to the same length as ephem[0].
				return slot.BytesRequired + 2 + (NmrEphem > 0 ? NmrEphem * ephem[0].BytesRequired : 0);
			}

		}

		/// <summary>
		/// Obtain this item from a representative stream of bytes
		/// </summary>
		/// <param name="bytes">The representative bytes</param>
		/// <returns>True if the extraction was valid and this item now has valid data.</returns>
		public bool Decode(Bytes bytes) 
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		/// <summary>
		/// Create a set of bytes that represents this item
		/// </summary>
		/// <returns>The Bytes block created.</returns>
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
		/// Serialise this GlonassEphemerisSV blocks to a binary stream
		/// </summary>
		/// <param name="writer">The stream onto which the blocks will be written.</param>
		public void WriteTo(BinaryWriter writer)
		{
			slot.WriteTo(writer);
			int nmrEphem = NmrEphem;
			// The count is written as a short, so more than 32767 blocks would not round-trip.
			writer.Write((short)nmrEphem);
			for (int i = 0; i < nmrEphem; i++) {
				ephem[i].WriteTo(writer);
			}
		}

		/// <summary>
		/// Update this item from a binary stream
		/// </summary>
		/// <param name="reader">The binary stream</param>
		public bool ReadFrom(BinaryReader reader)
		{
			try {
				// Parsing goes into a temporary object, so on any failure this object keeps its
				// previous contents.
				GlonassEphemerisSV sv = new GlonassEphemerisSV(Slot.Null);
				if (!sv.slot.ReadFrom(reader)) {return false;}
				int nmrEphem = reader.ReadInt16();
				for (int i = 0; i < nmrEphem; i++) {
					GlonassEphemeride glo = new GlonassEphemeride();
					if (!glo.ReadFrom(reader)) {return false;}
					sv.ephem.Add(glo);
				}
				// Set TbCounts within valid series (where time difference is less than GapStarts)
				for (int i = nmrEphem - 2; i >= 0; --i) {
					GlonassEphemeride newer = sv.ephem[i + 1];
					GlonassEphemeride older = sv.ephem[i];
					TimeSpan difference = newer.TbDifference(older);
					if (difference < GapStarts) {
						// A different Tb restarts the count at 0. An equal Tb extends a
						// non-negative count by one, for example 2 becomes 3. Pairs further apart
						// than GapStarts keep the count they were read with.
						if (!older.Posn.IsTheSameTb(newer.Posn)) {
							older.Posn.TbCount = 0;
						}
						else if (newer.Posn.TbCount >= 0) {
							older.Posn.TbCount = newer.Posn.TbCount + 1;
						}
					}
				}
				Copy(sv);
				return true;
			}
			catch (Exception) {
				return false;
			}
		}

		#endregion
	

		#region Glonass members

		#region IEnumerable<Ephemeris> Members

		/// <summary>
		/// Obtain an enumerator to return all the GlonassEphemeris items (ephemerides) in this GlonassEphemerisSV.
		/// Supports C# foreach syntax.
		/// </summary>
		/// <returns>The iterator</returns>
		public IEnumerator<IGlonassEphemeride> GetEnumerator()
		{
			for (int i = 0; i < NmrEphem; i++) {
				yield return ephem[i];
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Obtain an enumerator to return all the GlonassEphemeris items (ephemerides) in this GlonassEphemerisSV
		/// </summary>
		/// <returns>The iterator</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)(ephem.GetEnumerator());
		}

		#endregion

		/// <summary>
		/// Set the ephemeris block to default settings
		/// </summary>
		public void Reset() 
		{
			slot = Slot.Null;
			ephem.Clear();
		}

		/// <summary>
		/// Update this ephemeris block
		/// </summary>
		/// <param name="ephIn">A new set of orbit data to use to replace this ephemeris</param>
		/// <returns>True if the new set of orbital data was better and was used.</returns>
		public bool Update(IGlonassEphemeride ephIn)
		{
			// Don't do anything if it's not a GlonassEphemeride or this already contains it
			GlonassEphemeride eph = ephIn as GlonassEphemeride;
			// Any other IGlonassEphemeride implementation is ignored.
			if (eph == null) {
				return false;
			}
			int	numBlocks = NmrEphem;
			// The first block has no predecessor to link to, so its TbCount starts at -1.
			if (numBlocks == 0) {
				GlonassEphemeride newEph = new GlonassEphemeride(eph);
				newEph.Posn.TbCount = -1;
				ephem.Add(newEph);
				return true;
			}

			// At this point there's bound to be at least one GlonassEphemeris but possibly more
			GlonassEphemeride current = ephem[0];
			// Re-offering the block already in use, or an older one by ToI, changes nothing.
			if (eph == current) {
				return false;
			}
			if (eph.ToI < current.ToI) {
				return false;
			}

			// With the same body, the incoming object replaces the current block in place and
			// keeps the current TbCount. The incoming object is stored itself here, while the
			// other branches store a copy.
			if (current.HasTheSameBody(eph)) {
				// Use existing date (current might be date last time, i.e. before midnight)
				int tbCount = current.Posn.TbCount;
				ephem[0] = eph;
				ephem[0].Posn.TbCount = tbCount;
			}
			else {
				// A new body becomes the current block, and the previous current block becomes the
				// first backup.
				GlonassEphemeride newEph = new GlonassEphemeride(eph);
				ephem.Insert(0, newEph);
				GlonassEphemeride older = current;
				newEph.Posn.TbCount = -1;
				TimeSpan difference = newEph.TbDifference(older);
				// The rule is the same as in ReadFrom. Within three hours, a different Tb gives 0,
				// and an equal Tb gives the older count plus one. Otherwise the count stays at -1.
				if (difference < GapStarts) {
					if (!older.Posn.IsTheSameTb(newEph.Posn)) {
						newEph.Posn.TbCount = 0;
					}
					else if (older.Posn.TbCount >= 0) {
						newEph.Posn.TbCount = older.Posn.TbCount + 1;
					}
				}
				// At most Depth blocks are kept, and the oldest are dropped from the end.
				while (NmrEphem > Depth) {
					ephem.RemoveAt(ephem.Count - 1);
				}
			}

			// Remember that the almanac might have been used, so don't assume that this
			// ephemeris is valid.
			return true;
		}

		/// <summary>
		/// Obtain the slot number of the space vehicle
		/// </summary>
		public Slot Slot {
			get {
				return slot;
			}
		}

		public int Count {
			get {
				return ephem.Count;
			}
		}

		#endregion

		#region Ephemeris stuff

		/// <summary>
		/// Obtain the number of ephemerides in this orbital model
		/// </summary>
		public int NmrEphem {
			get {
				return ephem.Count;
			}
		}

		public IGlonassEphemeride GetEphem(int i)
		{
			return ephem[i];
		}

		/// <summary>
		/// Find an ephemeris with the given slot in this GlonassEphemerisSV
		/// </summary>
		/// <param name="slot">The slot number to match</param>
		/// <returns>Null if not found, otherwise the required GlonassEphemeris object</returns>
		public IGlonassEphemeride FindEphem(Slot slot) 
		{
			// Find matching slot number
			int n = slot.Value;
			int nmr = ephem.Count;
			for (int i = 0; i < nmr; i++) {
				IGlonassEphemeride eph = ephem[i];
				// The early return when a larger slot is met relies on the entries being in
				// ascending slot order.
				int m = eph.Slot.Value;
				int	v = m - n;
				if (v == 0) {
					return eph;
				}
				if (v > 0) {
					return null;
				}
			}
			return null;
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time.
		/// The orbit position will have corruptions removed.
		/// </summary>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculatePosn(GPSTime when, GlonassEphemeride.Result result)
		{
			int nmrEphem = NmrEphem;
			if (nmrEphem < 1) {
				return false;
			}
			if (!(ephem[0]).CalculatePosn(when, result)) {
				return false;
			}
			// A lone block has no predecessor to confirm its count, so the result reports -1.
			if (nmrEphem == 1) {
				result.TBCount = -1;
			}
			return true;
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time, using the previous ephemeris.
		/// If calculations are successful, the sense of the TBCount is changed, since the position
		/// returned has to be from the previous ephemeris (the TBCount has been forced to -1, which has
		/// this meaning since the TBCount is automatically corrupted across midnight (within an ephemeris
		/// set).
		/// </summary>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculateSecondPosn(GPSTime when, GlonassEphemeride.Result result)
		{
			int nmrEphem = NmrEphem;
			// The second position comes from the first backup, so at least two blocks are needed.
			if (nmrEphem < 2) {
				return false;
			}
			if (!ephem[1].CalculatePosn(when, result)) {
				return false;
			}
			// When there is no block older than the backup, its count cannot be confirmed, and -1
			// is reported.
			if (nmrEphem == 2) {
				result.TBCount = -1;
			}
			return true;
		}

		/// <summary>
		/// Determine whether an accurate calculation can be made at time t(b).
		/// </summary>
		/// <param name="tb">Time of broadcast</param>
		/// <param name="isChange">True if the hour-on-the-hour update has recently occurred</param>
		/// <returns>True if the CanCalcWith() method of one of the two newest ephemerides returns True.</returns>
		public bool CanCalcWith(int tb, bool isChange) 
		{
			int nmrEphem = NmrEphem;
			// Only the current block and one backup are consulted. Older backups never make a
			// calculation possible.
			if (nmrEphem > 2) {
				nmrEphem = 2;
			}
			for (int i = 0; i < nmrEphem; i++) {
				if (ephem[i].CanCalcWith(tb, isChange)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Read access only to the array of ephemerides
		/// </summary>
		public IGlonassEphemeride this[int i] {
			get {
				return ephem[i];
			}
		}

		/// <summary>
		/// Determines whether the satellite has a valid ephemeris
		/// </summary>
		public bool HasEphemeris {
			get {
				return ephem.Count > 0;
			}
		}

		/// <summary>
		/// Find the current ephemeris
		/// </summary>
		public IGlonassEphemeride Current {
			get {
				// This throws when there are no blocks, so check HasEphemeris first.
				return ephem[0];
			}
		}
		#endregion
	}
}
