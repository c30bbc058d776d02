using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// A subset of GPS SVs including Almanac attributes.
    /// Exists only as a list, we don't know whether it's
    /// all 32 SVs or some limited subset.
    /// </summary>
    /// <remarks>
    /// <para>Note that the mutator properties are read-write in order to
    /// help us copy around this object.  However, for any other classes applying
    /// to this object, we strongly suggest using the accessor
    /// properties only.</para>
    /// </remarks>
    public class AlmanacGPSSVSet
        : IAlmanacGPSSVSet,
        System.Collections.Generic.IEnumerable<IAlmanacGPSSV>,
        System.Collections.IEnumerable,
        IFlattenable,
        IRegularClass<IAlmanacGPSSVSet>,
        System.ICloneable
    {
        /// <summary>
        /// Recorded SVs, stored in PRN order.
        /// </summary>
        private RegularList<IAlmanacGPSSV> svs;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AlmanacGPSSVSet()
        {
            // The creator lets the list build default AlmanacGPSSV entries when decoding or
            // setting defaults.
            svs = new RegularList<IAlmanacGPSSV>(
                new Creator<IAlmanacGPSSV>(AlmanacGPSSV.Create));
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="info">GPS SV information to be copied.</param>
        public AlmanacGPSSVSet(IAlmanacGPSSVSet info)
        {
            svs = new RegularList<IAlmanacGPSSV>(
                new Creator<IAlmanacGPSSV>(AlmanacGPSSV.Create));

            Copy(info);
        }

        #region IAlmanacGPSSVSet Members

        /// <summary>
        /// Copy content from another set to this one.
        /// </summary>
        /// <param name="info">GPS SV information to be copied.</param>
        public void Copy(IAlmanacGPSSVSet info)
        {
            // Replaces the contents with those of info. Ordering and uniqueness are assumed to
            // already hold in the source.
            this.svs.Copy(info.SVs);
        }

        #endregion

        #region IRegularClass Members

        public IAlmanacGPSSVSet CreateDefault()
        {
            return new AlmanacGPSSVSet();
        }

        #endregion

        #region ICloneable Members

        public IAlmanacGPSSVSet Clone()
        {
            return new AlmanacGPSSVSet(this);
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        #region IFlattenable Members
        public void SetToDefault()
        {
            svs.SetToDefault();
        }

        /// <summary>
        /// Returns number of bytes required to save.
        /// </summary>
        public int BytesRequired
        {
            get { return svs.BytesRequired; }
        }

        /// <summary>
        /// Initializes content from givin byte array.
        /// </summary>
        /// <param name="bytes">Bytes to decode.</param>
        public bool Decode(Bytes bytes)
        {
            return svs.Decode(bytes);
        }

        /// <summary>
        /// Encodes content to new byte array.
        /// </summary>
        /// <returns>Encoded bytes.</returns>
        public Bytes Encode()
        {
            return svs.Encode();
        }

        /// <summary>
        /// Read content from it's fields.
        /// </summary>
        /// <param name="reader">Binary reader to read from.</param>
        public bool ReadFrom(BinaryReader reader)
        {
            return svs.ReadFrom(reader);
        }

        /// <summary>
        /// Writes content to it's fields.
        /// </summary>
        /// <param name="writer">Binary writer to write to.</param>
        public void WriteTo(BinaryWriter writer)
        {
            svs.WriteTo(writer);
        }

        #endregion

        public void Clear()
        {
            svs.Clear();
        }

        /// <summary>
        /// Add an Almanac SV, only ONE per PRN.
        /// </summary>
        /// <param name="toAdd">Item to add to the list.</param>
        public void Add(IAlmanacGPSSV toAdd)
        {
            // This keeps the list sorted by ascending PRN value with at most one entry per PRN.
            // Find and UpdateSV depend on that ordering to stop early.
            PRN prn = toAdd.PRN;

            for (int i = 0; i < svs.Count; i++)
            {
                IAlmanacGPSSV curSV = svs[i];
                int comp = prn.Value - curSV.PRN.Value;
                // A duplicate PRN is silently ignored and the existing record is kept, whatever
                // its issue time. Use UpdateSV to replace a record with a newer one.
                if (comp == 0)
                    return;

                if (comp < 0)
                {
                    svs.Insert(i, toAdd);
                    return;
                }
            }

            // Reached when the list is empty or every stored PRN is smaller, so appending keeps
            // the order.
            svs.Add(toAdd);
        }

        /// <summary>
        /// Number of SVs available from the Almanac.
        /// </summary>
        public int NmrSV
        {
            get { return svs.Count; }
        }

        /// <summary>
        /// Indexers...doesn't work on duplicate PRNs.
        /// </summary>
        /// <param name="i">Index of Elemental SAtellite.</param>
        /// <returns>Almanac SV at the given index.</returns>
        public IAlmanacGPSSV this[int i]
        {
            get { return svs[i]; }
        }

        /// <summary>
        /// Allows enumeration over SVs
        /// </summary>
        public IEnumerator<IAlmanacGPSSV> GetEnumerator()
        {
            return svs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return svs.GetEnumerator();
        }

        /// <summary>
        /// Finds an SV given it's PRN.
        /// </summary>
        /// <param name="prn">PRN to look for.</param>
        /// <returns>SV if found within the given almanac
        /// data, null if not found.</returns>
        public IAlmanacGPSSV Find(PRN prn)
        {
            // Sorted by PRN, so we can stop early
            for (int i = 0; i < svs.Count; i++)
            {
                IAlmanacGPSSV curSV = svs[i];
                int comp = prn.Compare(curSV.PRN);
                if (comp == 0)
                    return curSV;

                // Once a larger PRN is passed, the sorted order means no later entry can match.
                if (comp < 0)
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Updates or inserts an SV, keeping the later issue per PRN.
        /// </summary>
        /// <param name="toAdd"><b>IAlmanacGPSSV</b> to update/append.</param>
        /// <returns><b>True</b> if taken, <b>false</b> if disregarded.</returns>
        public bool UpdateSV(IAlmanacGPSSV toAdd)
        {
            // Sorted by PRN, so we can stop early
            for (int i = 0; i < svs.Count; i++)
            {
                IAlmanacGPSSV curSV = svs[i];
                int comp = toAdd.PRN.Compare(curSV.PRN);
                if (comp == 0)
                {
                    // Only a strictly newer issue time replaces an entry. An equal time keeps the
                    // stored record and returns false.
                    if (toAdd.ToI > curSV.ToI)
                    {
                        svs[i] = toAdd;
                        return true;
                    }

                    return false; // data is (equal or) older, rejected...
                }

                if (comp < 0)
                {
                    // insert in PRN order.
                    svs.Insert(i, toAdd);
                    return true;
                }
            }

            svs.Add(toAdd);
            return true;
        }

        /// <summary>
        /// Whether an SV is in the list.
        /// </summary>
        /// <returns><b>True</b> if an SV with this PRN is present.</returns>
        public bool Contains(PRN prn)
        {
            return this.Find(prn) != null;
        }

        /// <summary>
        /// Compute the position of an SV based on this Almanac
        /// data.
        /// </summary>
        /// <param name="prn">PRN of SV to compute position.</param>
        /// <param name="when">Get satellite position when?</param>
        /// <param name="where">Position of satellite.</param>
        /// <param name="clock">Apparent offset of the satellite's clock.</param>
        /// <returns><b>True</b> if computation succeeded, <b>false</b> if not.</returns>
        public bool CalculatePosn(
            PRN prn,
            GPSTime when,
            ECEF where,
            out double clock)
        {
            IAlmanacGPSSV sv = Find(prn);
            if (sv == null)
            {
                // The out parameter must be assigned on every path, so a missing PRN reports zero
                // offset together with false.
                clock = 0.0;
                return false;
            }

            return sv.CalculatePosn(when, where, out clock);
        }

        public RegularList<IAlmanacGPSSV> SVs
        {
            // This exposes the live list. Adding through it bypasses the ordering and uniqueness
            // that Add and UpdateSV maintain, which Find relies on.
            get { return svs; }
        }

    } // class AlmanacGPSSVSet
} // namespace IXMETRA.GNSS
