/*
 * Holds one epoch of Beidou measurements: a time and a list of SVs that own the meas objects, plus
 * four flat views (CA, L1, L2 and all) that refer to the same meas objects for quick access by
 * frequency. The adding and copying paths either append each new meas to the views or rebuild them
 * through AssertMeasLists, so HasMeas, HasCA and the list properties follow the SVs. The binary
 * form is the week, the seconds as a double, then the SV list. Decoding fills a scratch set and
 * copies it into this one only on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


namespace IXMETRA.GNSS
{
    /// <summary>
    /// A set of Beidou measurements
    /// </summary>
    public class BeidouMeasSet : IBeidouMeasSet
    {
        private GPSTime when;			// The gps time
        private BeidouMeasSVList sv;	// The Beidou meas sv list
        // The following collections represent "views" into the measurement data
        private BeidouMeasList measCA;
        private BeidouMeasList measL1;
        private BeidouMeasList measL2;
        /// <summary>
        /// Receives every meas added, whatever its frequency, so it is the one view HasMeas
        /// consults.
        /// </summary>
        private BeidouMeasList measAll;

        #region Init

        public BeidouMeasSet()
        {
            Init();
        }

        public BeidouMeasSet(IBeidouMeasSet set)
        {
            Init();
            Copy(set);
        }

        #endregion

        /// <summary>
        /// Public, so calling it later swaps in a fresh time, SV list and four empty views; the
        /// constructors call it before Copy because Copy writes into these existing objects.
        /// </summary>
        public void Init()
        {
            when = new GPSTime();
            sv = new BeidouMeasSVList();
            measCA = new BeidouMeasList();
            measL1 = new BeidouMeasList();
            measL2 = new BeidouMeasList();
            measAll = new BeidouMeasList();
        }

        public void Reset()
        {
            // ResetSVs empties only the SV list, so the views must be cleared here as well or
            // HasMeas would still report the old meas.
            ResetSVs();
            when = GPSTime.Zero;
            ClearMeasLists();
        }

        /// <summary>
        /// Copies a Beidou measurement set into this one.
        /// </summary>
        /// <param name="set"></param>
        public void Copy(IBeidouMeasSet set)
        {
            when.Copy(set.GPSTime);
            sv.Copy(set.SV);
            // After the SV copy the views still hold the previous meas objects, so they are
            // rebuilt from the copied SVs.
            AssertMeasLists();
        }

        void IRegularClass<IConstellation>.Copy(IConstellation constellation)
        {
            IBeidouMeasSet set = constellation as IBeidouMeasSet;
            if (set != null)
            {
                Copy(set);
                return;
            }

            // Any IConstellation that is not an IBeidouMeasSet is rejected with an exception
            // rather than partly copied.
            throw new System.InvalidOperationException("Cannot copy a BeidouMeasSet from a IConstellation");
        }

        public IBeidouMeasSet Clone()
        {
            return new BeidouMeasSet(this);
        }

        IConstellation IRegularClass<IConstellation>.Clone()
        {
            return new BeidouMeasSet(this);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public IBeidouMeasSet CreateDefault()
        {
            return new BeidouMeasSet();
        }

        IConstellation IRegularClass<IConstellation>.CreateDefault()
        {
            return new BeidouMeasSet();
        }


        /// <summary>
        /// Returns the size of the Beidou meas set in bytes (used for encoding.)
        /// </summary>
        /// <returns></returns>
        public int BytesRequired
        {
            get
            {
                // 3 * 4 is 12 bytes: the week as a 4-byte int (ReadFrom uses ReadInt32) plus the
                // seconds as an 8-byte double, followed by the SV list's own size.
                return 3 * 4 + sv.BytesRequired;
            }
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


        public void WriteTo(BinaryWriter writer)
        {
            // Field order here must match ReadFrom: week, seconds, then the SV list.
            writer.Write(when.Week);
            writer.Write((double)when.Seconds);
            sv.WriteTo(writer);
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Working on a scratch set means a short or malformed stream, which returns false
                // or throws and is caught, leaves this set unchanged.
                BeidouMeasSet newSet = new BeidouMeasSet();
                // week
                int week = reader.ReadInt32();
                double sec = reader.ReadDouble();
                newSet.when = new GPSTime(week, sec);
                if (!newSet.sv.ReadFrom(reader))
                    return false;
                newSet.AssertMeasLists();
                Copy(newSet);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        #region IBeidouConstellation.

        public System.Collections.Generic.IEnumerator<IBeidouMeasSV> GetEnumerator()
        {
            return sv.GetEnumerator();
        }

        #endregion

        #region IConstellation Members

        public IGPSSVInfoSet GPS
        {
            // Only the Beidou accessor returns data; every other constellation accessor returns
            // null, so callers must check before use.
            get { return null; }
        }

        public IGlonassSVInfoSet Glonass
        {
            get { return null; }
        }

        public IBeidouSVInfoSet Beidou
        {
            get { return sv; }
        }

        public IGalileoSVInfoSet Galileo
        {
            get { return null; }
        }

        public IQZSSSVInfoSet QZSS
        {
            get { return null; }
        }

        public SVInfoSet<int> Other
        {
            get { return null; }
        }

        public int NmrSV
        {
            get { return sv.NmrSV; }
        }

        public IBeidouMeasSV GetSV(int i)
        {
            return sv[i];
        }

        public ISVInfo<PRN> this[int i]
        {
            get { return sv[i]; }
        }

        #endregion

        #region IMeasurement Members

        public GPSTime Time
        {
            get { return when; }
        }

        public void SetTime(GPSTime _when)
        {
            when = _when;
        }

        public void ResetSVs()
        {
            sv.Clear();
        }

        public void UpdateMeasSet(IBeidouMeasSet newMeasSet)
        {
            this.Copy(newMeasSet);
        }

        public bool HasMeas()
        {
            // Counts measAll, not the SVs, so an SV added by AddSV with no meas does not make this
            // true.
            return measAll.Count > 0;
        }

        public void Clear()
        {
            Reset();
        }

        #endregion

        #region IBeidouMeasSet Members

        public void AddSV(PRN prn)
        {
            sv.AddSV(prn);
        }

        public void AddSV(PRN prn, SAngle elev, SAngle azi)
        {
            sv.AddSV(prn, elev, azi);
        }

        /// <summary>
        /// Adds a meas to the measurement set.  Doesn't check if the meas already exists.
        /// </summary>
        /// <param name="prn">The PRN of the SV.</param>
        /// <param name="freqy">The frequency.</param>
        public BeidouMeas AddMeas(PRN prn, GPSFreqy freqy)
        {
            // Meas lacking a PRN or a frequency are dropped: this overload returns null and the
            // next one returns without adding anything.
            if (prn.IsNull || freqy.IsNull)
                return null;
            BeidouMeas meas = new BeidouMeas(prn, freqy);
            InternalAddMeas(meas);
            return meas;
        }

        public void AddMeas(IBeidouMeas iMeas)
        {
            if (iMeas.PRN.IsNull || iMeas.Freqy.IsNull)
                return;
            // The set stores the new BeidouMeas built from iMeas, not the caller's iMeas object.
            BeidouMeas meas = new BeidouMeas(iMeas);
            InternalAddMeas(meas);
        }

        private void ClearMeasLists()
        {
            measCA.Clear();
            measL1.Clear();
            measL2.Clear();
            measAll.Clear();
        }

        public void AssertMeasLists()
        {
            ClearMeasLists();
            // After a rebuild the views follow SV order and then each SV's meas order, which can
            // differ from the append order that InternalAddMeas produces.
            foreach (BeidouMeasSV measSV in sv)
            {
                foreach (BeidouMeas meas in measSV)
                {
                    InternalAddToList(meas);
                }
            }
        }

        private void InternalAddToList(BeidouMeas meas)
        {
            // The three frequency checks are independent; for example an L2 meas goes to measL2
            // and measAll, and a meas of any frequency other than CA, L1 or L2 reaches measAll
            // only.
            if (meas.Freqy == GPSFreqy.CA)
                measCA.AddMeas(meas);
            if (meas.Freqy == GPSFreqy.L1)
                measL1.AddMeas(meas);
            if (meas.Freqy == GPSFreqy.L2)
                measL2.AddMeas(meas);
            measAll.AddMeas(meas);
        }

        private void InternalAddMeas(BeidouMeas meas)
        {
            // Adding to the SV first and then to the views keeps both in step; AddFreq rebuilds
            // the views after adding to the SV.
            sv.AddMeas(meas);
            InternalAddToList(meas);
        }

        public BeidouMeas AddFreq(PRN prn, GPSFreqy freq)
        {
            // The SV for prn is created if absent; rebuilding all views instead of appending means
            // a meas already held by that SV, if ObtainFreq hands one back, is not listed twice.
            BeidouMeas meas = sv.AddFreq(prn, freq);
            AssertMeasLists();
            return meas;
        }

        public bool HasCA
        {
            get { return measCA.Count > 0; }
        }

        public bool HasL1
        {
            get { return measL1.Count > 0; }
        }

        public bool HasL2
        {
            get { return measL2.Count > 0; }
        }

        public IBeidouMeasList CA
        {
            get { return measCA; }
        }

        public IBeidouMeasList L1
        {
            get { return measL1; }
        }

        public IBeidouMeasList L2
        {
            get { return measL2; }
        }
        public IBeidouMeasList All
        {
            get { return measAll; }
        }


        public GPSTime GPSTime
        {
            get { return when; }
        }

        public IBeidouMeasSVList SV
        {
            get { return sv; }
        }


        #endregion

        public override string ToString()
        {
            // Gives the SV count then each SV's PRN in list order, e.g. "SV (2):" followed by two
            // PRNs.
            StringBuilder sb = new StringBuilder(string.Format("SV ({0}):", sv.NmrSV));
            foreach (BeidouMeasSV measSV in sv)
            {
                sb.Append(" " + measSV.PRN);
            }
            return sb.ToString();
        }
    }
}
