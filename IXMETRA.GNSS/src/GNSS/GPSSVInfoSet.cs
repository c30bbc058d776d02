namespace IXMETRA.GNSS
{
	using System;
	using System.Collections.Generic;
    using System.Text;
	using System.IO;
	using IXMETRA.IO;
	using IXMETRA;

	#region GPS...
	/// <summary>
	/// Epoch with GPS satellites.
	/// </summary>
	public class GPSSVInfoSet : IGPSSVInfoSet
	{
		private List<IGPSSVInfo> svs;

		#region Constructors...
		/// <summary>
		/// Empty GPSSVInfoSet.
		/// </summary>
		public GPSSVInfoSet()
		{
			svs = new List<IGPSSVInfo>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="info"></param>
		public GPSSVInfoSet(IGPSSVInfoSet info)
		{
			svs = new List<IGPSSVInfo>();
			Copy(info);
		}
		#endregion

		#region Processing...
		/// <summary>
		/// A default object
		/// </summary>
		/// <returns></returns>
		public IGPSSVInfoSet CreateDefault() { return new GPSSVInfoSet(); }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public IGPSSVInfoSet Clone() { return new GPSSVInfoSet(this); }
		object System.ICloneable.Clone() { return Clone(); }

		/// <summary>
		/// Set this object to it's default state.
		/// </summary>
		public void SetToDefault()
		{
			// The default state is an empty set.
			Clear();
		}

		/// <summary>
		/// Copies a satellite info object.
		/// </summary>
		/// <param name="info"></param>
		public void Copy(IGPSSVInfoSet info)
		{
			svs.Clear();
			// The target list is cleared before copying, so Copy replaces the content rather than
			// merging into it, and each entry is added as a clone so the two sets do not share
			// satellite objects.
			foreach(IGPSSVInfo i in info)
			{
				IRegularClass<IGPSSVInfo> c = i as IRegularClass<IGPSSVInfo>;
				// Entries are appended in the source's order without going through Add, so the
				// copy keeps whatever order the source enumerates.
				svs.Add(c.Clone());
			}
		}
		#endregion

		#region IO...
		/// <summary>
		/// Number of bytes required to build the flattened data package.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				// Two bytes for the Int16 satellite count, then each satellite's own size. For
				// example, three satellites of 10 bytes each need 2 + 30 = 32 bytes.
				int cb = 2;
				foreach(IGPSSVInfo sv in svs)
					cb += sv.BytesRequired;
				return cb;
			}
		}

		/// <summary>
		/// Sets data of this object to the info stored in the flattened data.
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns>true, if successful.</returns>
		public bool Decode(Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(r);
		}

		/// <summary>
		/// Flattens this object into a package, that later can be reconstructed.
		/// </summary>
		/// <returns>A bytes object containing the flattened data package or a truncated instance of it in case an error occurred.</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// Reserving the computed size up front lets the writer fill the buffer without it
			// having to grow during WriteTo.
			bytes.Capacity = BytesRequired;
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		/// <summary>
		/// Initializes the object by reading out it's specific data body from a BinaryReader.
		/// Data must have been prepared by WriteTo to form a consistent content.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>true, if successful.</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// The list is emptied first, so a failed read leaves only the satellites read
				// before the failure, not the previous content.
				svs.Clear();
				// The count is a signed 16-bit value; zero or a negative count reads no satellites
				// and returns true with an empty set.
				short nmrSv = reader.ReadInt16();
				for (int i = 0; i < nmrSv; ++i)
				{
					IGPSSVInfo sv = CreateDefaultSV();
					if (!sv.ReadFrom(reader))
					{
						return false;
					}
					// Entries go through Add, so the stored order is ascending PRN whatever the
					// stream order, and repeated PRNs in the stream leave only the last one.
					Add(sv);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sequentially writes this object to a BinaryWriter. The data is required to be consistent on interface level.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(BinaryWriter writer)
		{
			StandardWriteBody(this, writer);
		}

		/// <summary>
		/// The number of bytes the serialized representation will take in case WriteBodyTo is used on the object
		/// until the object does not get changed.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <returns></returns>
		public static int StandardBytesRequired(IGPSSVInfoSet infoSet)
		{
			// Two bytes for the count plus the standard size of each satellite, the same layout
			// that StandardWriteBody produces.
			int cb = 2;
			foreach (IGPSSVInfo sv in infoSet) 
			{
				cb += GPSSVInfo.StandardBytesRequired(sv);
			}
			return cb;
		}

		/// <summary>
		/// The standard writing process.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <param name="writer"></param>
		public static void StandardWriteBody(IGPSSVInfoSet infoSet, BinaryWriter writer)
		{
			// The count is written as Int16, matching ReadInt16 in ReadFrom; it must come before
			// the satellites because the reader uses it as the loop bound.
			writer.Write((Int16) infoSet.NmrSV);
			foreach(IGPSSVInfo sv in infoSet)
			{
				// Each satellite's identifier is written before its body.
				sv.Ident.WriteTo(writer);
				GPSSVInfo.StandardWriteBody(sv, writer);
			}
		}
		#endregion

		#region IEnumerable<IGPSSVInfo> Members
		public IEnumerator<IGPSSVInfo> GetEnumerator()
		{
			// The typed enumerator walks the internal list directly, so the set must not be
			// changed while it is being enumerated.
			return svs.GetEnumerator() as IEnumerator<IGPSSVInfo>;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return svs.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Clears the content.
		/// </summary>
		public void Clear()
		{
			svs.Clear();
		}

		/// <summary>
		/// Adds svInfo (replacing those of same PRN).
		/// </summary>
		/// <remarks>Placed in ascending order of PRN.</remarks>
		/// <param name="toAdd"></param>
		public void Add(IGPSSVInfo toAdd)
		{
			// The list is kept in ascending PRN order with at most one entry per PRN value. For
			// example, with PRNs 3, 7 and 12 stored, adding 9 inserts it at index 2 and adding 7
			// replaces the existing entry at index 1.
			int v = toAdd.PRN.Value;
			int n = svs.Count;
			for (int i = 0; i < n; i++)
			{
				int iV = svs[i].PRN.Value;
				// A matching PRN replaces the stored object in place, so the count stays the same
				// and the earlier object is no longer held.
				if (iV == v)
				{
					svs[i] = toAdd;
					return;
				}
				else if (v < iV)
				{
					svs.Insert(i, toAdd);
					return;
				}
			}
			// No stored PRN is equal or larger, which is also the case for an empty list, so the
			// new entry goes last.
			svs.Add(toAdd);
		}
        /// <summary>
        /// Adds a satellite with elev/azi.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, SVInfoFlags flags)
        {
            // The two SNR flags are removed from the caller's flags before they are ORed in, so
            // this overload never marks an SNR as present; only the SNR setters on the satellite
            // decide those bits.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GPSSVInfo sv = new GPSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.Flags |= flags;
            Add(sv);
        }
        /// <summary>
        /// Adds a satellite with elev/azi and L1 snr.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, SVInfoFlags flags)
        {
            // The caller's SNR flags are dropped so that the SNR bits come only from the SetSNR
            // call below, not from the flags parameter.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GPSSVInfo sv = new GPSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.Flags |= flags;

            Add(sv);
        }

        /// <summary>
        /// Adds a satellite with elev/azi, L1 and L2 snrs
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        /// <param name="snrL2"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
        {
            // The caller's SNR flags are dropped so that the L1 and L2 SNR bits come only from the
            // two SetSNR calls below.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GPSSVInfo sv = new GPSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.SetSNR_L2(snrL2);
            sv.Flags |= flags;

            Add(sv);
        }

		/// <summary>
		/// ActN number of obs satellites in obsEpoch.
		/// </summary>
		public int NmrSV 
		{ 
			get { return svs.Count; }
		}

        /// <summary>
        /// Returns the i.th satellite in this epoch.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IGPSSVInfo GetSV(int i) { return svs[i]; } 

        /// <summary>
        /// Index of satellite prn or value < 0 indicating no such satellite exists.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public int Find(PRN prn)
        {
            // Linear search in list order; it returns the first matching index, or -1 when the set
            // is empty or the PRN is absent.
            int n = NmrSV;
            for (int i = 0; i < n; i++) 
            {
                if(svs[i].PRN == prn)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// The required default.
        /// </summary>
        /// <returns></returns>
        public virtual IGPSSVInfo CreateDefaultSV()
        {
            // A placeholder PRN of -1 is used for an entry whose real identity is filled in by its
            // ReadFrom.
            return new GPSSVInfo(new PRN(-1));
        }
		/// <summary>
		/// Satellites after 'SV:', separated by spaces.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Output has the form "SV: 3 7 12", in stored order; an empty set gives just "SV:".
			StringBuilder sb = new StringBuilder(string.Format("SV:"));
			foreach(IGPSSVInfo iSV in svs)
				sb.Append(string.Format(" {0}",iSV.PRN));
			return sb.ToString();
		}
	}
	#endregion
	#region GLONASS...
	/// <summary>
	/// Epoch with GLONASS satellites.
               /// </summary>
               public class GlonassSVInfoSet : IGlonassSVInfoSet
               {
                              private List<IGlonassSVInfo> svs;

                              #region Constructors...
                              /// <summary>
                              /// Empty GlonassSVInfoSet.
                              /// </summary>
                              public GlonassSVInfoSet()
                              {
                                             svs = new List<IGlonassSVInfo>();
                              }
                              /// <summary>
                              /// Copy constructor.
                              /// </summary>
                              /// <param name="info"></param>
                              public GlonassSVInfoSet(IGlonassSVInfoSet info)
                              {
                                             svs = new List<IGlonassSVInfo>();
                                             Copy(info);
                              }
                              #endregion

                              #region Processing...
                              /// <summary>
                              /// A default object
                              /// </summary>
                              /// <returns></returns>
                              public IGlonassSVInfoSet CreateDefault() { return new GlonassSVInfoSet(); }

                              /// <summary>
                              /// Clones this instance.
                              /// </summary>
                              /// <returns></returns>
                              public IGlonassSVInfoSet Clone() { return new GlonassSVInfoSet(this); }
                              object System.ICloneable.Clone() { return Clone(); }

                              /// <summary>
                              /// Set this object to it's default state.
                              /// </summary>
                              public void SetToDefault()
                              {
                                             Clear();
                              }

                              /// <summary>
                              /// Copies a satellite info object.
                              /// </summary>
                              /// <param name="info"></param>
                              public void Copy(IGlonassSVInfoSet info)
                              {
                                             svs.Clear();
                                             // Copy replaces the content and stores clones, so the
                                             // two sets do not share satellite objects.
                                             foreach (IGlonassSVInfo i in info)
                                             {
                                                            IRegularClass<IGlonassSVInfo> c = i as IRegularClass<IGlonassSVInfo>;
                                                            svs.Add(c.Clone());
                                             }
                              }
                              #endregion

                              #region IO...
                              /// <summary>
                              /// Number of bytes required to build the flattened data package.
                              /// </summary>
                              public int BytesRequired
                              {
                                             get
                                             {
                                                            // Two bytes for the Int16 count plus each
                                                            // satellite's own size.
                                                            int cb = 2;
                                                            foreach (IGlonassSVInfo sv in svs)
                                                                           cb += sv.BytesRequired;
                                                            return cb;
                                             }
                              }

                              /// <summary>
                              /// Sets data of this object to the info stored in the flattened data.
                              /// </summary>
                              /// <param name="bytes"></param>
                              /// <returns>true, if successful.</returns>
                              public bool Decode(Bytes bytes)
                              {
                                             Stream s = new BytesReader(bytes);
                                             OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
                                             return ReadFrom(r);
                              }

                              /// <summary>
                              /// Flattens this object into a package, that later can be reconstructed.
                              /// </summary>
                              /// <returns>A bytes object containing the flattened data package or a truncated instance of it in case an error occurred.</returns>
                              public Bytes Encode()
                              {
                                             Bytes bytes = new Bytes();
                                             // Reserving the computed size lets the writer fill
                                             // the buffer without growing it.
                                             bytes.Capacity = BytesRequired;
                                             Stream s = new BytesWriter(bytes);
                                             OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
                                             WriteTo(w);
                                             return bytes;
                              }

                              /// <summary>
                              /// Initializes the object by reading out it's specific data body from a BinaryReader.
                              /// Data must have been prepared by WriteTo to form a consistent content.
                              /// </summary>
                              /// <param name="reader"></param>
                              /// <returns>true, if successful.</returns>
                              public bool ReadFrom(BinaryReader reader)
                              {
                                             try
                                             {
                                                            // The list is emptied first, so a failed read leaves
                                                            // only the satellites read before the failure.
                                                            svs.Clear();
                                                            // Zero or a negative count reads nothing and returns
                                                            // true with an empty set.
                                                            short nmrSv = reader.ReadInt16();
                                                            for (int i = 0; i < nmrSv; ++i)
                                                            {
                                                                           IGlonassSVInfo sv = CreateDefaultSV();
                                                                           if (!sv.ReadFrom(reader))
                                                                           {
                                                                                          return false;
                                                                           }
                                                                           // Unlike the other sets, entries are appended
                                                                           // directly in stream order instead of through Add,
                                                                           // so no slot ordering or replacement of duplicates
                                                                           // is done here.
                                                                           svs.Add(sv);
                                                            }
                                                            return true;
                                             }
                                             catch (Exception)
                                             {
                                                            return false;
                                             }
                              }

                              /// <summary>
                              /// Sequentially writes this object to a BinaryWriter. The data is required to be consistent on interface level.
                              /// </summary>
                              /// <param name="writer"></param>
                              public void WriteTo(BinaryWriter writer)
                              {
                                             StandardWriteBody(this, writer);
                              }

                              /// <summary>
                              /// The number of bytes the serialized representation will take in case WriteBodyTo is used on the object
                              /// until the object does not get changed.
                              /// </summary>
                              /// <param name="infoSet"></param>
                              /// <returns></returns>
                              public static int StandardBytesRequired(IGlonassSVInfoSet infoSet)
                              {
                                             int cb = 2;
                                             foreach (IGlonassSVInfo sv in infoSet)
                                             {
                                                            cb += GlonassSVInfo.StandardBytesRequired(sv);
                                             }
                                             return cb;
                              }

                              /// <summary>
                              /// The standard writing process.
                              /// </summary>
                              /// <param name="infoSet"></param>
                              /// <param name="writer"></param>
                              public static void StandardWriteBody(IGlonassSVInfoSet infoSet, BinaryWriter writer)
                              {
                                             // Written as Int16 to match ReadInt16 in ReadFrom,
                                             // and before the satellites because the reader uses
                                             // it as the loop bound.
                                             writer.Write((Int16) infoSet.NmrSV);
                                             foreach (IGlonassSVInfo sv in infoSet)
                                             {
                                                            sv.Ident.WriteTo(writer);
                                                            GlonassSVInfo.StandardWriteBody(sv, writer);
                                             }
                              }
                              #endregion

                              #region IEnumerable<IGlonassSVInfo> Members
                              public IEnumerator<IGlonassSVInfo> GetEnumerator()
                              {
                                             return svs.GetEnumerator() as IEnumerator<IGlonassSVInfo>;
                              }
                              System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                              {
                                             return svs.GetEnumerator();
                              }
                              #endregion

                              /// <summary>
                              /// Clears the content.
                              /// </summary>
                              public void Clear()
                              {
                                             svs.Clear();
                              }

                              /// <summary>
                              /// Adds svInfo (replacing those of same Slot).
                              /// </summary>
                              /// <remarks>Placed in ascending order of Slot.</remarks>
                              /// <param name="toAdd"></param>
                              public void Add(IGlonassSVInfo toAdd)
                              {
                                             // The list is kept in ascending slot order with at
                                             // most one entry per slot value; an equal slot
                                             // replaces the stored entry and a smaller one is
                                             // inserted before the first larger slot.
                                             int v = toAdd.Slot.Value;
                                             int n = svs.Count;
                                             for (int i = 0; i < n; i++)
                                             {
                                                            int iV = svs[i].Slot.Value;
                                                            if (iV == v)
                                                            {
                                                                           svs[i] = toAdd;
                                                                           return;
                                                            }
                                                            else if (v < iV)
                                                            {
                                                                           svs.Insert(i, toAdd);
                                                                           return;
                                                            }
                                             }
                                             // No stored slot is equal or larger, including the
                                             // empty case, so the entry goes last.
                                             svs.Add(toAdd);
                              }
                              /// <summary>
                              /// Adds a satellite with elev/azi.
                              /// </summary>
                              /// <param name="slot"></param>
                              /// <param name="elev"></param>
                              /// <param name="azi"></param>
                              public void AddSV(Slot slot, Angle elev, Angle azi, SVInfoFlags flags)
                              {
                                             // The caller's SNR flags are dropped so this overload
                                             // never marks an SNR as present.
                                             flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

                                             GlonassSVInfo sv = new GlonassSVInfo(slot);
                                             sv.SetPosition(elev, azi);
                                             sv.Flags |= flags;
                                             Add(sv);
                              }
                              /// <summary>
                              /// Adds a satellite with elev/azi and L1 snr.
                              /// </summary>
                              /// <param name="slot"></param>
                              /// <param name="elev"></param>
                              /// <param name="azi"></param>
                              /// <param name="snr"></param>
                              public void AddSV(Slot slot, Angle elev, Angle azi, double snr, SVInfoFlags flags)
                              {
                                             // The SNR bits come from SetSNR, not from the flags
                                             // parameter.
                                             flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

                                             GlonassSVInfo sv = new GlonassSVInfo(slot);
                                             sv.SetPosition(elev, azi);
                                             sv.SetSNR(snr);
                                             sv.Flags |= flags;

                                             Add(sv);
                              }

                              /// <summary>
                              /// Adds a satellite with elev/azi, L1 and L2 snrs
                              /// </summary>
                              /// <param name="slot"></param>
                              /// <param name="elev"></param>
                              /// <param name="azi"></param>
                              /// <param name="snr"></param>
                              /// <param name="snrL2"></param>
                              public void AddSV(Slot slot, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
                              {
                                             // The L1 and L2 SNR bits come from the two SetSNR
                                             // calls, not from the flags parameter.
                                             flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

                                             GlonassSVInfo sv = new GlonassSVInfo(slot);
                                             sv.SetPosition(elev, azi);
                                             sv.SetSNR(snr);
                                             sv.SetSNR_L2(snrL2);
                                             sv.Flags |= flags;

                                             Add(sv);
                              }

                              /// <summary>
                              /// ActN number of obs satellites in obsEpoch.
                              /// </summary>
                              public int NmrSV
                              {
                                             get { return svs.Count; }
                              }

                              /// <summary>
                              /// Returns the i.th satellite in this epoch.
                              /// </summary>
                              /// <param name="i"></param>
                              /// <returns></returns>
                              public IGlonassSVInfo GetSV(int i) { return svs[i]; }

                              /// <summary>
                              /// Index of satellite slot or value < 0 indicating no such satellite exists.
                              /// </summary>
                              /// <param name="slot"></param>
                              /// <returns></returns>
                              public int Find(Slot slot)
                              {
                                             // Returns the first index with an equal slot, or -1
                                             // when absent or empty.
                                             int n = NmrSV;
                                             for (int i = 0; i < n; i++)
                                             {
                                                            if (svs[i].Slot == slot)
                                                                           return i;
                                             }
                                             return -1;
                              }
                              /// <summary>
                              /// The required default.
                              /// </summary>
                              /// <returns></returns>
                              public virtual IGlonassSVInfo CreateDefaultSV()
                              {
                                             // Slot.Null is the placeholder identity before
                                             // ReadFrom fills in the real one.
                                             return new GlonassSVInfo(Slot.Null);
                              }
                              /// <summary>
                              /// One shared instance is returned by Empty to every caller, so any
                              /// change to it would be seen by all of them.
                              /// </summary>
                              static GlonassSVInfoSet empty = new GlonassSVInfoSet();
                              /// <summary>
                              /// An empty GlonassSVInfoSet.
                              /// </summary>
                              /// <remarks>Do not make any attempt to change it's state.</remarks>
                              public static IGlonassSVInfoSet Empty
                              {
                                             get { return empty; }
                              }
                              /// <summary>
                              /// Satellites after 'SV:', separated by spaces.
                              /// </summary>
                              /// <returns></returns>
                              public override string ToString()
                              {
                                             StringBuilder sb = new StringBuilder(string.Format("SV:"));
                                             foreach (IGlonassSVInfo iSV in svs)
                                                            sb.Append(string.Format(" {0}", iSV.Slot));
                                             return sb.ToString(); 
                              }
               }
	#endregion
	#region Galileo...
	/// <summary>
	/// Epoch with Galileo satellites.
	/// </summary>
	public class GalileoSVInfoSet : IGalileoSVInfoSet
	{
		private List<IGalileoSVInfo> svs;

		#region Constructors...
		/// <summary>
		/// Empty GalileoSVInfoSet.
		/// </summary>
		public GalileoSVInfoSet()
		{
			svs = new List<IGalileoSVInfo>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="info"></param>
		public GalileoSVInfoSet(IGalileoSVInfoSet info)
		{
			svs = new List<IGalileoSVInfo>();
			Copy(info);
		}
		#endregion

		#region Processing...
		/// <summary>
		/// A default object
		/// </summary>
		/// <returns></returns>
		public IGalileoSVInfoSet CreateDefault() { return new GalileoSVInfoSet(); }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public IGalileoSVInfoSet Clone() { return new GalileoSVInfoSet(this); }
		object System.ICloneable.Clone() { return Clone(); }

		/// <summary>
		/// Set this object to it's default state.
		/// </summary>
		public void SetToDefault()
		{
			Clear();
		}

		/// <summary>
		/// Copies a satellite info object.
		/// </summary>
		/// <param name="info"></param>
		public void Copy(IGalileoSVInfoSet info)
		{
			svs.Clear();
			foreach(IGalileoSVInfo i in info)
			{
				IRegularClass<IGalileoSVInfo> c = i as IRegularClass<IGalileoSVInfo>;
				svs.Add(c.Clone());
			}
		}
		#endregion

		#region IO...
		/// <summary>
		/// Number of bytes required to build the flattened data package.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				// Two bytes for the Int16 count plus each satellite's own size.
				int cb = 2;
				foreach(IGalileoSVInfo sv in svs)
					cb += sv.BytesRequired;
				return cb;
			}
		}

		/// <summary>
		/// Sets data of this object to the info stored in the flattened data.
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns>true, if successful.</returns>
		public bool Decode(Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(r);
		}

		/// <summary>
		/// Flattens this object into a package, that later can be reconstructed.
		/// </summary>
		/// <returns>A bytes object containing the flattened data package or a truncated instance of it in case an error occurred.</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		/// <summary>
		/// Initializes the object by reading out it's specific data body from a BinaryReader.
		/// Data must have been prepared by WriteTo to form a consistent content.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>true, if successful.</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Emptied first, so a failed read leaves only the satellites read before the
				// failure.
				svs.Clear();
				short nmrSv = reader.ReadInt16();
				for (int i = 0; i < nmrSv; ++i)
				{
					IGalileoSVInfo sv = CreateDefaultSV();
					if (!sv.ReadFrom(reader))
					{
						return false;
					}
					// Added through Add, so the result is ascending by PRN and repeated PRNs keep
					// only the last one.
					Add(sv);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sequentially writes this object to a BinaryWriter. The data is required to be consistent on interface level.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(BinaryWriter writer)
		{
			StandardWriteBody(this, writer);
		}

		/// <summary>
		/// The number of bytes the serialized representation will take in case WriteBodyTo is used on the object
		/// until the object does not get changed.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <returns></returns>
		public static int StandardBytesRequired(IGalileoSVInfoSet infoSet)
		{
			int cb = 2;
			foreach (IGalileoSVInfo sv in infoSet) 
			{
				cb += GalileoSVInfo.StandardBytesRequired(sv);
			}
			return cb;
		}

		/// <summary>
		/// The standard writing process.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <param name="writer"></param>
		public static void StandardWriteBody(IGalileoSVInfoSet infoSet, BinaryWriter writer)
		{
			// Int16 count first, matching ReadInt16 in ReadFrom.
			writer.Write((Int16) infoSet.NmrSV);
			foreach(IGalileoSVInfo sv in infoSet)
			{
				sv.Ident.WriteTo(writer);
				GalileoSVInfo.StandardWriteBody(sv, writer);
			}
		}
		#endregion

		#region IEnumerable<IGalileoSVInfo> Members
		public IEnumerator<IGalileoSVInfo> GetEnumerator()
		{
			return svs.GetEnumerator() as IEnumerator<IGalileoSVInfo>;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return svs.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Clears the content.
		/// </summary>
		public void Clear()
		{
			svs.Clear();
		}

		/// <summary>
		/// Adds svInfo (replacing those of same PRN).
		/// </summary>
		/// <remarks>Placed in ascending order of PRN.</remarks>
		/// <param name="toAdd"></param>
		public void Add(IGalileoSVInfo toAdd)
		{
			// The list is kept in ascending PRN order with one entry per PRN value; an equal PRN
			// replaces, a smaller one is inserted before the first larger entry.
			int v = toAdd.PRN.Value;
			int n = svs.Count;
			for (int i = 0; i < n; i++)
			{
				int iV = svs[i].PRN.Value;
				if (iV == v)
				{
					svs[i] = toAdd;
					return;
				}
				else if (v < iV)
				{
					svs.Insert(i, toAdd);
					return;
				}
			}
			// No stored PRN is equal or larger, including the empty case, so the entry goes last.
			svs.Add(toAdd);
		}
        /// <summary>
        /// Adds a satellite with elev/azi.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, SVInfoFlags flags)
        {
            // The caller's SNR flags are dropped so that only the SNR setters mark an SNR as
            // present.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GalileoSVInfo sv = new GalileoSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.Flags |= flags;
            Add(sv);
        }
        /// <summary>
        /// Adds a satellite with elev/azi and L1 snr.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GalileoSVInfo sv = new GalileoSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.Flags |= flags;

            Add(sv);
        }

        /// <summary>
        /// Adds a satellite with elev/azi, L1 and L2 snrs
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        /// <param name="snrL2"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            GalileoSVInfo sv = new GalileoSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.SetSNR_L2(snrL2);
            sv.Flags |= flags;

            Add(sv);
        }

		/// <summary>
		/// ActN number of obs satellites in obsEpoch.
		/// </summary>
		public int NmrSV 
		{ 
			get { return svs.Count; }
		}

        /// <summary>
        /// Returns the i.th satellite in this epoch.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IGalileoSVInfo GetSV(int i) { return svs[i]; } 

        /// <summary>
        /// Index of satellite prn or value < 0 indicating no such satellite exists.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public int Find(PRN prn)
        {
            int n = NmrSV;
            for (int i = 0; i < n; i++) 
            {
                if(svs[i].PRN == prn)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// The required default.
        /// </summary>
        /// <returns></returns>
        public virtual IGalileoSVInfo CreateDefaultSV()
        {
            // PRN -1 is the placeholder identity until ReadFrom fills in the real one.
            return new GalileoSVInfo(new PRN(-1));
        }
		/// <summary>
		/// Satellites after 'SV:', separated by spaces.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(string.Format("SV:"));
			foreach(IGalileoSVInfo iSV in svs)
				sb.Append(string.Format(" {0}",iSV.PRN));
			return sb.ToString();
		}
	}
	#endregion
	#region Beidou...
	/// <summary>
	/// Epoch with Beidou satellites.
	/// </summary>
	public class BeidouSVInfoSet : IBeidouSVInfoSet
	{
		private List<IBeidouSVInfo> svs;

		#region Constructors...
		/// <summary>
		/// Empty BeidouSVInfoSet.
		/// </summary>
		public BeidouSVInfoSet()
		{
			svs = new List<IBeidouSVInfo>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="info"></param>
		public BeidouSVInfoSet(IBeidouSVInfoSet info)
		{
			svs = new List<IBeidouSVInfo>();
			Copy(info);
		}
		#endregion

		#region Processing...
		/// <summary>
		/// A default object
		/// </summary>
		/// <returns></returns>
		public IBeidouSVInfoSet CreateDefault() { return new BeidouSVInfoSet(); }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public IBeidouSVInfoSet Clone() { return new BeidouSVInfoSet(this); }
		object System.ICloneable.Clone() { return Clone(); }

		/// <summary>
		/// Set this object to it's default state.
		/// </summary>
		public void SetToDefault()
		{
			Clear();
		}

		/// <summary>
		/// Copies a satellite info object.
		/// </summary>
		/// <param name="info"></param>
		public void Copy(IBeidouSVInfoSet info)
		{
			svs.Clear();
			foreach(IBeidouSVInfo i in info)
			{
				IRegularClass<IBeidouSVInfo> c = i as IRegularClass<IBeidouSVInfo>;
				svs.Add(c.Clone());
			}
		}
		#endregion

		#region IO...
		/// <summary>
		/// Number of bytes required to build the flattened data package.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				int cb = 2;
				foreach(IBeidouSVInfo sv in svs)
					cb += sv.BytesRequired;
				return cb;
			}
		}

		/// <summary>
		/// Sets data of this object to the info stored in the flattened data.
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns>true, if successful.</returns>
		public bool Decode(Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(r);
		}

		/// <summary>
		/// Flattens this object into a package, that later can be reconstructed.
		/// </summary>
		/// <returns>A bytes object containing the flattened data package or a truncated instance of it in case an error occurred.</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		/// <summary>
		/// Initializes the object by reading out it's specific data body from a BinaryReader.
		/// Data must have been prepared by WriteTo to form a consistent content.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>true, if successful.</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Emptied first, so a failed read leaves only the satellites read before the
				// failure.
				svs.Clear();
				short nmrSv = reader.ReadInt16();
				for (int i = 0; i < nmrSv; ++i)
				{
					IBeidouSVInfo sv = CreateDefaultSV();
					if (!sv.ReadFrom(reader))
					{
						return false;
					}
					// Added through Add, so the result is ascending by PRN and repeated PRNs keep
					// only the last one.
					Add(sv);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sequentially writes this object to a BinaryWriter. The data is required to be consistent on interface level.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(BinaryWriter writer)
		{
			StandardWriteBody(this, writer);
		}

		/// <summary>
		/// The number of bytes the serialized representation will take in case WriteBodyTo is used on the object
		/// until the object does not get changed.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <returns></returns>
		public static int StandardBytesRequired(IBeidouSVInfoSet infoSet)
		{
			int cb = 2;
			foreach (IBeidouSVInfo sv in infoSet) 
			{
				cb += BeidouSVInfo.StandardBytesRequired(sv);
			}
			return cb;
		}

		/// <summary>
		/// The standard writing process.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <param name="writer"></param>
		public static void StandardWriteBody(IBeidouSVInfoSet infoSet, BinaryWriter writer)
		{
			// Int16 count first, matching ReadInt16 in ReadFrom.
			writer.Write((Int16) infoSet.NmrSV);
			foreach(IBeidouSVInfo sv in infoSet)
			{
				sv.Ident.WriteTo(writer);
				BeidouSVInfo.StandardWriteBody(sv, writer);
			}
		}
		#endregion

		#region IEnumerable<IBeidouSVInfo> Members
		public IEnumerator<IBeidouSVInfo> GetEnumerator()
		{
			return svs.GetEnumerator() as IEnumerator<IBeidouSVInfo>;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return svs.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Clears the content.
		/// </summary>
		public void Clear()
		{
			svs.Clear();
		}

		/// <summary>
		/// Adds svInfo (replacing those of same PRN).
		/// </summary>
		/// <remarks>Placed in ascending order of PRN.</remarks>
		/// <param name="toAdd"></param>
		public void Add(IBeidouSVInfo toAdd)
		{
			// Ascending PRN order with one entry per PRN value; an equal PRN replaces, a smaller
			// one is inserted before the first larger entry.
			int v = toAdd.PRN.Value;
			int n = svs.Count;
			for (int i = 0; i < n; i++)
			{
				int iV = svs[i].PRN.Value;
				if (iV == v)
				{
					svs[i] = toAdd;
					return;
				}
				else if (v < iV)
				{
					svs.Insert(i, toAdd);
					return;
				}
			}
			svs.Add(toAdd);
		}
        /// <summary>
        /// Adds a satellite with elev/azi.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, SVInfoFlags flags)
        {
            // The caller's SNR flags are dropped so that only the SNR setters mark an SNR as
            // present.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            BeidouSVInfo sv = new BeidouSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.Flags |= flags;
            Add(sv);
        }
        /// <summary>
        /// Adds a satellite with elev/azi and L1 snr.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            BeidouSVInfo sv = new BeidouSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.Flags |= flags;

            Add(sv);
        }

        /// <summary>
        /// Adds a satellite with elev/azi, L1 and L2 snrs
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        /// <param name="snrL2"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            BeidouSVInfo sv = new BeidouSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.SetSNR_L2(snrL2);
            sv.Flags |= flags;

            Add(sv);
        }

		/// <summary>
		/// ActN number of obs satellites in obsEpoch.
		/// </summary>
		public int NmrSV 
		{ 
			get { return svs.Count; }
		}

        /// <summary>
        /// Returns the i.th satellite in this epoch.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IBeidouSVInfo GetSV(int i) { return svs[i]; } 

        /// <summary>
        /// Index of satellite prn or value < 0 indicating no such satellite exists.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public int Find(PRN prn)
        {
            int n = NmrSV;
            for (int i = 0; i < n; i++) 
            {
                if(svs[i].PRN == prn)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// The required default.
        /// </summary>
        /// <returns></returns>
        public virtual IBeidouSVInfo CreateDefaultSV()
        {
            return new BeidouSVInfo(new PRN(-1));
        }
		/// <summary>
		/// Satellites after 'SV:', separated by spaces.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(string.Format("SV:"));
			foreach(IBeidouSVInfo iSV in svs)
				sb.Append(string.Format(" {0}",iSV.PRN));
			return sb.ToString();
		}
	}
	#endregion
	#region QZSS...
	/// <summary>
	/// Epoch with QZSS satellites.
	/// </summary>
	public class QZSSSVInfoSet : IQZSSSVInfoSet
	{
		private List<IQZSSSVInfo> svs;

		#region Constructors...
		/// <summary>
		/// Empty QZSSSVInfoSet.
		/// </summary>
		public QZSSSVInfoSet()
		{
			svs = new List<IQZSSSVInfo>();
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="info"></param>
		public QZSSSVInfoSet(IQZSSSVInfoSet info)
		{
			svs = new List<IQZSSSVInfo>();
			Copy(info);
		}
		#endregion

		#region Processing...
		/// <summary>
		/// A default object
		/// </summary>
		/// <returns></returns>
		public IQZSSSVInfoSet CreateDefault() { return new QZSSSVInfoSet(); }

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public IQZSSSVInfoSet Clone() { return new QZSSSVInfoSet(this); }
		object System.ICloneable.Clone() { return Clone(); }

		/// <summary>
		/// Set this object to it's default state.
		/// </summary>
		public void SetToDefault()
		{
			Clear();
		}

		/// <summary>
		/// Copies a satellite info object.
		/// </summary>
		/// <param name="info"></param>
		public void Copy(IQZSSSVInfoSet info)
		{
			svs.Clear();
			foreach(IQZSSSVInfo i in info)
			{
				IRegularClass<IQZSSSVInfo> c = i as IRegularClass<IQZSSSVInfo>;
				svs.Add(c.Clone());
			}
		}
		#endregion

		#region IO...
		/// <summary>
		/// Number of bytes required to build the flattened data package.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				int cb = 2;
				foreach(IQZSSSVInfo sv in svs)
					cb += sv.BytesRequired;
				return cb;
			}
		}

		/// <summary>
		/// Sets data of this object to the info stored in the flattened data.
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns>true, if successful.</returns>
		public bool Decode(Bytes bytes)
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(r);
		}

		/// <summary>
		/// Flattens this object into a package, that later can be reconstructed.
		/// </summary>
		/// <returns>A bytes object containing the flattened data package or a truncated instance of it in case an error occurred.</returns>
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		/// <summary>
		/// Initializes the object by reading out it's specific data body from a BinaryReader.
		/// Data must have been prepared by WriteTo to form a consistent content.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns>true, if successful.</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Emptied first, so a failed read leaves only the satellites read before the
				// failure.
				svs.Clear();
				short nmrSv = reader.ReadInt16();
				for (int i = 0; i < nmrSv; ++i)
				{
					IQZSSSVInfo sv = CreateDefaultSV();
					if (!sv.ReadFrom(reader))
					{
						return false;
					}
					// Added through Add, so the result is ascending by PRN and repeated PRNs keep
					// only the last one.
					Add(sv);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Sequentially writes this object to a BinaryWriter. The data is required to be consistent on interface level.
		/// </summary>
		/// <param name="writer"></param>
		public void WriteTo(BinaryWriter writer)
		{
			StandardWriteBody(this, writer);
		}

		/// <summary>
		/// The number of bytes the serialized representation will take in case WriteBodyTo is used on the object
		/// until the object does not get changed.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <returns></returns>
		public static int StandardBytesRequired(IQZSSSVInfoSet infoSet)
		{
			int cb = 2;
			foreach (IQZSSSVInfo sv in infoSet) 
			{
				cb += QZSSSVInfo.StandardBytesRequired(sv);
			}
			return cb;
		}

		/// <summary>
		/// The standard writing process.
		/// </summary>
		/// <param name="infoSet"></param>
		/// <param name="writer"></param>
		public static void StandardWriteBody(IQZSSSVInfoSet infoSet, BinaryWriter writer)
		{
			// Int16 count first, matching ReadInt16 in ReadFrom.
			writer.Write((Int16) infoSet.NmrSV);
			foreach(IQZSSSVInfo sv in infoSet)
			{
				sv.Ident.WriteTo(writer);
				QZSSSVInfo.StandardWriteBody(sv, writer);
			}
		}
		#endregion

		#region IEnumerable<IQZSSSVInfo> Members
		public IEnumerator<IQZSSSVInfo> GetEnumerator()
		{
			return svs.GetEnumerator() as IEnumerator<IQZSSSVInfo>;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return svs.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Clears the content.
		/// </summary>
		public void Clear()
		{
			svs.Clear();
		}

		/// <summary>
		/// Adds svInfo (replacing those of same PRN).
		/// </summary>
		/// <remarks>Placed in ascending order of PRN.</remarks>
		/// <param name="toAdd"></param>
		public void Add(IQZSSSVInfo toAdd)
		{
			// Ascending PRN order with one entry per PRN value; an equal PRN replaces, a smaller
			// one is inserted before the first larger entry.
			int v = toAdd.PRN.Value;
			int n = svs.Count;
			for (int i = 0; i < n; i++)
			{
				int iV = svs[i].PRN.Value;
				if (iV == v)
				{
					svs[i] = toAdd;
					return;
				}
				else if (v < iV)
				{
					svs.Insert(i, toAdd);
					return;
				}
			}
			svs.Add(toAdd);
		}
        /// <summary>
        /// Adds a satellite with elev/azi.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, SVInfoFlags flags)
        {
            // The caller's SNR flags are dropped so that only the SNR setters mark an SNR as
            // present.
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            QZSSSVInfo sv = new QZSSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.Flags |= flags;
            Add(sv);
        }
        /// <summary>
        /// Adds a satellite with elev/azi and L1 snr.
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            QZSSSVInfo sv = new QZSSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.Flags |= flags;

            Add(sv);
        }

        /// <summary>
        /// Adds a satellite with elev/azi, L1 and L2 snrs
        /// </summary>
        /// <param name="prn"></param>
        /// <param name="elev"></param>
        /// <param name="azi"></param>
        /// <param name="snr"></param>
        /// <param name="snrL2"></param>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
        {
            flags = flags & (~(SVInfoFlags.SNR | SVInfoFlags.SNRL2)); // Data consistency...

            QZSSSVInfo sv = new QZSSSVInfo(prn);
            sv.SetPosition(elev, azi);
            sv.SetSNR(snr);
            sv.SetSNR_L2(snrL2);
            sv.Flags |= flags;

            Add(sv);
        }

		/// <summary>
		/// ActN number of obs satellites in obsEpoch.
		/// </summary>
		public int NmrSV 
		{ 
			get { return svs.Count; }
		}

        /// <summary>
        /// Returns the i.th satellite in this epoch.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public IQZSSSVInfo GetSV(int i) { return svs[i]; } 

        /// <summary>
        /// Index of satellite prn or value < 0 indicating no such satellite exists.
        /// </summary>
        /// <param name="prn"></param>
        /// <returns></returns>
        public int Find(PRN prn)
        {
            int n = NmrSV;
            for (int i = 0; i < n; i++) 
            {
                if(svs[i].PRN == prn)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// The required default.
        /// </summary>
        /// <returns></returns>
        public virtual IQZSSSVInfo CreateDefaultSV()
        {
            return new QZSSSVInfo(new PRN(-1));
        }
		/// <summary>
		/// Satellites after 'SV:', separated by spaces.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(string.Format("SV:"));
			foreach(IQZSSSVInfo iSV in svs)
				sb.Append(string.Format(" {0}",iSV.PRN));
			return sb.ToString();
		}
	}
	#endregion
}
