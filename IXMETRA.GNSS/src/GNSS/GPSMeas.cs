using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// GPS Measurement.
    /// </summary>
    public class GPSMeas : IGPSMeas
    {
        /// <summary>
        /// A flag with which to test the validity of certain parts
        /// of the measurement object.
        /// </summary>
        [Flags]
        public enum Flag
        {
            /// <summary>
            /// If no values are set.
            /// </summary>
            None = 0x00,

            /// <summary>
            /// Set if the SNR is considered valid.
            /// </summary>
            SNR = 0x01,

            /// <summary>
            /// Set if the range is considered valid.
            /// </summary>
            Range = 0x02,

            /// <summary>
            /// Set if the phase is considered valid.
            /// </summary>
            Phase = 0x04,

            /// <summary>
            /// Set if the doppler is considered valid.
            /// </summary>
            Doppler = 0x08,

            /// <summary>
            /// Set if the smooth is considered valid.
            /// </summary>
            Smooth = 0x10,

            /// <summary>
            /// Set if the locktime is considered valid.
            /// </summary>
            Locktime = 0x20,

            /// <summary>
            /// Set if the cycle slip is considered valid.
            /// </summary>
            CycleSlip = 0x40,
        };

        private Flag flags;
        private PRN prn;
        private GPSFreqy freqy;
        private double snr;
        private QValue range;
        private QValue phase;
        private CycleSlip cycleSlip;
        private QValue doppler;
        private QValue smooth;
        private double locktime;

        #region Static defaults

        /// <summary>
        /// A default CA GPS meas.
        /// </summary>
        private static GPSMeas defaultCA = new GPSMeas(GPSFreqy.CA);
        /// <summary>
        /// A default L1 GPS meas.
        /// </summary>
        private static GPSMeas defaultL1 = new GPSMeas(GPSFreqy.L1);
        /// <summary>
        /// A default L2 GPS meas.
        /// </summary>
        private static GPSMeas defaultL2 = new GPSMeas(GPSFreqy.L2);

        public static IGPSMeas DefaultCA { get { return defaultCA; } }
        public static IGPSMeas DefaultL1 { get { return defaultL1; } }
        public static IGPSMeas DefaultL2 { get { return defaultL2; } }

        #endregion

        #region Init

        public GPSMeas()
        {
            Init();
        }

        public GPSMeas(PRN _prn)
        {
            Init();
            prn = _prn;
        }

        public GPSMeas(GPSFreqy _freqy)
        {
            Init();
            freqy = _freqy;
        }

        public GPSMeas(PRN _prn, GPSFreqy _freqy)
        {
            Init();
            prn = _prn;
            freqy = _freqy;
        }

        public GPSMeas(IGPSMeas meas)
        {
            Init();
            Copy(meas);
        }

		/// <summary>
		/// A flat field copy leaves out Init, because every field is overwritten.
		/// </summary>
		public GPSMeas(GPSMeas meas)
        {
            FlatCopy(meas);
        }

        public int Compare(IGPSMeas meas)
        {
            // Compares by comparing the prn.
            int comp = prn.Compare(meas.PRN);
            if (comp != 0) 
                return comp; // different prn
            return freqy.Compare(meas.Freqy);
        }

        private void Init()
        {
            prn = PRN.Null;
            freqy = GPSFreqy.Null;

            flags = Flag.None;
            snr = -1.0;
            range = QValue.Default;
            phase = QValue.Default;
            cycleSlip = CycleSlip.NoSlip;
            doppler = QValue.Default;
            smooth = QValue.Default;
            locktime = -1.0;
        }

        public static IGPSMeas Create()
        {
            return new GPSMeas();
        }

        #endregion

        #region IRegularClass<IGPSMeas> Members

        /// <summary>
        /// Copies the given GPS meas object.
        /// </summary>
        /// <param name="meas">The meas object to copy.</param>
        public void Copy(IGPSMeas meas)
        {
            // Exact GPSMeas instances are copied field by field, including values whose flags are
            // cleared; other implementations bring over only the values their Has properties
            // report.
            GPSMeas gpsMeas = meas as GPSMeas;
            if (gpsMeas != null)
            {
                FlatCopy(gpsMeas);
                return;
            }

            flags = Flag.None;

            freqy = meas.Freqy;
            prn = meas.PRN;

            // Do the optional values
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
        /// Creates a new GPS meas object and copies the values of itself into it.
        /// </summary>
        /// <returns>A new copy of itself.</returns>
        public IGPSMeas Clone()
        {
            return new GPSMeas(this);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public IGPSMeas CreateDefault()
        {
            return new GPSMeas();
        }

        #endregion

        /// <summary>
        /// Returns the number of bytes required to encode this meas object.
        /// </summary>
        /// <returns>the number of bytes.</returns>
        /// <remarks>Most of the time, there is only one type of frequency in the file.
        /// To save this overhead, the frequency is either CA, L1 or L2.</remarks>
        public int BytesRequired
        {
            get
            {
                // 1 frequency byte, 4 flag bytes and 1 cycle slip byte; a measurement with only
                // SNR set needs 6 + 8 = 14 bytes.
                int num = 6;			// flags + frequency + cycle slip
                if (HasSNR)
                    num += 8;			// double
                if (HasRange)
                    num += range.BytesRequired;
                if (HasPhase)
                    num += phase.BytesRequired;
                if (HasDoppler)
                    num += doppler.BytesRequired;
                if (HasSmoothRange)
                    num += smooth.BytesRequired;
                if (HasLockTime)
                    num += 8;			// double
                return num;
            }
        }

        #region IFlattenable Members

        public void WriteTo(BinaryWriter writer)
        {
            // Only the frequency's one-byte Ident is written, and ReadFrom accepts only CA, L1 or
            // L2, so any other frequency is written but cannot be read back.
            writer.Write((byte)freqy.Ident);
            // The PRN is not written; ReadFrom keeps the PRN already held by the reading
            // object.
            writer.Write((uint)flags);

            // write out the optional values only if they exist
            if (HasSNR)
                writer.Write(snr);
            if (HasRange)
                range.WriteTo(writer);
            if (HasPhase)
                phase.WriteTo(writer);
            // the cycle slip is always written
            writer.Write((byte)cycleSlip);
            if (HasDoppler)
                doppler.WriteTo(writer);
            if (HasSmoothRange)
                smooth.WriteTo(writer);
            if (HasLockTime)
                writer.Write(locktime);
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Reads into a temporary measurement so any failure, including an unknown
                // frequency byte, leaves this one unchanged.
                GPSMeas meas = new GPSMeas(prn);

                // frequency
                byte freqyByte = reader.ReadByte();

                if (freqyByte == GPSFreqy.CA.Ident)
                    meas.freqy = GPSFreqy.CA;
                else if (freqyByte == GPSFreqy.L1.Ident)
                    meas.freqy = GPSFreqy.L1;
                else if (freqyByte == GPSFreqy.L2.Ident)
                    meas.freqy = GPSFreqy.L2;
                else
                    return false;

                // The flags decide which optional fields follow, so they must be read before those
                // fields and in the order WriteTo writes them.
                meas.flags = (Flag)reader.ReadUInt32();

                // load the SNR
                if (meas.HasSNR)
                    meas.snr = reader.ReadDouble();

                // load the range
                if (meas.HasRange && !meas.range.ReadFrom(reader))
                    return false;

                // load the phase
                if (meas.HasPhase && !meas.phase.ReadFrom(reader))
                    return false;

                // load the cycle slip
                meas.cycleSlip = (CycleSlip)reader.ReadByte();

                // load the doppler
                if (meas.HasDoppler && !meas.doppler.ReadFrom(reader))
                    return false;

                // load the smooth
                if (meas.HasSmoothRange && !meas.smooth.ReadFrom(reader))
                    return false;

                // load the locktime
                if (meas.HasLockTime)
                    meas.locktime = reader.ReadDouble();


                // if we're here, then we're valid
                Copy(meas);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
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

		#endregion

		/// <summary>
		/// Resets the values of the meas to a default state.
		/// </summary>
		public void Reset()
		{
			flags = Flag.None;
			// Unlike Init, Reset sets the frequency to L1, sets SNR and lock time to 0 rather than
			// -1, and leaves the PRN unchanged.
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
        /// Clears the flags specified in toClear
        /// </summary>
        /// <param name="toClear">The flags to clear.</param>
        public void Clear(Flag toClear)
        {
            // Clearing a flag leaves the stored value in place, but HasX reports false and
            // encoding omits it.
            flags &= ~toClear;
        }

        /// <summary>
        /// Sets the PRN.
        /// </summary>
        /// <param name="_prn">The new PRN.</param>
        public void SetPRN(PRN _prn)
        {
            prn = _prn;
        }

        /// <summary>
        /// Sets the frequency.
        /// </summary>
        /// <param name="_freqy">The new frequency.</param>
        public void SetFrequency(GPSFreqy _freqy)
        {
            freqy = _freqy;
        }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        public GPSFreqy Freqy
        {
            get { return freqy; }
            // Unlike the value setters, the frequency has no flag and is always encoded.
            set { freqy = value; }
        }

        /// <summary>
        /// Sets the SNR and updates the flag appropriately.
        /// </summary>
        /// <param name="_snr">The new SNR.</param>
        public void SetSNR(double _snr)
        {
            flags |= Flag.SNR;
            snr = _snr;
        }

        /// <summary>
        /// Sets the range and updates the flag appropriately.
        /// </summary>
        /// <param name="_range">The new range.</param>
        public void SetRange(double _range)
        {
            SetRange(new QValue(_range));
        }

        /// <summary>
        /// Sets the range and updates the flag appropriately.
        /// </summary>
        /// <param name="_range">The new range.</param>
        public void SetRange(double _range, double sd)
        {
            SetRange(new QValue(_range, sd));
        }

        /// <summary>
        /// Sets the range and updates the flag appropriately.
        /// </summary>
        /// <param name="_range">The new range.</param>
        public void SetRange(QValue _range)
        {
            flags |= Flag.Range;
            range = _range;
        }

        /// <summary>
        /// Sets the phase and updates the flag appropriately.
        /// </summary>
        /// <param name="_phase">The new phase.</param>
        public void SetPhase(double _phase)
        {
            SetPhase(new QValue(_phase));
        }

        /// <summary>
        /// Sets the phase and updates the flag appropriately.
        /// </summary>
        /// <param name="_phase">The new phase.</param>
        public void SetPhase(double _phase, double sd)
        {
            SetPhase(new QValue(_phase, sd));
        }

        /// <summary>
        /// Sets the phase and updates the flag appropriately.
        /// </summary>
        /// <param name="_phase">The new phase.</param>
        public void SetPhase(QValue _phase)
        {
            flags |= Flag.Phase;
            phase = _phase;
        }

        /// <summary>
        /// Sets the cycle slip and updates the flag appropriately.
        /// </summary>
        /// <param name="_slip">The new cycle slip.</param>
        public void SetCycleSlip(CycleSlip _slip)
        {
            flags |= Flag.CycleSlip;
            cycleSlip = _slip;
        }

        /// <summary>
        /// Sets the doppler and updates the flag appropriately.
        /// </summary>
        /// <param name="_doppler">The new doppler.</param>
        public void SetDoppler(double _doppler)
        {
            SetDoppler(new QValue(_doppler));
        }

        /// <summary>
        /// Sets the doppler and updates the flag appropriately.
        /// </summary>
        /// <param name="_doppler">The new doppler.</param>
        public void SetDoppler(double _doppler, double sd)
        {
            SetDoppler(new QValue(_doppler, sd));
        }

        /// <summary>
        /// Sets the doppler and updates the flag appropriately.
        /// </summary>
        /// <param name="_doppler">The new doppler.</param>
        public void SetDoppler(QValue _doppler)
        {
            flags |= Flag.Doppler;
            doppler = _doppler;
        }

        /// <summary>
        /// Sets the smooth and updates the flag appropriately.
        /// </summary>
        /// <param name="_range">The new smooth.</param>
        public void SetSmoothRange(double _range)
        {
            SetSmoothRange(new QValue(_range));
        }

        /// <summary>
        /// Sets the smooth and updates the flag appropriately.
        /// </summary>
        /// <param name="_range">The new smooth.</param>
        public void SetSmoothRange(double _range, double sd)
        {
            SetSmoothRange(new QValue(_range, sd));
        }

        /// <summary>
        /// Sets the smooth and updates the flag appropriately.
        /// </summary>
        /// <param name="_smooth">The new smooth.</param>
        public void SetSmoothRange(QValue _smooth)
        {
            flags |= Flag.Smooth;
            smooth = _smooth;
        }

        /// <summary>
        /// Sets the locktime and updates the flag appropriately.
        /// </summary>
        /// <param name="_locktime">The new locktime.</param>
        public void SetLockTime(double _locktime)
        {
            flags |= Flag.Locktime;
            locktime = _locktime;
        }

        /// <summary>
        /// Determines if certain parts of the measurement is valid.
        /// </summary>
        /// <param name="required">The flags to check.</param>
        /// <returns>True if all of the flags are set, false otherwise.</returns>
        public bool IsValid(Flag required)
        {
            // All requested flags must be set; Flag.None always gives true.
            return (flags & required) == required;
        }

        /// <summary>
        /// Determines if the cycle slip flag is set, and whether or not 
        /// this satellite is experiencing a cycle slip.
        /// </summary>
        /// <returns>True if there is a cycle slip, false otherwise.</returns>
		/// <remarks> Note that both conditions must be true.
		/// </remarks>
        public bool IsCycleSlip()
        {
            // A stored Slip value counts only while the CycleSlip flag is set, as that byte is
            // decoded even when the flag is clear.
            return IsValid(Flag.CycleSlip) && cycleSlip == CycleSlip.Slip;
        }

        /// <summary>
        /// Gets the flags which identify valid parts of measurement.
        /// </summary>
        public Flag Flags
        {
            get { return flags; }
        }

        /// <summary>
        /// Converts itself to a string representation.
        /// </summary>
        /// <returns>A string representation of itself.</returns>
        public override string ToString()
        {
            return string.Format("PRN: {0} {1}", prn, flags);
        }

        public PRN PRN
        {
            get { return prn; }
            set { prn = value; }
        }

        public double SNR
        {
            get { return snr; }
            // Assigning through a property also sets the matching valid flag.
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
        
        /// <summary>
        /// Determines if the measurement is null
        /// </summary>
        /// <returns>True if the prn is null</returns>
        public bool IsNull
        {
            get { return prn.IsNull; }
        }

        public bool HasSNR
        {
            get { return (flags & Flag.SNR) == Flag.SNR; }
        }

        public bool HasRange
        {
            get { return (flags & Flag.Range) == Flag.Range; }
        }

        public bool HasPhase
        {
            get { return (flags & Flag.Phase) == Flag.Phase; }
        }

        public bool HasDoppler
        {
            get { return (flags & Flag.Doppler) == Flag.Doppler; }
        }

        public bool HasSmoothRange
        {
            get { return (flags & Flag.Smooth) == Flag.Smooth; }
        }

        public bool HasLockTime
        {
            get { return (flags & Flag.Locktime) == Flag.Locktime; }
        }

        public bool HasCycleSlip
        {
            get { return (flags & Flag.CycleSlip) == Flag.CycleSlip; }
        }

        private void FlatCopy(GPSMeas meas)
        {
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
    };
}
