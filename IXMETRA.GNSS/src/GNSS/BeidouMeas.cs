/*
 * Holds one Beidou signal measurement for a single PRN and frequency. Each optional value (SNR,
 * range, phase, Doppler, smoothed range, lock time, cycle slip) has its own validity bit in a
 * flags word. Each Set method or property setter stores the value and raises its bit. The Has
 * properties, IsValid and serialization read those bits to decide what is present. Copy, FlatCopy
 * and the constructors move whole measurements between instances, and WriteTo/ReadFrom give a
 * compact binary form that leaves out the PRN, so the owner must restore it after reading.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Base class for GNSS pseudorange and carrier phase measurements.
	/// </summary>
	public class BeidouMeas : IBeidouMeas
	{
		/// <summary>
		/// Flags for validity of different measurements.
		/// </summary>
		[Flags]
		public enum Flag
		{
			None		= 0,
			SNR			= 1,		// SNR valid
			Range		= 2,		// pseudorange measurements valid
			Phase		= 4,		// carrier phase measurements valid
			Doppler		= 8,		// doppler measurement valid
			Smooth		= 0x10,		// smooth range measurement valid
			Locktime	= 0x20,		// locktime measurement valid
			CycleSlip	= 0x40,	    // cycle slip flag valid
		}

		/// <summary>
		/// Bit set of Flag values; a value field counts as present only when its bit is set,
		/// whatever number the field holds.
		/// </summary>
		private	Flag		flags;

		private PRN			prn;				// PRN ident
		private GPSFreqy	freqy;				// frequency of signal

		private double		snr;				// snr vlaue in db-Hz
		private QValue		range;				// QValue of range
		private	QValue		phase;				// QValue of phase
		private CycleSlip	cycleSlip;			// cycle slip flag
		private	QValue		doppler;			// qvalue of Doppler
		private	QValue		smooth;				// qvalue of smooth range
		private	double 		locktime;			// time channel has been locked
	
		public BeidouMeas() 
		{
			Init();
		}
	
		public BeidouMeas(PRN			_prn) 
		{
			Init();
			prn		= _prn;
		}		

		public BeidouMeas(GPSFreqy		_freqy) 
		{
			Init();
			freqy	= _freqy;
		}		

		public BeidouMeas(PRN			_prn,
					  GPSFreqy		_freqy
					) 
		{
			Init();

			prn		= _prn;
			freqy	= _freqy;
		}		

		public BeidouMeas(IBeidouMeas meas)
		{
			Init();
			Copy(meas);
		}
		/// <summary>
		/// Skips Init because FlatCopy assigns every field from the source.
		/// </summary>
		public BeidouMeas(BeidouMeas meas)
		{
			FlatCopy(meas);
		}

		#region IPRNMeas Interface Members

		/// <summary>
		/// Compare PRN and frequency values for sorting.
		/// </summary>
		public int Compare(IBeidouMeas meas)
		{
			// Orders by PRN first and by frequency only when the PRNs are equal. Zero means same
			// PRN and frequency, which is the key BeidouMeasList.AddMeas merges on.
			int ret = prn.Compare(meas.PRN);
			if (ret != 0) return ret;

			return freqy.Compare(meas.Freqy);
		}
		#endregion

		#region IRegularClass Members

		/// <summary>
		/// Marks every value invalid and uses -1 for SNR and lock time and Null for PRN and
		/// frequency. The shared default instances are built through the frequency constructor, so
		/// they keep these -1 values.
		/// </summary>
		private void Init()
		{
			prn			= PRN.Null;
			freqy		= GPSFreqy.Null;
			flags		= Flag.None;
			snr			= -1;
			range		= QValue.Default;
			phase		= QValue.Default;
			cycleSlip	= CycleSlip.NoSlip;
			doppler		= QValue.Default;
			smooth      = QValue.Default;
			locktime	= -1;
		}

		public static IBeidouMeas		Create()
		{
			return new BeidouMeas();
		}

		public void Copy(IBeidouMeas meas)
		{
			// Another BeidouMeas is copied field by field, flags included. Any other
			// implementation goes through the Set methods below, so only the values it reports as
			// present are taken.
			BeidouMeas bmeas = meas as BeidouMeas;
			if (bmeas != null)
			{
				FlatCopy(bmeas);
				return;
			}

			// Flags are cleared first and each Set call raises its bit again. A value missing from
			// the source therefore becomes invalid here, while its field keeps the previous
			// number.
			flags		= Flag.None;

			freqy		= meas.Freqy;
			prn			= meas.PRN;
			
			if (meas.HasSNR)			SetSNR ( meas.SNR );
			if (meas.HasRange)			SetRange( meas.Range );
			if (meas.HasPhase)			SetPhase( meas.Phase );
			if (meas.HasCycleSlip)		SetCycleSlip( meas.CycleSlip );
			if (meas.HasDoppler)		SetDoppler( meas.Doppler );
			if (meas.HasSmoothRange)	SetSmoothRange( meas.SmoothRange );
			if (meas.HasLockTime)		SetLockTime( meas.LockTime );
		}

		public IBeidouMeas					Clone()
		{
			return new BeidouMeas(this);
		}
		object System.ICloneable.Clone()
		{
			return Clone();
		}

		public void					SetToDefault()
		{
			Reset();
		}
		public IBeidouMeas					CreateDefault()
		{
			return new BeidouMeas();
		}
		#endregion

		#region IFlattenable Members
		public int BytesRequired
		{
            get
			{
				// The fixed part is two one-byte fields (frequency ident, and cycle slip, which is
				// written even when its flag is clear) plus 4 for the flags word. SNR and lock
				// time add 8 each as doubles, so a measurement with only those two gives 6 + 8 + 8
				// = 22.
				int length = 2 + 4;
				
				if (HasSNR)			length += 8;
				if (HasRange)		length += range.BytesRequired;
				if (HasPhase)		length += phase.BytesRequired;
				if (HasDoppler)		length += doppler.BytesRequired;
				if (HasSmoothRange)	length += smooth.BytesRequired;
				if (HasLockTime)	length += 8;

				return length;
			}
		}

		public void WriteTo( BinaryWriter writer )
		{
			// The field order here defines the wire format and must match ReadFrom exactly; the
			// PRN is not written.
			writer.Write( (byte) freqy.Ident );
			writer.Write( (uint) flags );
			if (HasSNR) 		writer.Write( snr );
			if (HasRange)		range.WriteTo(writer);
			if (HasPhase)		phase.WriteTo(writer);
			writer.Write( (byte) cycleSlip );
			if (HasDoppler)		doppler.WriteTo(writer);
			if (HasSmoothRange)	smooth.WriteTo(writer);
			if (HasLockTime)	writer.Write( locktime );
		}

		public bool ReadFrom( BinaryReader reader )
		{
			try 
			{
				// Decodes into a temporary that carries this object's PRN, so rejected or
				// truncated input leaves this object unchanged.
				BeidouMeas tmp = new BeidouMeas(prn);

				// Only the CA, L1 and L2 idents are accepted; any other byte makes the read fail.
				byte fident = reader.ReadByte();
				if (fident == GPSFreqy.CA.Ident)	tmp.freqy = GPSFreqy.CA;
				else
				if (fident == GPSFreqy.L1.Ident)	tmp.freqy = GPSFreqy.L1;
				else
				if (fident == GPSFreqy.L2.Ident)	tmp.freqy = GPSFreqy.L2;
				else return false;

				tmp.flags		= (Flag) reader.ReadUInt32();
				
				if (tmp.HasSNR)				tmp.snr			= reader.ReadDouble();
				if (tmp.HasRange)			if (!tmp.range.ReadFrom( reader )) return false;
				if (tmp.HasPhase)			if (!tmp.phase.ReadFrom( reader )) return false;
				tmp.cycleSlip	= (CycleSlip) reader.ReadByte();
				if (tmp.HasDoppler)			if (!tmp.doppler.ReadFrom( reader )) return false;
				if (tmp.HasSmoothRange)		if (!tmp.smooth.ReadFrom( reader )) return false;
				if (tmp.HasLockTime)		tmp.locktime	= reader.ReadDouble();
				
				// tmp is a BeidouMeas, so Copy takes the FlatCopy path. The PRN is not carried in
				// the wire form, so tmp was made with this object's PRN.
				Copy( tmp );

				return true;
			}
			catch (Exception ) 
			{
			}
			// Exceptions such as reading past the end of the stream are swallowed and reported as
			// false.
			return false;
		}

		public bool Decode( Bytes bytes )
		{
			// Decode and Encode both use ByteOrder.PC, so they read and write the same layout.
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader( stream, ByteOrder.PC );
			return ReadFrom( reader );
		}
		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			// Capacity is preset to the exact size from BytesRequired before writing.
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter( bytes );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( stream, ByteOrder.PC );

			WriteTo( writer );

			return bytes;
		}
		#endregion

		#region IPRNMeas Members

		/// <summary>
		/// Unlike Init, leaves the PRN untouched, sets the frequency to L1 and zeroes SNR and lock
		/// time. All flags are cleared, so every value reads as absent.
		/// </summary>
		public void				Reset()
		{
			flags		= Flag.None;

			freqy		= GPSFreqy.L1;

			snr			= 0;
			range.Reset();
			phase.Reset();
			cycleSlip   = CycleSlip.NoSlip;
			doppler.Reset();
			smooth.Reset();
			locktime	= 0;
		}
		public void				Clear( BeidouMeas.Flag toClear )
		{
			// Removes only the given bits: flags Range|Phase (6) with Clear(Phase) leaves Range
			// (2).
			flags = (BeidouMeas.Flag) ((int)flags & ~((int)toClear));
		}

		public void SetPRN( PRN _prn )
		{
			prn = _prn;
		}
		public void SetFrequency( GPSFreqy _freqy)
		{
			freqy = _freqy;
		}
		public GPSFreqy	Freqy
		{
			get { return freqy; }
			set { freqy = value; }
		}
		public void SetSNR	 ( double _snr )
		{
			flags	|= Flag.SNR;
			snr		 = _snr;
		}
		public void SetRange ( double _range )
		{
			SetRange( new QValue(_range) );
		}
		public void SetRange ( double _range, double sd )
		{
			SetRange( new QValue(_range, sd) );
		}
		/// <summary>
		/// The double overloads wrap the value in a QValue, with a standard deviation when given,
		/// and end here, which raises the Range bit.
		/// </summary>
		public void SetRange ( QValue _range )
		{
			flags	|= Flag.Range;
			range	 = _range;
		}
		public void SetPhase ( double _phase )
		{
			SetPhase( new QValue(_phase) );
		}
		public void SetPhase ( double _phase, double sd )
		{
			SetPhase( new QValue(_phase, sd) );
		}
		public void SetPhase ( QValue _phase )
		{
			flags	|= Flag.Phase;
			phase	 = _phase;
		}
		public void SetCycleSlip ( CycleSlip _slip )
		{
			flags	    |= Flag.CycleSlip;
			cycleSlip	 = _slip;
		}
		public void SetDoppler ( double _doppler )
		{
			SetDoppler( new QValue(_doppler) );
		}
		public void SetDoppler ( double _doppler, double sd )
		{
			SetDoppler( new QValue(_doppler, sd) );
		}
		public void SetDoppler ( QValue _doppler )
		{
			flags	    |= Flag.Doppler;
			doppler	 	 = _doppler;
		}
		public void SetSmoothRange( double _range )
		{
			SetSmoothRange( new QValue(_range) );
		}
		public void SetSmoothRange( double _range, double sd )
		{
			SetSmoothRange( new QValue(_range, sd) );
		}
		public void SetSmoothRange( QValue _smooth )
		{
			flags		|= Flag.Smooth;
			smooth	 	 = _smooth;
		}
		public void SetLockTime( double _locktime )
		{
			flags		|= Flag.Locktime;
			locktime	 = _locktime;
		}

		/// <summary>
		/// True only when every requested bit is set. IsValid(Range | Phase) is false when only
		/// Range is set, and IsValid(None) is always true.
		/// </summary>
		public bool IsValid( BeidouMeas.Flag required)
		{
			return (flags & required) == required;
		}
		public bool IsCycleSlip()
		{
			// A slip is reported only when the cycle slip value has been set and equals Slip; an
			// unset flag or the default NoSlip both give false.
			return ( IsValid(Flag.CycleSlip) && cycleSlip == CycleSlip.Slip );
		}

		public BeidouMeas.Flag Flags
		{
			get {return flags;}
		}

		public override string ToString()
		{
			return string.Format( "PRN: {0} {1}", prn, flags );
		}
		#endregion

		#region IPRNData Members

		public PRN PRN
		{
			get {return prn;}
			set {prn=value;}
		}
		/// <summary>
		/// Getters return the stored value whether or not its flag is set. Setters go through the
		/// Set methods, so they also raise the flag.
		/// </summary>
		public double SNR
		{
			get {return	snr;}
			set {SetSNR(value);}
		}
		public QValue	Range
		{
			get {return range;}
			set {SetRange(value);}
		}
		public QValue  Phase
		{
			get { return phase; }
			set { SetPhase(value); }
		}
		public CycleSlip	CycleSlip
		{
			get { return cycleSlip; }
			set { SetCycleSlip(value); }
		}
		public QValue		Doppler
		{
			get { return doppler;}
			set { SetDoppler(value);	}
		}
		public QValue	SmoothRange
		{
			get { return smooth;}
			set { SetSmoothRange(value); }
		}
		public double		LockTime
		{
			get { return locktime;}
			set { SetLockTime(value); }
		}

		/// <summary>
		/// True when the PRN is Null, as it is for the shared default instances.
		/// </summary>
		public bool		IsNull
		{
			get {return prn.IsNull;}
		}
		public bool		HasSNR
		{
			get { return ((flags & Flag.SNR) == Flag.SNR);  }
		}
		public bool			HasRange
		{
			get { return ((flags & Flag.Range) == Flag.Range);}
		}
		public bool			HasPhase
		{
			get { return ((flags & Flag.Phase) == Flag.Phase);}
		}
		public bool			HasDoppler
		{
			get { return ((flags & Flag.Doppler) == Flag.Doppler);}
		}
		public bool			HasSmoothRange
		{
			get { return ((flags & Flag.Smooth) == Flag.Smooth);}
		}
		public bool			HasLockTime
		{
			get { return ((flags & Flag.Locktime) == Flag.Locktime); }
		}

		public bool			HasCycleSlip
		{
			get { return ((flags & Flag.CycleSlip) == Flag.CycleSlip); }
		}

		#endregion
		/// <summary>
		/// Copies all ten fields directly, flags included, so the source's validity bits carry over
		/// unchanged.
		/// </summary>
		private void FlatCopy(BeidouMeas meas)
		{
			flags		= meas.flags;

			prn			= meas.prn;
			freqy		= meas.freqy;

			snr			= meas.snr;
			range		= meas.range;
			phase		= meas.phase;
			cycleSlip	= meas.cycleSlip;
			doppler		= meas.doppler;
			smooth		= meas.smooth;
			locktime	= meas.locktime;
		}

		/*		PRN convenience constructors/members */
		static private	BeidouMeas	defaultCA	= new BeidouMeas(GPSFreqy.CA);
		static private	BeidouMeas	defaultL1	= new BeidouMeas(GPSFreqy.L1);
		static private	BeidouMeas	defaultL2	= new BeidouMeas(GPSFreqy.L2);

		/// <summary>
		/// Each property returns the same static instance, built with PRN.Null and one frequency,
		/// so IsNull is true on it. BeidouMeasSV uses these as placeholders, and any change made
		/// through one is seen by every holder.
		/// </summary>
		public static IBeidouMeas DefaultCA			{ get { return defaultCA; } }
		public static IBeidouMeas DefaultL1			{ get { return defaultL1; } }
		public static IBeidouMeas DefaultL2			{ get { return defaultL2; } }
	}
}
