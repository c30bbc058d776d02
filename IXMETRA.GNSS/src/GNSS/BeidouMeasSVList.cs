using System;
using System.Collections.Generic;
using System.IO;


namespace IXMETRA.GNSS
{
    /// <summary>
    /// A list of Beidou meas SVs, kept in order of their PRN.
    /// </summary>
    public class BeidouMeasSVList : IBeidouMeasSVList
    {
        /// <summary>
        /// Kept in ascending PRN order by ObtainSV, which inserts each new SV before the first
        /// larger PRN; Find does not depend on that order and scans linearly.
        /// </summary>
        private RegularList<IBeidouMeasSV> sv;

        #region Init

        public BeidouMeasSVList()
        {
            Init();
        }

        public BeidouMeasSVList(IBeidouMeasSVList svList)
        {
            Init();
            Copy(svList);
        }

        private void Init()
        {
            // The creator is what the list uses to build elements when it reads, so elements
            // decoded from a stream are BeidouMeasSV instances, which ObtainSV later casts to.
            sv = new RegularList<IBeidouMeasSV>(new Creator<IBeidouMeasSV>(BeidouMeasSV.Create));
        }

        #endregion

        public void Reset()
        {
            ResetSVs();
        }

        public void ResetSVs()
        {
            sv.Clear();
        }

        public void Clear()
        {
            sv.Clear();
        }

        public IBeidouMeasSVList CreateDefault()
        {
            return new BeidouMeasSVList();
        }

        IBeidouSVInfoSet IRegularClass<IBeidouSVInfoSet>.CreateDefault()
        {
            return CreateDefault();
        }

        public void SetToDefault()
        {
            Reset();
        }

        /// <summary>
        /// Creates a clone of itself.
        /// </summary>
        /// <returns>A copy of itself.</returns>
        public IBeidouMeasSVList Clone()
        {
            return new BeidouMeasSVList(this);
        }

        IBeidouSVInfoSet IRegularClass<IBeidouSVInfoSet>.Clone()
        {
            return new BeidouMeasSVList(this);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void Copy(IBeidouMeasSVList svList)
        {
            // Copies the elements through the list's own Copy; whether the SVs are shared or
            // duplicated depends on RegularList.
            sv.Copy(svList);
        }

        void IRegularClass<IBeidouSVInfoSet>.Copy(IBeidouSVInfoSet infoSet)
        {
            // The cast throws InvalidCastException when given any other IBeidouSVInfoSet
            // implementation.
            IBeidouMeasSVList svList = (IBeidouMeasSVList)infoSet;
            sv.Copy(svList);
        }

        public int BytesRequired
        {
            get { return sv.BytesRequired; }
        }

        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            Stream stream = new IXMETRA.IO.BytesReader(bytes);
            IXMETRA.IO.OrderedBinaryReader obr = new IXMETRA.IO.OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(obr);
        }

        public IXMETRA.IO.Bytes Encode()
        {
            IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
            bytes.Capacity = BytesRequired;
            Stream stream = new IXMETRA.IO.BytesWriter(bytes);
            IXMETRA.IO.OrderedBinaryWriter obw = new IXMETRA.IO.OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(obw);
            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Reads into a temporary list first, so a stream that fails part way leaves this
                // list unchanged and the method returns false instead of throwing.
                BeidouMeasSVList newSvList = new BeidouMeasSVList();
                if (!newSvList.sv.ReadFrom(reader))
                    return false;
                Copy(newSvList);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        public void WriteTo(BinaryWriter writer)
        {
            sv.WriteTo(writer);
        }

        #region IBeidouSVInfoSet.

        /// <summary>
        /// GetEnumerator allows access to the list of Beidou meas SVs.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public System.Collections.Generic.IEnumerator<IBeidouMeasSV> GetEnumerator()
        {
            return sv.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<IBeidouSVInfo> System.Collections.Generic.IEnumerable<IBeidouSVInfo>.GetEnumerator()
        {
            foreach (IBeidouMeasSV measSv in sv)
            {
                yield return measSv;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return sv.GetEnumerator();
        }

        #endregion

        #region ISVList

        public IBeidouSVInfo GetSV(int i)
        {
            return sv[i];
        }

        #endregion

        #region IBeidouMeasSVList.

        public int Count
        {
            get { return sv.Count; }
        }

        /// <summary>
        /// Returns the number of Beidou meas SVs.
        /// </summary>
        /// <returns>The length of the meas SV vector.</returns>
        public int NmrSV
        {
            get { return sv.Count; }
        }

        /// <summary>
        /// Finds the index of the given PRN in the SV list.
        /// </summary>
        /// <param name="prn">The PRN id.</param>
        /// <returns>The index of the prn.</returns>
        public int Find(PRN prn)
        {
            // Returns -1 when the PRN is absent, including on an empty list.
            int size = Count;

            for (int i = 0; i < size; i++)
            {
                if (sv[i].PRN == prn)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the meas SV with the given index i.
        /// </summary>
        /// <param name="i">The index.</param>
        /// <returns>The meas SV.</returns>
        public IBeidouMeasSV this[int i]
        {
            get { return sv[i]; }
        }

        /// <summary>
        /// Finds the meas SV with the given prn associated with it if one exists.  This function guarantees that a
        /// respective meas SV is in the map.  Hence, if one didn't exist, a new meas SV is created and
        /// added to the map.
        /// </summary>
        /// <param name="prn">The PRN id with which to get the meas.</param>
        /// <returns>An IBeidouMeasSV object.</returns>
        public BeidouMeasSV ObtainSV(PRN prn)
        {
            // A single pass finds an existing SV or its insertion point, so a PRN is never held
            // twice. For existing PRNs 3 and 9, obtaining 5 inserts at index 1 and obtaining 12
            // appends.
            int size = sv.Count;

            for (int i = 0; i < size; i++)
            {
                int comp = prn.Compare(sv[i].PRN);
                if (comp == 0)
                {
                    // prn is equivalent to the one in the meas SV at index i
                    return (BeidouMeasSV)sv[i];
                }
                else if (comp < 0)
                {
                    // prn is less than the one in the meas SV at index i
                    BeidouMeasSV newSV = new BeidouMeasSV(prn);
                    // Inserting before the first larger PRN keeps the list sorted without a later
                    // sort.
                    sv.Insert(i, newSV);
                    return newSV;
                }
            }

            BeidouMeasSV newSV2 = new BeidouMeasSV(prn);
            sv.Add(newSV2);

            return newSV2;
        }

        /// <summary>
        /// Add a SV to the measurement set.  If it already exists, it is left as it is.
        /// If it does not exist, the new SV is created.
        /// </summary>
        /// <param name="prn">The PRN of the SV.</param>
        public void AddSV(PRN prn)
        {
            ObtainSV(prn);
        }

        /// <summary>
        /// Add a SV to the measurement set and sets its elevation and azimuth.  If it does not
        /// exist, the new SV is created.
        /// </summary>
        /// <param name="prn">The PRN of the SV.</param>
        public void AddSV(PRN prn, SAngle elev, SAngle azi)
        {
            // Creates the SV if needed and then sets its elevation and azimuth, overwriting any
            // earlier values.
            BeidouMeasSV measSV  = ObtainSV(prn);
            measSV.SetInfo(elev, azi);
        }

        /// <summary>
        /// Adds a meas to it's respective SV object.
        /// </summary>
        /// <param name="meas">The meas to add.</param>
        /// <remarks>It doesn't do any of the duplication stuff to prevent overhead
        /// at the SV level.</remarks>
        public void AddMeas(BeidouMeas meas)
        {
            // Routes the measurement to the SV for its PRN, creating that SV if it is absent.
            BeidouMeasSV measSV = ObtainSV(meas.PRN);
            measSV.AddMeas(meas);
        }

        /// <summary>
        /// Obtains the meas SV with the given prn, creating it if needed, and
        /// returns its meas for the given frequency.
        /// </summary>
        /// <param name="prn">The prn with which to obtain the meas SV.</param>
        /// <param name="freq">The frequency.</param>
        /// <returns>A BeidouMeas object.</returns>
        public BeidouMeas AddFreq(PRN prn, GPSFreqy freq)
        {
            BeidouMeasSV measSV = ObtainSV(prn);
            // Returns the SV's measurement for this frequency, which ObtainFreq creates if absent.
            return measSV.ObtainFreq(freq);
        }
        #endregion
    }
}
