/*
 * Gathers all measurements of one satellite under a single PRN, together with its
 * elevation/azimuth info and a used flag. Every path that changes the measurement list ends in
 * AssertFrequency, which rescans the list and refreshes the cached CA, L1 and L2 references. When
 * a frequency is missing, its reference falls back to the shared BeidouMeas default, and these
 * cached references drive the Has and SNR properties. The binary form is a PRN byte followed by
 * the info and the list; reading pushes the PRN back into each measurement, since BeidouMeas does
 * not serialize it.
 */
using System;
using System.Collections;
using System.IO;

using IXMETRA.IO;

using System.Collections.Generic;
namespace IXMETRA.GNSS
{
	public class BeidouMeasSV : IBeidouMeasSV
	{
		PRN				prn;
		BeidouMeasList		meas;
		BeidouMeasSVInfo	info;
		/// <summary>
		/// Not part of Init, Reset or the binary form; only Copy (including the one ReadFrom ends
		/// with, which sets it false) and the IsUsed setter change it.
		/// </summary>
		bool			isUsed;

		/// <summary>
		/// Cached per-frequency entries rebuilt by AssertFrequency; each points into the list or at
		/// a shared default whose PRN is Null.
		/// </summary>
		IBeidouMeas		ca;
		IBeidouMeas		l1;
		IBeidouMeas		l2;

		public BeidouMeasSV() : this(PRN.Null) {}
		public BeidouMeasSV(PRN	_prn)
		{
			Init();
			prn = _prn;
		}
		public BeidouMeasSV(PRN	_prn, SAngle elev, SAngle azi)
		{
			Init();
			prn = _prn;
			SetInfo(elev, azi);
		}
		public BeidouMeasSV(BeidouMeasSV measSet)
		{
			Init();
			Copy(measSet);
		}

		private void Init()
		{
			prn		= PRN.Null;
			meas	= new BeidouMeasList();
			info	= default(BeidouMeasSVInfo);

			ca		= BeidouMeas.DefaultCA;
			l1		= BeidouMeas.DefaultL1;
			l2		= BeidouMeas.DefaultL2;
		}

		/// <summary>
		/// Clears PRN, list and info, and points the cached entries back at the shared defaults;
		/// isUsed is left as it was.
		/// </summary>
		public void						Reset()
		{
			prn		= PRN.Null;
			meas.Clear();
			info.SetToDefault();

			ca			= BeidouMeas.DefaultCA;
			l1			= BeidouMeas.DefaultL1;
			l2			= BeidouMeas.DefaultL2;
		}

		public static BeidouMeasSV Create()
		{
			return new BeidouMeasSV(PRN.Null);
		}
		public void					Copy(IBeidouMeasSV toCopy)
		{
			prn		= toCopy.PRN;
			meas.Copy(toCopy.Meas);
			info.Copy(toCopy.Info);

			isUsed = toCopy.IsUsed;

			AssertFrequency();
		}
		void IRegularClass<IBeidouSVInfo>.Copy(IBeidouSVInfo toCopy)
		{
			// The cast throws InvalidCastException when the argument does not implement
			// IBeidouMeasSV.
			IBeidouMeasSV _toCopy = (IBeidouMeasSV) toCopy;
			Copy(_toCopy);
		}
		void IRegularClass<ISVInfo<PRN>>.Copy(ISVInfo<PRN> toCopy)
		{
			IBeidouMeasSV _toCopy = (IBeidouMeasSV) toCopy;
			Copy(_toCopy);
		}

		public IBeidouMeasSV			Clone()
		{
			return new BeidouMeasSV(this);
		}
		IBeidouSVInfo IRegularClass<IBeidouSVInfo>.Clone()
		{
			return new BeidouMeasSV(this);
		}
		ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.Clone()
		{
			return new BeidouMeasSV(this);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		public void					SetToDefault()
		{
			Reset();
		}
		public IBeidouMeasSV			CreateDefault()
		{
			return new BeidouMeasSV(PRN.Null);
		}
		IBeidouSVInfo IRegularClass<IBeidouSVInfo>.CreateDefault()
		{
			return new BeidouMeasSV(PRN.Null);
		}
		ISVInfo<PRN> IRegularClass<ISVInfo<PRN>>.CreateDefault()
		{
			return new BeidouMeasSV(PRN.Null);
		}

		#region IFlattenable Members

		public int BytesRequired
		{
			get 
			{ 
				// One byte for the PRN written by WriteTo, plus the info and list sizes.
				int length = 1;
				length += info.BytesRequired;
				length += meas.BytesRequired;
				return length;
			}
		}

		public void WriteTo( BinaryWriter writer )
		{
			// The PRN is stored as a single byte.
			writer.Write( (byte) prn.Value );

			info.WriteTo(writer);
			meas.WriteTo(writer);
		}

		public bool ReadFrom( BinaryReader reader )
		{
			try 
			{
				// Decodes into a temporary, so a failed read leaves this object unchanged.
				BeidouMeasSV _tmp = new BeidouMeasSV(PRN.Null);

				_tmp.prn = new PRN( reader.ReadByte() );
				// PRN values above 32 are rejected before the rest is read.
				if (_tmp.prn.Value > 32) return false;
				
				if (!_tmp.info.ReadFrom( reader )) return false;
				if (!_tmp.meas.ReadFrom( reader )) return false;

				// The list's measurements carry no PRN on the wire, so each one gets this PRN. The
				// cast to BeidouMeas throws for any other type, and the catch turns that into
				// false.
				foreach( BeidouMeas measure in _tmp.meas )
				{
					measure.PRN = _tmp.prn;
				}
				_tmp.AssertFrequency();

				Copy( _tmp );

				return true;
			}
			catch (Exception ) 
			{
			}
			return false;
		}

		public bool Decode( Bytes bytes )
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader( stream, ByteOrder.PC );
			return ReadFrom( reader );
		}
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter( bytes );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( stream, ByteOrder.PC );

			WriteTo( writer );

			return bytes;
		}
		#endregion

		#region IEnumerable Members
		public System.Collections.Generic.IEnumerator<IBeidouMeas> GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return meas.GetEnumerator();
		}
		#endregion

		#region Public

		public void AddMeas( BeidouMeas toAdd )
		{
			// Stamps this satellite's PRN onto toAdd, so within the list Compare orders entries by
			// frequency alone.
			toAdd.PRN = prn;

			meas.AddMeas(toAdd);
			// Rebuilt from the list, since AddMeas may have merged toAdd into an existing entry.
			AssertFrequency();
		}

		public void UpdateMeas( IBeidouMeasSV sv )
		{
			// Info is taken from sv only when this object has none and sv's info is valid; the
			// measurements are always replaced by clones of sv's.
			if (!info.IsValid)
			{
				if (sv.Info.IsValid) info.Copy( sv.Info );
			}

			meas.Copy(sv.Meas);
		
			AssertFrequency();
		}

		public void ResetMeas()
		{
			meas.Clear();

			AssertFrequency();
		}
	
		public void	ResetInfo()
		{
			info.Reset();
		}
		
		public	void	SetInfo( SAngle elev, SAngle azi )
		{
			info.Set( elev, azi );
		}

		public bool CalcIonoDelay( ref QValue delay )
		{
			// Defaults to smoothed ranges and L1 rather than C/A.
			return CalcIonoDelay(ref delay, true, false );
		}

		public bool CalcIonoDelay( ref QValue delay, bool useSmooth, bool useCA )
		{
			IBeidouMeas m1 = FindFreqy( useCA ? GPSFreqy.CA : GPSFreqy.L1 );
			IBeidouMeas m2 = FindFreqy( GPSFreqy.L2 );

			// Needs both frequencies and, on each, the chosen kind of range. Otherwise it returns
			// false and leaves delay untouched.
			if (m1 == null || m2 == null) return false;

			QValue p1 = QValue.Default;
			QValue p2 = QValue.Default;
			
			if (useSmooth)
			{
				if (!m1.HasSmoothRange || !m2.HasSmoothRange) return false;

				p1 = m1.SmoothRange;
				p2 = m2.SmoothRange;
			}
			else
			{
				if (!m1.HasRange || !m2.HasRange) return false;
				
				p1 = m1.Range;
				p2 = m2.Range;
			}

			// Combines the two ranges with Gamma and GammaDivisor; the delay returned is the
			// first-frequency range minus that combination.
			QValue	dual	= GPSFreqy.GammaDivisor * (p2 - ( GPSFreqy.Gamma * p1 ) );

			delay	= p1 - dual;

			return true;
		}
		#endregion

		public IBeidouMeas FindFreqy( GPSFreqy freqy )
		{
			// Returns the first entry whose Freq equals that of freqy, or null when there is none.
			for (int i=0, n=NmrMeas; i<n; i++)
			{
				if (meas[i].Freqy.Freq == freqy.Freq) return meas[i];
			}
			return null;
		}

		public BeidouMeas ObtainFreq( GPSFreqy freq )
		{
			// An existing entry is returned as BeidouMeas, which is null if it is another type.
			// Otherwise a new one is created, and AddMeas stamps it with this PRN and adds it.
			IBeidouMeas _meas = FindFreqy( freq );
			if (_meas != null)
			{
				return _meas as BeidouMeas;
			}
			else
			{
				BeidouMeas newMeas = new BeidouMeas(freq);
				AddMeas( newMeas );
				return newMeas;
			}
		}
	
		private void AssertFrequency()
		{
			// Starts from the shared defaults, so a frequency removed from the list no longer
			// shows through the cache.
			ca = BeidouMeas.DefaultCA;
			l1 = BeidouMeas.DefaultL1;
			l2 = BeidouMeas.DefaultL2;

			// A later list entry with the same frequency overrides an earlier one.
			foreach( BeidouMeas measure in meas )
			{
				CheckFreqy(measure);
			}
		}
		private void CheckFreqy(IBeidouMeas measure)
		{
			if (measure.Freqy == GPSFreqy.CA)
			{	// have C/A measurement
				ca = measure;
			}
			else
			if (measure.Freqy == GPSFreqy.L1)
			{	// have L1 measurement
				l1 = measure;
			}
			else
			if (measure.Freqy == GPSFreqy.L2)
			{	// semi codeless measurement
				l2 = measure;
			}
		}

		#region IPRNMeasSV Members

		// number of measurements 
		public int						Count
		{
			get { return meas.NmrMeas;}
		}
        public int						NmrMeas
		{
			get { return meas.NmrMeas;}
		}
		public IBeidouMeas				GetMeas(int i)
		{
			return meas[i];
		}
		public IBeidouMeas				this[int i]
		{
			get { return meas[i];}
		}
		public PRN						PRN
		{
			get { return prn; }
		}
		public BeidouMeasSVInfo		Info
		{
			get { return info;}
		}
		public bool						HasInfo
		{
			get { return info.IsValid; }
		}
		public SAngle					Elev
		{
			get { return info.Elev; }
		}
		public SAngle					Azi
		{
			get { return info.Azi; }
		}
		public IBeidouMeasList			Meas
		{
			get { return meas;}
		}
		public IBeidouMeas				CA
		{
			get { return ca; }
		}
		public IBeidouMeas				L1
		{
			get { return l1; }
		}
		public IBeidouMeas				L2
		{
			get { return l2; }
		}
		public bool						IsTracked
		{
			get { return HasSNR; }
		}
		public bool						IsUsed
		{
			get { return isUsed; }
			set { isUsed = value; }
		}
		public bool						HasPosition
		{
			get { return Info.IsValid; }
		}
		public bool						HasSNR
		{
			// Placeholders have a Null PRN, so this is true only with a real C/A entry whose SNR
			// bit is set; IsTracked relies on it.
			get { return ( !ca.IsNull && ca.HasSNR ); }
		}
		public bool						HasSNRL2
		{
			get { return ( !l2.IsNull && l2.HasSNR ); }
		}

		public bool						BelowMask
		{
			get { return false; }
		}

		public bool						Unhealthy
		{
			get { return false; }
		}

		public bool						Disabled
		{
			get { return false; }
		}

		public bool						HasCA
		{
			get { return !ca.IsNull; }
		}

		public bool						HasL1
		{
			get { return !l1.IsNull; }
		}

		public bool						HasL2
		{
			get { return !l2.IsNull; }
		}

		public string					StatusDesc
		{
			get { return string.Empty; }
		}

		#endregion

		#region ISVInfo<PRN> Members


		public PRN Ident
		{
			get { return prn; }
		}

		#endregion

		#region IShortSVInfo Members

		public double SNR
		{
			// Without a C/A entry this reads the shared default's SNR, which is -1 from
			// BeidouMeas.Init unless it has been changed.
			get	{ return ca.SNR;	}
		}

		public double SNR_L2
		{
			get	{ return l2.SNR;	}
		}
		#endregion

	}


}
