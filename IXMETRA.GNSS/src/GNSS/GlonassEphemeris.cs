using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// This class implements the Glonass orbital model.
	/// </summary>
	public class GlonassEphemeris: IGlonassEphemeris, IEnumerable<IGlonassEphemerisSV>, IEnumerable, IRegularClass<IGlonassEphemeris>, ICloneable, IFlattenable, IGlonassCalculator {

		/// <summary>
		/// The block for each satellite.
		/// </summary>
		private List<GlonassEphemerisSV> sv;

		/// <summary>
		/// Create a GlonassEphemeris object
		/// </summary>
		public GlonassEphemeris() 
		{
			// The per-slot blocks are kept in ascending slot order by ObtainSV. FindSVIndex
			// searches linearly and does not depend on that order.
			sv = new List<GlonassEphemerisSV>();
		}

		/// <summary>
		/// Create a GlonassEphemeris object
		/// </summary>
		public GlonassEphemeris(GlonassEphemeris ephemeris) 
		{
			sv = new List<GlonassEphemerisSV>();
			Copy(ephemeris);
		}

		/// <summary>
		/// Copy a GlonassEphemeris object
		/// </summary>
		public void Copy(IGlonassEphemeris ephemeris) 
		{
			// Entries keep the source's order and are not re-sorted. Entries that are not
			// GlonassEphemerisSV are skipped.
			sv.Clear();
			int nmr = ephemeris.NmrSV;
			for (int i = 0; i < nmr; i++) {
				GlonassEphemerisSV	v = ephemeris.GetSV(i) as GlonassEphemerisSV;
				if (v != null) {
   					sv.Add(new GlonassEphemerisSV(v));
				}
			}
		}

		/// <summary>
		/// Duplicate this GlonassEphemeris object
		/// </summary>
		public IGlonassEphemeris Clone() 
		{
			return new GlonassEphemeris(this);
		}

		/// <summary>
		/// Duplicate this GlonassEphemeris object
		/// </summary>
		object ICloneable.Clone() 
		{
			return Clone();
		}

		/// <summary>
		/// Duplicate this GlonassCalculator object
		/// </summary>
		IGlonassCalculator IGlonassCalculator.Clone() 
		{
			return Clone();
		}

		/// <summary>
		/// Set this GlonassEphemeris to default state
		/// </summary>
		public void SetToDefault()
		{
			Reset();
		}

		/// <summary>
		/// Create a new GlonassEphemeris in the default state
		/// </summary>
		public IGlonassEphemeris CreateDefault() 
		{
			return new GlonassEphemeris();
		}

		#region IFlattenable Members

		/// <summary>
		/// Serialise this GlonassEphemeris to a serial stream
		/// </summary>
		/// <param name="writer">The stream to be written to.</param>
		public void WriteTo(BinaryWriter writer) 
		{
			int n = NmrSV;
			// The slot count is written as a short, so the limit is 32767 slots.
			writer.Write((short)n);
			foreach (GlonassEphemerisSV v in sv) {
				v.WriteTo(writer);
			}
		}

		/// <summary>
		/// Update this GlonassEphemeris object from a serial stream
		/// </summary>
		/// <param name="reader">The stream representing the GlonassEphemeris</param>
		public bool ReadFrom(BinaryReader reader) 
		{
			GlonassEphemeris ephemeris;
			try {
				int count = reader.ReadInt16();
				// Parsing goes into a temporary object, so a failure part-way through leaves this
				// model unchanged.
				ephemeris = new GlonassEphemeris();
				for (int i = 0; i < count; i++) {
					GlonassEphemerisSV	esv = new GlonassEphemerisSV(Slot.Null);
					if (!esv.ReadFrom(reader)) {return false;}
					// Entries are appended in stream order, so the slot ordering after a read is
					// whatever WriteTo produced.
					ephemeris.sv.Add(esv);
				}
				Copy(ephemeris);
				return true;
			}
			catch (Exception) {
				return false;
			}
		}

		public bool Decode(Bytes bytes) 
		{
			Stream stream = new BytesReader(bytes);
			// ByteOrder.PC must match the writer used in Encode, or the counts and fields are
			// misread.
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode() 
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public int BytesRequired {

			get {
				// The 2 bytes are for the slot count, and each slot then adds its own size.
				int	required = 2;
				foreach (GlonassEphemerisSV v in sv) {
					required += v.BytesRequired;
				}
				return required;
			}
		}

		#endregion

		#region IEnumerable<IGlonassEphemerisSV> Members
		/// <summary>
		/// Obtain an enumerator to return all the GlonassEphemerisSV items in this GlonassEphemeris.
		/// Supports C# foreach syntax.
		/// </summary>
		/// <returns>The iterator</returns>
		public IEnumerator<IGlonassEphemerisSV> GetEnumerator() 
		{
			foreach (GlonassEphemerisSV toReturn in sv) {
				yield return toReturn;
			}
		}
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Obtain an enumerator to return all the GlonassEphemerisSV items (blocks) in this GlonassEphemeris
		/// </summary>
		/// <returns>The iterator</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)(sv.GetEnumerator());
		}

		#endregion

		#region Glonass members

		/// <summary>
		/// Reset the GlonassEphemeris object, forgetting all ephemerides in the process.
		/// </summary>
		private void Reset() 
		{
			sv.Clear();
		}

		/// <summary>
		/// Update the orbital model from new orbit data, ephemeris.
		/// </summary>
		/// <param name="ephem">The new orbit data to update the model with.</param>
		/// <returns>True if the new orbit data was better than that in the model, and was used to update the model.</returns>
		public bool Update(IGlonassEphemeride ephem) 
		{
			if (ephem == null) {
				return false;
			}
			// If the slot is unknown, an entry for it is created before the update. The entry
			// stays even when the update is rejected.
			GlonassEphemerisSV	svInfo = ObtainSV(ephem.Slot);
			return svInfo.Update(ephem);
		}

		/// <summary>
		/// Check whether the orbital model can be used to calculate the position of an orbit.
		/// </summary>
		/// <returns>True if there are ephemerides in the orbital model.</returns>
		public bool CalculationAvailable() 
		{
			// This counts slot entries, not ephemerides. A slot whose update was rejected still
			// makes it true.
			return NmrSV > 0;
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time.
		/// The orbit position will have corruptions removed.
		/// </summary>
		/// <param name="slot">The slot number of the satellite ephemeris whose orbit position is requested.</param>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculatePosn(Slot slot, GPSTime when, GlonassEphemeride.Result result)
		{
			// A negative index means the slot is unknown, and the method reports false instead of
			// calculating.
			int nmrSVInfo = FindSVIndex(slot);
			if (nmrSVInfo < 0) {
				return false;
			}
			if (!sv[nmrSVInfo].CalculatePosn(when, result)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time, using the second ephemeris.
		/// If calculations are successful, the sense of the TBCount is changed, since the position
		/// returned has to be from the second ephemeris (the TBCount has been forced to -1, which has
		/// this meaning since the TBCount is automatically corrupted across midnight (within an ephemeris
		/// set).
		/// </summary>
		/// <param name="slot">The slot number of the satellite ephemeris whose orbit position is requested.</param>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculateSecondPosn(Slot slot, GPSTime when, GlonassEphemeride.Result result)
		{
			int nmrSVInfo = FindSVIndex(slot);
			if (nmrSVInfo < 0) {
				return false;
			}
			if (!sv[nmrSVInfo].CalculateSecondPosn(when, result)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determine whether an accurate calculation can be made for a given slot at time t(b).
		/// </summary>
		/// <param name="slot">The slot number of the space vehicle.</param>
		/// <param name="tb">Time of broadcast</param>
		/// <param name="isChange">True if the hour-on-the-hour update has recently occurred</param>
		/// <returns>True if the current ephemeris for the slot is fresh enough to use .</returns>
		public bool CanCalcWith(Slot slot, int tb, bool isChange) 
		{
			int nmrSVInfo = FindSVIndex(slot);
			if (nmrSVInfo < 0) {
				return false;
			}
			return sv[nmrSVInfo].CanCalcWith(tb, isChange);
		}

		/// <summary>
		/// Determine whether an ephemeris is available and usable for a given time and slot.
		/// </summary>
		/// <param name="slot">The satellite for which the ephemeris is required.</param>
		/// <param name="when">The time for which the ephemeris is required.</param>
		/// <returns>True if the ephemeris exists and hasn't expired for the specified satellite and time.</returns>
		public bool IsValid(Slot slot, GPSTime when) 
		{
			int nmrSVInfo = FindSVIndex(slot);
			if (nmrSVInfo < 0) {
				return false;
			}
			// Only the current, newest block is tested for age. Backups are not considered.
			IGlonassEphemerisSV info = GetSV(nmrSVInfo);
			if (info.NmrEphem < 1) {
				return false;
			}
			return !info.GetEphem(0).IsTooOld(when);
		}

		/// <summary>
		/// Obtain the SVEphemeris matching the given slot number, creating a new
		/// one if the given slot number is not recognised.  The new
		/// SVEphemeris is placed in the array so that the slot numbers
		/// remain in ascending order.
		/// </summary>
		/// <param name="slot">The slot number of the space vehicle.</param>
		/// <returns>The required SVEphemeris</returns>
		private GlonassEphemerisSV ObtainSV(Slot slot) 
		{
			int nmrSv = FindSVIndex(slot);
			if (nmrSv >= 0) {
				return sv[nmrSv];
			}

			GlonassEphemerisSV newInfo = new GlonassEphemerisSV(slot);
			// Insert into the list in slot number order.
			int nmr = sv.Count;
			for (int i = 0; i < nmr; i++) {
				// This inserts before the first larger slot. For example, adding 5 to slots 2, 7,
				// 9 places it at index 1. A slot larger than all of them is appended.
				if (slot < sv[i].Slot) {
					// Add just here
					sv.Insert(i, newInfo);
					return newInfo;
				}
			}
			// must be after all others
			sv.Add(newInfo);
			return newInfo;
		}

		/// <summary>
		/// Return the location in the SV array of an SVEphemeris with a given slot number
		/// </summary>
		/// <param name="slot">The slot number for the satellite</param>
		/// <returns>The index of the matching entry</returns>
		private int FindSVIndex(Slot slot) 
		{
			int	nmr = sv.Count;
			// Find matching slot number
			for (int i = 0; i < nmr; i++) {
				// The search is linear and returns the first match, so it works whatever the order
				// of the list.
				if (sv[i].Slot == slot) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Find whether there is an SVEphemeris, and hence ephemerides, for the given slot number.
		/// </summary>
		/// <param name="slot">The slot number of the space vehicle.</param>
		/// <returns>True if the slot was found</returns>
		public bool Contains(Slot slot) 
		{
			return FindSVIndex(slot) != -1;
		}

		/// <summary>
		/// Obtain the number of space vehicle ephemerides in the orbital model
		/// </summary>
		/// <returns>The count.</returns>
		public int NmrSV {
			get {
				return sv.Count;
			}
		}

		/// <summary>
		/// Obtain access to a space vehicle ephemeris in the orbital model
		/// </summary>
		/// <param name="i">The index of the entry to find</param>
		/// <returns>The required entry</returns>
		public IGlonassEphemerisSV GetSV(int i)
		{
			return sv[i];
		}

		/// <summary>
		/// Find an ephemeris with the given slot in the orbital model
		/// </summary>
		/// <param name="slot">The slot number to match</param>
		/// <returns>Null if not found, otherwise the required GlonassEphemerisSV object</returns>
		public IGlonassEphemerisSV Find(Slot slot) 
		{
			int nmr = sv.Count;
			for (int i = 0; i < nmr; i++) {
				if (sv[i].Slot == slot) {
					return sv[i];
				}
			}
			return null;
		}
		#endregion

	}
}
