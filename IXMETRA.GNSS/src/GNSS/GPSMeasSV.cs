/*
 * Holds the measurements of one satellite, identified by PRN, together with its elevation/azimuth
 * info and an IsUsed flag. The ca, l1 and l2 fields point into the measurement list.
 * AssertFrequency rebuilds them after every list change made through Copy, AddMeas, UpdateMeas and
 * ResetMeas. The binary form is one PRN byte, then the info, then the measurement list. ReadFrom
 * decodes into a temporary object and copies it into this one only when every step succeeds.
 * CalcIonoDelay combines two measurements on different frequencies into a delay value.
 */
using System;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Summary description for GPSMeasSV.
	/// </summary>
	public class GPSMeasSV : IGPSMeasSV
	{
		private PRN prn;
		private GPSMeasList meas;
		private GPSMeasSVInfo info;
		private bool isUsed;
		/// <summary>
		/// Each shortcut is the list entry with the matching frequency, or the GPSMeas default when
		/// there is none; HasCA, HasL1, HasL2 and the SNR properties read them through IsNull.
		/// </summary>
		private IGPSMeas ca;
		private IGPSMeas l1;
		private IGPSMeas l2;

		public GPSMeasSV() : this(IXMETRA.GNSS.PRN.Null) {}

		public GPSMeasSV(PRN _prn)
		{
			Init();
			prn = _prn;
		}

		public GPSMeasSV(PRN _prn, SAngle elev, SAngle azi)
		{
			Init();
			prn = _prn;
			SetInfo(elev, azi);
		}

		public GPSMeasSV(GPSMeasSV measSet)
		{
			Init();
			Copy(measSet);
		}

		/// <summary>
		/// Creates the owned list and info objects; isUsed is left at false.
		/// </summary>
		private void Init()
		{
			prn = IXMETRA.GNSS.PRN.Null;
			meas = new GPSMeasList();
			info = new GPSMeasSVInfo();
			ca = GPSMeas.DefaultCA;
			l1 = GPSMeas.DefaultL1;
			l2 = GPSMeas.DefaultL2;
		}

		public void Reset()
		{
			prn = IXMETRA.GNSS.PRN.Null;
			meas.Clear();
			info.SetToDefault();
			ca = GPSMeas.DefaultCA;
			l1 = GPSMeas.DefaultL1;
			l2 = GPSMeas.DefaultL2;
		}

		// operations
		public static GPSMeasSV Create()
		{
			return new GPSMeasSV(IXMETRA.GNSS.PRN.Null);
		}

		public void Copy(IGPSMeasSV toCopy)
		{
			prn = toCopy.PRN;
			meas.Copy(toCopy.Meas);
			info.Copy(toCopy.Info);
			isUsed = toCopy.IsUsed;
			// The shortcuts must be rebuilt here because meas.Copy replaced every list entry with
			// a clone.
			AssertFrequency();
		}

		void IRegularClass<IGPSSVInfo>.Copy(IGPSSVInfo toCopy)
		{
			// If toCopy is not an IGPSMeasSV, the cast yields null and that null is what Copy
			// receives.
			IGPSMeasSV msvcopy = toCopy as IGPSMeasSV;
			Copy(msvcopy);
		}

		void IRegularClass<ISVInfo<PRN>>.Copy(ISVInfo<PRN> toCopy)
		{
			IGPSMeasSV msvcopy = toCopy as IGPSMeasSV;
			Copy(msvcopy);
		}

		public IGPSMeasSV Clone()
		{
			return new GPSMeasSV(this);
		}

		IGPSSVInfo IRegularClass<IGPSSVInfo>.Clone()
		{
			return new GPSMeasSV(this);
		}

		ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.Clone()
		{
			return new GPSMeasSV(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public void SetToDefault()
		{
			Reset();
		}

		public IGPSMeasSV CreateDefault()
		{
			return new GPSMeasSV(IXMETRA.GNSS.PRN.Null);
		}

		IGPSSVInfo IRegularClass<IGPSSVInfo>.CreateDefault()
		{
			return new GPSMeasSV(IXMETRA.GNSS.PRN.Null);
		}

		ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.CreateDefault()
		{
			return new GPSMeasSV(IXMETRA.GNSS.PRN.Null);
		}

		// other properties
		public int BytesRequired
		{
			get
			{
				// One byte for the PRN, matching the single byte that WriteTo writes.
				int bytesRequired = 1;
				bytesRequired += info.BytesRequired;
				bytesRequired += meas.BytesRequired;
				return bytesRequired;
			}
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			// Only the low byte of the PRN value is written.
			writer.Write((byte)prn.Value);
			info.WriteTo(writer);
			meas.WriteTo(writer);
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// Reading into a fresh object leaves this one unchanged when a read returns false
				// or throws. A PRN byte of 33 or more is rejected; 32 is still accepted.
				GPSMeasSV testSV = new GPSMeasSV(IXMETRA.GNSS.PRN.Null);
				testSV.prn = new PRN(reader.ReadByte());
				if (testSV.prn.Value > 32) return false;
				if (!testSV.info.ReadFrom(reader)) return false;
				if (!testSV.meas.ReadFrom(reader)) return false;
				// Each decoded measurement is given the PRN read for this satellite.
				foreach (GPSMeas meas in testSV.meas) meas.PRN = testSV.prn;
				testSV.AssertFrequency();
				Copy(testSV);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		
		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			System.IO.Stream st = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(st, ByteOrder.PC);
			return ReadFrom(r);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			System.IO.Stream st = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(st, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		// IEnumerable - readonly
		public System.Collections.Generic.IEnumerator<IGPSMeas> GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		// specific methods
		public void AddMeas(GPSMeas toAdd)
		{
			// toAdd is given this satellite's PRN before it is inserted, whatever PRN it carried.
			toAdd.PRN = prn;
			meas.AddMeas(toAdd);
            // The shortcuts are rebuilt from the list, since toAdd may have been merged into a
            // stored entry.
            AssertFrequency();
		}

		public void UpdateMeas(IGPSMeasSV sv)
		{
			// Existing valid info is kept. Invalid info is replaced only when sv has valid info.
			// The measurement list is always replaced.
			if (!info.IsValid)
			{
				if (sv.Info.IsValid) info.Copy(sv.Info);
			}
			meas.Copy(sv.Meas);
			AssertFrequency();
		}

		public void ResetMeas()
		{
			meas.Clear();
			AssertFrequency();
		}

		public void ResetInfo()
		{
			info.Reset();
		}

		public void SetInfo(SAngle elev, SAngle azi)
		{
			info.Set(elev, azi);
		}

		public bool CalcIonoDelay(ref QValue delay)
		{
			return CalcIonoDelay(ref delay, true, false);
		}

		/// <summary>
		/// kfac equals 1/(1 − gamma), so i = (gamma·pr1 − pr2)/(gamma − 1) and delay = pr1 − i =
		/// (pr2 − pr1)/(gamma − 1). For example, pr1 = 100 and pr2 = 110 give i ≈ 84.54 and delay ≈
		/// 15.46. The method returns false, leaving delay untouched, when either measurement or the
		/// requested range kind (smoothed or raw) is missing. useCA picks the C/A entry instead of
		/// L1.
		/// </summary>
		public bool CalcIonoDelay(ref QValue delay, bool useSmooth, bool useCA)
		{
			const double kfac = -1.54572778016316;
			const double gamma = 1.6469444444444445;
			IGPSMeas l1Meas = FindFreqy(useCA ? GPSFreqy.CA : GPSFreqy.L1);
			IGPSMeas l2Meas = FindFreqy(GPSFreqy.L2);
			if (l1Meas == null || l2Meas == null) return false;
			QValue pr1 = QValue.Default, pr2 = QValue.Default;
			if (useSmooth)
			{
				if ((!l1Meas.HasSmoothRange) || (!l2Meas.HasSmoothRange)) return false;
				pr1 = l1Meas.SmoothRange;
				pr2 = l2Meas.SmoothRange;
			}
			else
			{
				if ((!l1Meas.HasRange) || (!l2Meas.HasRange)) return false;
				pr1 = l1Meas.Range;
				pr2 = l2Meas.Range;
			}
			QValue i = kfac * (pr2 - gamma * pr1);
			delay = pr1 - i;
			return true;
		}

		/// <summary>
		/// Linear search that compares Freq values and returns the first match, or null when none
		/// matches.
		/// </summary>
		public IGPSMeas FindFreqy(GPSFreqy freqy)
		{
			for (int i = NmrMeas, j = 0; j < i; j ++)
			{
				if (meas[j].Freqy.Freq == freqy.Freq) return meas[j];
			}
			return null;
		}

		/// <summary>
		/// An existing entry is returned through an 'as' cast. Otherwise a new GPSMeas goes through
		/// AddMeas, which sets its PRN and rebuilds the shortcuts, and is then returned.
		/// </summary>
		public GPSMeas ObtainFreq(GPSFreqy freq)
		{
			IGPSMeas foundMeas = FindFreqy(freq);
			if (foundMeas != null) return foundMeas as GPSMeas;
			GPSMeas result = new GPSMeas(freq);
			AddMeas(result);
			return result;
		}

		private void AssertFrequency()
		{
			// Starting from the defaults lets a frequency that has left the list fall back to its
			// placeholder. If two entries share a frequency, the later one in list order wins.
			ca = GPSMeas.DefaultCA;
			l1 = GPSMeas.DefaultL1;
			l2 = GPSMeas.DefaultL2;
			foreach (GPSMeas measure in meas)
			{
				CheckFreqy(measure);
			}
		}

        private void CheckFreqy(IGPSMeas measure)
        {
			if (measure.Freqy == GPSFreqy.CA)
			{
				ca = measure;
				return;
			}
			if (measure.Freqy == GPSFreqy.L1)
			{
				l1 = measure;
				return;
			}
			if (measure.Freqy == GPSFreqy.L2)
			{
				l2 = measure;
				return;
			}
        }

		// IGPSMeasSV
		// more properties

		public int Count
		{
			get { return meas.NmrMeas; }
		}

		public int NmrMeas
		{
			get { return meas.NmrMeas; }
		}

		public IGPSMeas GetMeas(int i)
		{
			return meas[i];
		}

		public IGPSMeas this[int i]
		{
			get { return meas[i]; }
		}

		public PRN PRN
		{
			get { return prn; }
		}

		public GPSMeasSVInfo Info
		{
			get { return info; }
		}

		public bool HasInfo
		{
			get { return info.IsValid; }
		}

		public SAngle Elev
		{
			get { return info.Elev; }
		}

		public SAngle Azi
		{
			get { return info.Azi; }
		}

		public IGPSMeasList Meas
		{
			get { return meas; }
		}

		public IGPSMeas CA
		{
			get { return ca; }
		}

		public IGPSMeas L1
		{
			get { return l1; }
		}

		public IGPSMeas L2
		{
			get { return l2; }
		}

		/// <summary>
		/// A satellite counts as tracked only when its C/A shortcut is a real measurement with an
		/// SNR.
		/// </summary>
		public bool IsTracked
		{
			get { return HasSNR; }
		}

		public bool IsUsed
		{
			get { return isUsed; }
			set { isUsed = value; }
		}

		public bool HasPosition
		{
			get { return Info.IsValid; }
		}

		public bool HasSNR
		{
			get { return ((!ca.IsNull) && ca.HasSNR); }
		}

		public bool HasSNRL2
		{
			get { return ((!l2.IsNull) && l2.HasSNR); }
		}

		public bool BelowMask
		{
			// BelowMask, Unhealthy and Disabled return constant false in this class, and
			// StatusDesc returns an empty string.
			get { return false; }
		}

		public bool Unhealthy
		{
			get { return false; }
		}

		public bool Disabled
		{
			get { return false; }
		}

		public bool HasCA
		{
			get { return !ca.IsNull; }
		}

		public bool HasL1
		{
			get { return !l1.IsNull; }
		}

		public bool HasL2
		{
			get { return !l2.IsNull; }
		}

		public string StatusDesc
		{
			get { return string.Empty; }
		}

		public PRN Ident
		{
			get { return prn; }
		}

		public double SNR
		{
			get { return ca.SNR; }
		}

		public double SNR_L2
		{
			get { return l2.SNR; }
		}
    }
}
