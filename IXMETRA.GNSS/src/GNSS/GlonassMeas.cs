using System;
using System.IO;
using System.Runtime.InteropServices;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// Represents a set of observable measurements per each channel determined by the 
    /// various radio-frequency (RF) bands employed by the system.  It indicates 
    /// the phase, range and optionally a signal-to-noise (SNR) indicator for each.
    /// By convention is understood to represent <see cref="PRN"/> 1 through 32 for
    /// GPS and <see cref="Slot"/> -7 throug 24 for GLONASS, discarding the zero
    /// index for both.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GlonassMeas : IGlonassMeas, IFlattenable, IRegularClass<IGlonassMeas>, ICloneable
    {
        /// <summary>
        /// Identifies the valid states of a <see cref="GlonassMeas"/>. 
        /// </summary>
        [Flags]
        public enum Flag
        {
            /// <summary>
            /// No cahnnel data is present.
            /// </summary>
            None = 0,
            /// <summary>
            /// The signal-to-noise ratio is present.
            /// </summary>
            SNR = 1,
            /// <summary>
            /// The range (pseudorange) is present.
            /// </summary>
            Range = 2,
            /// <summary>
            /// The phase is present.
            /// </summary>
            Phase = 4,
            /// <summary>
            /// The Doppler is present.
            /// </summary>
            Doppler = 8,
            /// <summary>
            /// The smoothed range is prsent.
            /// </summary>
            Smooth = 16,
            /// <summary>
            /// The lock time indicator is present
            /// </summary>
            Locktime = 32,
            /// <summary>
            /// The cycle-slip indicator is present
            /// </summary>
            CycleSlip = 64
        }

        /// <summary>
        /// The flags record which optional fields hold valid values. Fields without a flag are
        /// neither counted nor written by the binary form.
        /// </summary>
        Flag flags;
        Slot slot;                      // Glonass slot
        GlonassFrequency freqy;         // L1, L2, C/A
        double snr;                     // Signal-to-noise ratio (SNR)
        QValue range;                   // meters
        QValue phase;                   // cycles
        CycleSlip cycleSlip;
        QValue doppler;                 // m/s ( or cycles/sec )
        QValue smooth;                  // meters
        double locktime;                // seconds

        /// <summary>
        /// Constructs an observable with a <see cref="Slot.Null">null slot</see>.
        /// </summary>
        public GlonassMeas()
        {
            Init();
        }

        /// <summary>
        /// Constructs an observable for the specified <paramref name="_slot"/>
        /// initialized to null.
        /// </summary>
        /// <param name="_slot">Specifies the Glonass slot</param>
        public GlonassMeas( Slot _slot )
        {
            Init();
            slot = _slot;
        }

        /// <summary>
        /// Constructs an observable with no specified slot that observes the indicated
        /// frequency..
        /// </summary>
        /// <param name="_freqy">Frequency of the Glonass constellation.</param>
        public GlonassMeas( GlonassFrequency _freqy )
        {
            Init();
            freqy = _freqy;
        }

        /// <summary>
        /// Constructs an observable for a specific <paramref name="_slot"/> observes the 
        /// indicated frequency.
        /// </summary>
        /// <param name="_slot">Glonass slot</param>
        /// <param name="_freqy">Frequency of the Glonass constellation.</param>
        public GlonassMeas( Slot _slot, GlonassFrequency _freqy )
        {
            Init();
            slot = _slot;
            freqy = _freqy;
        }

        /// <summary>
        /// Copies the supplied observable.
        /// </summary>
        /// <param name="meas"></param>
        public GlonassMeas( IGlonassMeas meas )
        {
            Init();
            Copy( meas );
        }

        public GlonassMeas( GlonassMeas meas )
        {
            // Init is not called here because FlatCopy assigns every field.
            FlatCopy( meas );
        }

        /// <summary>
        /// Compares by <see cref="Slot"/> then <see cref="GlonassFrequency"/>.
        /// </summary>
        /// <param name="meas"></param>
        /// <returns></returns>
        public int Compare( IGlonassMeas meas )
        {
            // Orders by slot first, then by frequency.
            int delta = slot.Compare( meas.Slot );
            if ( delta != 0 ) return delta;
            return freqy.Compare( meas.Freqy ); 
        }

        /// <summary>
        /// These shared instances have Slot.Null and no flags set; every caller of the Default
        /// properties receives the same object.
        /// </summary>
        static GlonassMeas defaultCA = new GlonassMeas(GlonassFrequency.CA);
        static GlonassMeas defaultL1 = new GlonassMeas(GlonassFrequency.L1 );
        static GlonassMeas defaultL2 = new GlonassMeas(GlonassFrequency.L2 );

        public static IGlonassMeas DefaultCA
        {
            get { return defaultCA; }
        }
        public static IGlonassMeas DefaultL1
        {
            get { return defaultL1; }
        }
        public static IGlonassMeas DefaultL2
        {
            get { return defaultL2; }
        }

        void Init()
        {
            flags = Flag.None;
            slot = Slot.Null;
            freqy = GlonassFrequency.L1;
            flags = Flag.None;
            // When absent, snr and locktime are -1 here. Reset uses 0 instead.
            snr = -1;                     
            range = QValue.Default;                   
            phase = QValue.Default;                   
            cycleSlip = CycleSlip.NoSlip;
            doppler = QValue.Default;                 
            smooth = QValue.Default;                 
            locktime = -1;               
        }

        public static IGlonassMeas Create()
        {
            return new GlonassMeas();
        }

        /// <summary>
        /// Copies another <see cref="IGlonassMeas">glonass measurement</see> into this one.
        /// </summary>
        /// <param name="meas">the observation to copy.</param>
        public void Copy( IGlonassMeas meas )
        {
            // For the concrete type, every field is copied directly, including the raw flags.
            GlonassMeas test = meas as GlonassMeas;

            if ( test != null )
            {
                FlatCopy( test );
                return;
            }

            // For other implementations the flags are rebuilt: each field present in the source is
            // set through its setter, which also sets its flag.
            flags = Flag.None;
            freqy = meas.Freqy;
            slot = meas.Slot;
            if ( meas.HasSNR )
                SetSNR( meas.SNR );
            if ( meas.HasRange )
                SetRange( meas.Range );
            if ( meas.HasPhase )
                SetPhase( meas.Phase );
            if ( meas.HasCycleSlip )
                SetCycleSlip( meas.CycleSlip );
            if ( meas.HasDoppler )
                SetDoppler( meas.Doppler );
            if ( meas.HasSmoothRange )
                SetSmoothRange( meas.SmoothRange );
            if ( meas.HasLockTime )
                SetLockTime( meas.LockTime );
        }

        public IGlonassMeas Clone()
        {
            return new GlonassMeas( this );
        }
        Object ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public IGlonassMeas CreateDefault()
        {
            return new GlonassMeas();
        }

        public int BytesRequired
        {
            get
            {
                // The fixed part is 6 bytes: 1 for frequency, 4 for flags and 1 for cycle slip.
                // For example, with only SNR and lock time present, 6 + 8 + 8 = 22 bytes.
                int bytes = 6; // freqy 1 byte, flags 4 bytes, slip 1 byte
                if (HasSNR) bytes += 8;
                if (HasRange) bytes += range.BytesRequired;
                if (HasPhase) bytes += phase.BytesRequired;
                if (HasDoppler) bytes += doppler.BytesRequired;
                if (HasSmoothRange) bytes += smooth.BytesRequired;
                if (HasLockTime) bytes += 8;

                return bytes;
            }
        }

        public void WriteTo( BinaryWriter writer )
        {
            // This field order is the format ReadFrom expects. The cycle slip byte always sits
            // between phase and Doppler, whether or not its flag is set.
            writer.Write((byte)freqy.Ident);
            writer.Write((UInt32)flags);
            if (HasSNR) writer.Write(snr);
            if (HasRange) range.WriteTo(writer);
            if (HasPhase) phase.WriteTo(writer);
            writer.Write((byte)cycleSlip); //slip always stored
            if (HasDoppler) doppler.WriteTo(writer);
            if (HasSmoothRange) smooth.WriteTo(writer);
            if (HasLockTime) writer.Write(locktime);
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Reading into a temporary object leaves this instance unchanged if any read
                // fails.
                GlonassMeas meas = new GlonassMeas(slot);
                Byte frequencyByte = reader.ReadByte();
                // Only the identifiers of CA, L1 and L2 are accepted; any other byte fails the
                // read.
                if (frequencyByte == GlonassFrequency.CA.Ident)
                { meas.freqy = GlonassFrequency.CA; }
                else if (frequencyByte == GlonassFrequency.L1.Ident)
                { meas.freqy = GlonassFrequency.L1; }
                else if (frequencyByte == GlonassFrequency.L2.Ident)
                { meas.freqy = GlonassFrequency.L2; }
                else
                {
                    return false;
                }
                // The flags must be read before the optional fields because they decide which
                // fields follow.
                meas.flags = (Flag)reader.ReadUInt32();

                if (meas.HasSNR) meas.snr = reader.ReadDouble();
                if (meas.HasRange && !meas.range.ReadFrom(reader)) return false;
                if (meas.HasPhase && !meas.phase.ReadFrom(reader)) return false;
                meas.cycleSlip = (CycleSlip)reader.ReadByte();
                if (meas.HasDoppler && !meas.doppler.ReadFrom(reader)) return false;
                if (meas.HasSmoothRange && !meas.smooth.ReadFrom(reader)) return false;
                if (meas.HasLockTime) meas.locktime = reader.ReadDouble();

                // The stream carries no slot, so meas was made with this object's slot.
                Copy(meas);
                return true;
            }
            catch (Exception)
            {
                // Any exception, such as reaching the end of the stream, is reported as a failed
                // read.
                return false;
            }
        }

        public bool Decode( Bytes bytes )
        {
            Stream m = new BytesReader(bytes);
            OrderedBinaryReader s = new OrderedBinaryReader(m, ByteOrder.PC);
            return ReadFrom(s);
        }

        public Bytes Encode()
        {
            Bytes data = new Bytes();
            data.Capacity = BytesRequired;

            Stream m = new BytesWriter(data);
            OrderedBinaryWriter s = new OrderedBinaryWriter(m, ByteOrder.PC);
            WriteTo(s);

            return data;
        }
        
        /// <summary>
        /// Unlike Init, this keeps the slot, sets snr and locktime to 0, and resets the QValues in
        /// place. With the flags at None, every value is marked absent.
        /// </summary>
        public void Reset()
        {
            flags = Flag.None;
            freqy = GlonassFrequency.L1;
            snr = 0;
            range.Reset();
            phase.Reset();
            cycleSlip = CycleSlip.NoSlip;
            doppler.Reset();
            smooth.Reset();
            locktime = 0;
        }

        /// <summary>
        /// Clears the specified validty <see cref="Flag"/>.  This would be used if one
        /// wanted to discard a particular measurement value, such as clearing the range
        /// for some reason.
        /// </summary>
        /// <param name="toClear">The <see cref="Flag"/> value to clear.</param>
        public void Clear( Flag toClear )
        {
            // Only the flag is cleared. The stored value stays in its field but is no longer
            // written.
            flags &= ~toClear;
        }

        /// <summary>
        /// Sets the slot.
        /// </summary>
        /// <param name="_slot"></param>
        public void SetSlot(Slot _slot)
        {
            slot = _slot;
        }

        /// <summary>
        /// Sets the frequency to observe.
        /// </summary>
        /// <param name="_freqy">Glonass frequency.</param>
        public void SetFreqy(GlonassFrequency _freqy)
        {
            freqy = _freqy;
        }
        
        public GlonassFrequency Freqy
        {
            get { return freqy; }
        }

        public void SetSNR(Double _snr)
        {
            // Each setter marks its flag as present along with storing the value.
            flags |= Flag.SNR;
            snr = _snr;
        }

        public void SetRange(double range)
        {
            SetRange(new QValue(range));
        }

        public void SetRange(double range, double sd)
        {
            SetRange(new QValue(range, sd));
        }

        public void SetRange(QValue _range)
        {
            flags |= Flag.Range;
            range.Copy(_range);
        }

        public void SetPhase(double phase)
        {
            SetPhase(new QValue(phase));
        }

        public void SetPhase(double phase, double sd)
        {
            SetPhase(new QValue(phase, sd));
        }

        public void SetPhase(QValue _phase)
        {
            flags |= Flag.Phase;
            phase.Copy(_phase);
        }

        public void SetCycleSlip(CycleSlip _slip)
        {
            flags |= Flag.CycleSlip;
            cycleSlip = _slip;
        }

        public void SetDoppler(double doppler)
        {
            SetDoppler(new QValue(doppler));
        }

        public void SetDoppler(double doppler, double sd)
        {
            SetDoppler(new QValue(doppler, sd));
        }

        public void SetDoppler(QValue _doppler)
        {
            flags |= Flag.Doppler;
            doppler.Copy(_doppler);
        }

        public void SetSmoothRange(double range)
        {
            SetSmoothRange(new QValue(range));
        }

        public void SetSmoothRange(double range, double sd)
        {
            SetSmoothRange(new QValue(range, sd));
        }

        public void SetSmoothRange(QValue _range)
        {
            flags |= Flag.Smooth;
            smooth.Copy(_range);
        }

        public void SetLockTime(double _locktime)
        {
            flags |= Flag.Locktime;
            locktime = _locktime;
        }
        
        /// <summary>
        /// Determines if observations are all valid
        /// </summary>
        /// <param name="required"></param>
        /// <returns></returns>
        public bool IsValid(Flag required)
        {
            // Returns true only when every required bit is set, so Flag.None always passes.
            return (flags & required) == required;
        }

        /// <summary>
        /// Returns true if valid and is set to <see cref="CycleSlip.Slip">CycleSlip.Slip</see>
        /// </summary>
        /// <returns></returns>
        public bool IsCycleSlip()
        {
            // The slip value counts only when its flag is set.
            return IsValid(Flag.CycleSlip) && cycleSlip == CycleSlip.Slip; 
        }
        
        /// <summary>
        /// Returns the set of  valid <see cref="Flag"/> values
        /// </summary>
        public Flag Flags
        {
            get { return flags; }
        }

        public Slot Slot
        {
            get { return slot; }
            set { slot = value; }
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

        public bool IsNull
        {
            // Null status depends on the slot alone, not on any measurement flag.
            get { return slot.IsNull(); }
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

        public override string ToString()
        {
            return String.Format("Slot: {0} {1}",slot,flags);
        }

        /// <summary>
        /// Assigns every field, including flags, so an object copied this way needs no Init.
        /// </summary>
        void FlatCopy( GlonassMeas meas)
        {
            flags = meas.flags;
            slot = meas.slot;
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
