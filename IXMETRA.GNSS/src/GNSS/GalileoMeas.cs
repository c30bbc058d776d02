using System;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Measurement entities for a GPS SV signal
	/// </summary>
	public class GalileoMeas : IGalileoMeas, System.ICloneable
	{
		/// <summary>
		/// Each bit marks a field as holding a value. WriteTo, ReadFrom and BytesRequired include
		/// optional fields only when their bit is set.
		/// </summary>
		[Flags]
		public enum Flag { None=0, SNR=0x01, Range=0x02, Phase=0x04, Doppler=0x08, Smooth=0x10, Locktime=0x20, CycleSlip=0x40 };

		private Flag flags;

		/// <summary>
		/// The PRN is not part of the encoded record; WriteTo and ReadFrom handle only the
		/// frequency, the flags and the values.
		/// </summary>
		private PRN prn;			// may be Pseudo-PRN
		private GPSFreqy freqy;
		private double snr;

		private QValue range;
		private QValue phase;
		private CycleSlip cycleSlip;
		private QValue doppler;
		private QValue smooth;
		private double locktime;

		/// <summary>
		/// Default constructor
		/// </summary>
		public GalileoMeas()
		{
			Init();
		}

		/// <summary>
		/// Constructor with PRN
		/// </summary>
		public GalileoMeas(PRN _prn)
		{
			Init();
			prn = _prn;
		}

		/// <summary>
		/// Constructor with carrier frequency index
		/// </summary>
		public GalileoMeas(GPSFreqy _freqy)
		{
			Init();
			freqy = _freqy;
		}

		/// <summary>
		/// Constructor with PRN and carrier frequency index
		/// </summary>
		public GalileoMeas(PRN _prn, GPSFreqy _freqy)
		{
			Init();
			prn = _prn;
			freqy = _freqy;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public GalileoMeas(IGalileoMeas meas)
		{
			Init();
			Copy(meas);
		}

		/// <summary>
		/// Flat-copy constructor
		/// </summary>
		public GalileoMeas(GalileoMeas meas)
		{
			// This overload is chosen for a concrete GalileoMeas, including the one passed by
			// Clone. It copies every field directly, without Init.
			FlatCopy(meas);
		}

		#region Data Collator
		/// <summary>
		/// Compare two measurement entities, sorting PRN first then Freqy
		/// </summary>
		/// <returns>0 if they are the same items, negative if this is greater, positive if this is smaller</returns>
		public int Compare(IGalileoMeas meas)
		{
			// Entries are ordered by PRN first, and the frequency is compared only when the PRNs
			// are equal.
			int diff = prn.Compare(meas.PRN);
			if (diff != 0)
				return diff;

			return freqy.Compare(meas.Freqy);
		}
		#endregion

		#region Default Object
		/// <summary>Default static member for CA code measurements</summary>
		public static IGalileoMeas DefaultCA { get { return defaultCA; } }
		/// <summary>
		/// The same shared instance is returned on every access to each default.
		/// </summary>
		private static GalileoMeas defaultCA = new GalileoMeas(GPSFreqy.CA);
		
		/// <summary>Default static member for L1 code measurements</summary>
		public static IGalileoMeas DefaultL1 { get { return defaultL1; } }
		private static GalileoMeas defaultL1 = new GalileoMeas(GPSFreqy.L1);
		
		/// <summary>Default static member for L2 code measurements</summary>
		public static IGalileoMeas DefaultL2 { get { return defaultL2; } }
		private static GalileoMeas defaultL2 = new GalileoMeas(GPSFreqy.L2);
		#endregion

		#region Basic Data Management
		/// <summary>
		/// Initialize the object.<br/>
		/// Parameter values will be set to default.
		/// </summary>
		private void Init()
		{
			prn = PRN.Null;
			freqy = GPSFreqy.Null;
			flags = Flag.None;
			// A value of -1 marks "never set" at construction, while Reset uses 0; either way the
			// flags decide validity.
			snr = -1;
			range = QValue.Default;
			phase = QValue.Default;
			cycleSlip = CycleSlip.NoSlip;
			doppler = QValue.Default;
			smooth = QValue.Default;
			locktime = -1;
		}

		public static IGalileoMeas Create()
		{
			return new GalileoMeas();
		}

		/// <summary>
		/// Create a copy of an object.
		/// </summary>
		/// <param name="meas">Object to copy</param>
		public void Copy(IGalileoMeas meas)
		{
			// A concrete GalileoMeas is copied field by field. Other implementations are copied
			// only through their Has* members, and the setters rebuild the flags.
			GalileoMeas info = meas as GalileoMeas;
			if (info != null)
			{
				FlatCopy(info);
				return;
			}

			// defensive copying:
			// it is used only to data exchange with external systems
			// as it is; runtime performance is not important

			flags = Flag.None;

			freqy = meas.Freqy;
			prn = meas.PRN;

			if (meas.HasSNR)
				SetSNR(meas.SNR);

			if (meas.HasRange)
				SetRange(meas.Range);
			if (meas.HasPhase)
				SetPhase(meas.Phase);
			if (meas.HasCycleSlip)
				SetCycleSlip(meas.CycleSlip);

			if (meas.HasDoppler)
				SetDoppler(meas.Doppler);

			if (meas.HasSmoothRange)
				SetSmoothRange(meas.SmoothRange);
			if (meas.HasLockTime)
				SetLockTime(meas.LockTime);
		}

		/// <summary>
		/// Create a copy of the object.
		/// </summary>
		/// <returns>Cloned object</returns>
		public IGalileoMeas Clone()
		{
			return new GalileoMeas(this);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}
		#endregion

		#region Data Transmission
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
		public IGalileoMeas CreateDefault()
		{
			return new GalileoMeas();
		}

		/// <summary>
		/// Estimated number of bytes to represent an object.
		/// </summary>
		public int BytesRequired
		{
			get
			{
				// The fixed part is 1 byte of frequency ident, 4 bytes of flags and 1 byte of
				// cycle slip. With SNR and lock time set, the total is 6 + 8 + 8 = 22 bytes plus
				// any QValue sizes.
				int n = 1 + 1 + 4;

				if (HasSNR)
					n += 8;

				if (HasRange)
					n += range.BytesRequired;

				if (HasPhase)
					n += phase.BytesRequired;

				if (HasDoppler)
					n += doppler.BytesRequired;

				if (HasSmoothRange)
					n += smooth.BytesRequired;

				if (HasLockTime)
					n += 8;

				return n;
			}
		}

		/// <summary>
		/// Copy the content of the object to a binary writer.
		/// </summary>
		/// <param name="writer">Output binary writer</param>
		public void WriteTo(System.IO.BinaryWriter writer)
		{
			// The field order must match ReadFrom exactly: frequency, flags, SNR, range, phase,
			// cycle slip, Doppler, smoothed range, lock time.
			writer.Write((Byte)freqy.Ident);
			writer.Write((UInt32)flags);

			if ((flags & Flag.SNR) != 0 )
				writer.Write(snr);

			if ((flags & Flag.Range) != 0)
				range.WriteTo(writer);
			if ((flags & Flag.Phase) != 0)
				phase.WriteTo(writer);
			// The cycle-slip byte is written whether or not its flag is set, so the reader always
			// consumes it.
			writer.Write((byte)cycleSlip);

			if (HasDoppler)
				doppler.WriteTo(writer);

			if ((flags & Flag.Smooth) != 0)
				smooth.WriteTo(writer);
			if ((flags & Flag.Locktime) != 0)
				writer.Write(locktime);
		}

		/// <summary>
		/// Reconstruct the object by reading the data from a binary reader.
		/// </summary>
		/// <param name="reader">Input binary reader</param>
		/// <returns>True if success, else false</returns>
		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// The measurement is decoded into a temporary object and copied in only on
				// success, so a failed read leaves this one unchanged.
				GalileoMeas meas = new GalileoMeas();

				byte freqy = reader.ReadByte();
				// Only the CA, L1 and L2 idents are accepted; any other byte fails the read.
				if (freqy == GPSFreqy.CA.Ident)
					meas.freqy = GPSFreqy.CA;

				else if (freqy == GPSFreqy.L1.Ident)
					meas.freqy = GPSFreqy.L1;

				else if (freqy == GPSFreqy.L2.Ident)
					meas.freqy = GPSFreqy.L2;

				else
					return false;

				meas.flags = (Flag)reader.ReadUInt32();

				if (meas.HasSNR)
					meas.snr = reader.ReadDouble();

				if (meas.HasRange && !meas.range.ReadFrom(reader))
					return false;
				if (meas.HasPhase && !meas.phase.ReadFrom(reader))
					return false;

				meas.cycleSlip = (CycleSlip)reader.ReadByte();

				if (meas.HasDoppler && !meas.doppler.ReadFrom(reader))
					return false;

				if (meas.HasSmoothRange && !meas.smooth.ReadFrom(reader))
					return false;
				if (meas.HasLockTime)
					meas.locktime = reader.ReadDouble();

				// The temporary object is a GalileoMeas, so this flat-copies every field,
				// including the PRN, which is first carried over from this object.
				meas.prn = prn;
				Copy(meas);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		#endregion

		#region Data Interchange
		/// <summary>
		/// Decode data from a byte array.
		/// </summary>
		/// <param name="bytes">Input byte array</param>
		/// <returns>True if success, else false</returns>
		public bool Decode(Bytes bytes)
		{
			System.IO.Stream stream = new BytesReader(bytes);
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
			System.IO.Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

			WriteTo(writer);

			return bytes;
		}
		#endregion

		#region Data Assembly
		/// <summary>
		/// Reset the object.<br/>
		/// Parameter values will be set to default.
		/// </summary>
		public void Reset()
		{
			// Reset leaves the PRN unchanged and sets the frequency to L1, unlike Init, which sets
			// it to Null.
			flags = Flag.None;
			freqy = GPSFreqy.L1;
			snr = 0.0;
			range.Reset();
			phase.Reset();
			cycleSlip = CycleSlip.NoSlip;
			doppler.Reset();
			smooth.Reset();
			locktime = 0.0;
		}

		/// <summary>
		/// Clear flags of measurement type.
		/// </summary>
		/// <param name="toClear">Measurement type flags even as required to clear</param>
		public void Clear(Flag toClear)
		{
			// Only the flag bits are cleared; the stored values stay but are no longer written or
			// reported as present.
			flags &= ~toClear;
		}

		/// <summary>
		/// Set PRN number.
		/// </summary>
		/// <param name="_prn">PRN number</param>
		public void SetPRN(PRN _prn)
		{
			prn = _prn;
		}

		/// <summary>
		/// Set carrier frequency index.
		/// </summary>
		/// <param name="_freqy">Carrier frequency index</param>
		public void SetFrequency(GPSFreqy _freqy)
		{
			freqy = _freqy;
		}

		public GPSFreqy Freqy
		{
			get { return freqy; }
			set { freqy = value; }
		}

		/// <summary>
		/// Set SNR.
		/// </summary>
		/// <param name="_snr">SNR</param>
		public void SetSNR(Double _snr)
		{
			// Every setter sets its flag as well as the value, so setting a value is what marks it
			// as present.
			flags |= Flag.SNR;
			snr = _snr;
		}

		/// <summary>
		/// Set range measurement.
		/// </summary>
		/// <param name="_range">Range measurement</param>
		public void SetRange(Double _range)
		{
			SetRange(new QValue(_range));
		}
		public void SetRange(Double _range, Double sd)
		{
			SetRange(new QValue(_range, sd));
		}
		public void SetRange(QValue _range)
		{
			flags |= Flag.Range;
			range = _range;
		}

		public void SetPhase(Double _phase)
		{
			SetPhase(new QValue(_phase));
		}
		public void SetPhase(Double _phase, Double sd)
		{
			SetPhase(new QValue(_phase, sd));
		}
		public void SetPhase(QValue _phase)
		{
			flags |= Flag.Phase;
			phase = _phase;
		}

		public void SetCycleSlip(CycleSlip _slip)
		{
			flags |= Flag.CycleSlip;
			cycleSlip = _slip;
		}

		public void SetDoppler(Double _doppler)
		{
			SetDoppler(new QValue(_doppler));
		}
		public void SetDoppler(Double _doppler, Double sd)
		{
			SetDoppler(new QValue(_doppler, sd));
		}
		public void SetDoppler(QValue _doppler)
		{
			flags |= Flag.Doppler;
			doppler = _doppler;
		}

		public void SetSmoothRange(Double _range)
		{
			SetSmoothRange(new QValue(_range));
		}
		public void SetSmoothRange(Double _range, Double sd)
		{
			SetSmoothRange(new QValue(_range, sd));
		}
		public void SetSmoothRange(QValue _smooth)
		{
			flags |= Flag.Smooth;
			smooth = _smooth;
		}

		public void SetLockTime(Double _locktime)
		{
			flags |= Flag.Locktime;
			locktime = _locktime;
		}

		public bool IsValid(Flag required)
		{
			// All requested bits must be set; passing Flag.None always returns true.
			return (flags & required) == required;
		}

		public bool IsCycleSlip()
		{
			// A slip is reported only when the cycle-slip flag is set and the stored value is
			// Slip.
			return IsValid(Flag.CycleSlip) && cycleSlip == CycleSlip.Slip;
		}

		/// <summary>
		/// Obtain the type of measurement data in the object.
		/// </summary>
		public Flag Flags
		{
			get { return flags; }
		}
		#endregion

		#region Data Display
		public override string ToString()
		{
			return string.Format("PRN: {0} {1}", prn, flags.ToString());
		}
		#endregion

		#region Data Accessing
		public PRN PRN
		{
			get { return prn; }
			set { prn = value; }
		}

		public double SNR
		{
			get { return snr; }
			set { SetSNR(value); }
		}

		public QValue Range
		{
			get { return range; }
			set { SetRange(value); }
		}

		public QValue Phase
		{
			get { return phase; }
			set { SetPhase(value); }
		}

		public CycleSlip CycleSlip
		{
			get { return cycleSlip; }
			set { SetCycleSlip(value); }
		}

		public QValue Doppler
		{
			get { return doppler; }
			set { SetDoppler(value); }
		}

		public QValue SmoothRange
		{
			get { return smooth; }
			set { SetSmoothRange(value); }
		}

		public double LockTime
		{
			get { return locktime; }
			set { SetLockTime(value); }
		}

		public bool IsNull { get { return prn.IsNull; } }

		public bool HasSNR { get { return (flags & Flag.SNR) == Flag.SNR; } }
		public bool HasRange { get { return (flags & Flag.Range) == Flag.Range; } }
		public bool HasPhase { get { return (flags & Flag.Phase) == Flag.Phase; } }
		public bool HasDoppler { get { return (flags & Flag.Doppler) == Flag.Doppler; } }
		public bool HasSmoothRange { get { return (flags & Flag.Smooth) == Flag.Smooth; } }
		public bool HasLockTime { get { return (flags & Flag.Locktime) == Flag.Locktime; } }
		public bool HasCycleSlip { get { return (flags & Flag.CycleSlip) == Flag.CycleSlip; } }
		#endregion

		/// <summary>
		/// Make a flat copy of the object.
		/// </summary>
		/// <param name="meas">object to copy</param>
		private void FlatCopy(GalileoMeas meas)
		{
			// object is a structure in essence
			// so, we can use id-based copy

			flags = meas.flags;

			prn = meas.prn;
			freqy = meas.freqy;
			snr = meas.snr;

			range = meas.range;
			phase = meas.phase;
			cycleSlip = meas.cycleSlip;
			doppler = meas.doppler;
			smooth = meas.smooth;
			locktime = meas.locktime;			
		}
	}
}
