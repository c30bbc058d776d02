/*
 * Holds one QZSS satellite measurement for a PRN and frequency. Each optional observable (SNR,
 * range, phase, cycle slip, Doppler, smoothed range, lock time) has a presence bit in a Flag mask.
 * Every setter stores a value and raises its bit, and the Has* properties, IsValid, Copy,
 * BytesRequired, WriteTo and ReadFrom all use that mask to decide which values count or get
 * serialized. Encode and Decode wrap WriteTo and ReadFrom around a Bytes buffer in PC byte order.
 * Compare orders by PRN and then frequency, which the list's AddMeas uses to keep measurements
 * sorted and to merge duplicates.
 */
using System;
using System.IO;


using IXMETRA.IO;

namespace IXMETRA.GNSS {
public class QZSSMeas : IQZSSMeas {

    // Static:
    private static QZSSMeas defaultCA   = new QZSSMeas(GPSFreqy.CA);
    /// <summary>
    /// Each Default property hands back the same shared instance on every call, so a change made
    /// through one caller is seen by all the others.
    /// </summary>
    private static QZSSMeas defaultL1   = new QZSSMeas(GPSFreqy.L1);
    private static QZSSMeas defaultL2   = new QZSSMeas(GPSFreqy.L2);

    //---------------------------
    // Public:
    [Flags]
    public enum Flag {
            /// <summary>
            /// These are presence bits for the optional values. They combine with |, are tested
            /// with &amp; in the Has* properties and IsValid, and travel as a UInt32 in the binary
            /// form.
            /// </summary>
            None        = 0x0000,
            SNR         = 0x0001,
            Range       = 0x0002,
            Phase       = 0x0004,
            Doppler     = 0x0008,
            Smooth      = 0x0010,
            Locktime    = 0x0020,
            CycleSlip   = 0x0040,
    };

    // ==========================
    // Ctor:
    public QZSSMeas() {
        Init();
    }

    // Allows default to be used
    //  with specified frequency
    public QZSSMeas(PRN _prn) {
        Init();
        prn     = _prn;
    }

    public QZSSMeas(GPSFreqy _freqy) {
        Init();
        freqy   = _freqy;
    }

    // Obvious ctor
    public QZSSMeas(PRN _prn, GPSFreqy _freqy) {
        Init();
        prn     = _prn;
        freqy   = _freqy;
    }

    /// <summary>
    /// This goes through Copy, so a foreign IQZSSMeas contributes only the values it flags as
    /// present, and the rest keep the Init placeholders.
    /// </summary>
    public QZSSMeas(IQZSSMeas meas) {
        Init();
        Copy(meas);
    }

    /// <summary>
    /// Init is skipped here because FlatCopy assigns every field.
    /// </summary>
    public QZSSMeas(QZSSMeas meas) {
        FlatCopy(meas);
    }



    //  ========================
    //  Default Meas:
    //   because all GPS Meas have
    //   frequency, you must
    //   select frequency

    // CA band:
    public static IQZSSMeas DefaultCA {
        get {
            return defaultCA;
        }
    }

    // L1 band:
    public static IQZSSMeas DefaultL1 {
        get {
            return defaultL1;
        }
    }

    // L2 band
    public static IQZSSMeas DefaultL2 {
        get {
            return defaultL2;
        }
    }

    // PUBLIC:

    // virtual public
    public int Compare(IQZSSMeas meas) {
        // prn is first ordering criterion
        int toTest = prn.Compare(meas.PRN);
        // A nonzero PRN comparison decides the order, and only equal PRNs fall through to the
        // frequency comparison. A result of zero means same satellite and band, which AddMeas
        // treats as a duplicate and overwrites.
        if(toTest != 0) {
            return toTest;
        }
        return freqy.Compare(meas.Freqy);
    }



    // PRIVATE:
    private void Init() {
        // Marks the object empty with a Null PRN and frequency, no flags, and -1 placeholders for
        // SNR and lock time. Reset uses different values (L1 and 0.0).
        prn         = PRN.Null;
        freqy       = GPSFreqy.Null;
        flags       = Flag.None;

        snr         = -1.0;
        range       = QValue.Default;
        phase       = QValue.Default;
        cycleSlip   = CycleSlip.NoSlip;
        doppler     = QValue.Default;
        smooth      = QValue.Default;
        locktime    = -1.0;
    }

    // ====================
    // I Regular:


    //  virtual public
    public static IQZSSMeas Create() {
        return new QZSSMeas();
    }

    // virtual public
    public void Copy(IQZSSMeas meas) {

        // A concrete QZSSMeas is copied field by field with its flags, so values behind cleared
        // bits come along too.
        QZSSMeas m = meas as QZSSMeas;
        if(m != null) {
            FlatCopy(m);
            return;
        }

        // For other implementations the mask is rebuilt from nothing, and each present value goes
        // through its setter, which raises its own bit again. Values absent in the source keep
        // whatever this object held but stay unflagged.
        flags   = Flag.None;
        freqy   = meas.Freqy;
        prn     = meas.PRN;

        if(meas.HasSNR) {
            SetSNR(meas.SNR);
        }
        if(meas.HasRange) {
            SetRange(meas.Range);
        }
        if(meas.HasPhase) {
            SetPhase(meas.Phase);
        }
        if(meas.HasCycleSlip) {
            SetCycleSlip(meas.CycleSlip);
        }
        if(meas.HasDoppler) {
            SetDoppler(meas.Doppler);
        }
        if(meas.HasSmoothRange) {
            SetSmoothRange(meas.SmoothRange);
        }
        if(meas.HasLockTime) {
            SetLockTime(meas.LockTime);
        }
    }

    // virtual public
    public IQZSSMeas Clone() {
        return new QZSSMeas(this);
    }

    // From System.ICloneable:
    object System.ICloneable.Clone() {
        return Clone();
    }

    // virtual public
    public void SetToDefault() {
        // Reset leaves the PRN as it was, so only the frequency, flags and values return to
        // defaults.
        Reset();
    }

    // virtual public
    public IQZSSMeas CreateDefault() {
        return new QZSSMeas();
    }

    // virtual public
    public int BytesRequired {
        get {
            // Freqy       1 byte
            // flags       4 bytes
            int total = 6;
            // The base of 6 is 1 byte of frequency, 4 of flags and the 1 cycle-slip byte that
            // WriteTo always emits; SNR and lock time add 8 each as doubles. For example, flags
            // SNR|Locktime give 6 + 8 + 8 = 22 bytes. The PRN is not counted because it is not
            // written.
            if(HasSNR) {
                total += 8;
            }
            if(HasRange) {
                total += range.BytesRequired;
            }
            if(HasPhase) {
                total += phase.BytesRequired;
            }
            // cycleslip+sd    1 byte
            if(HasDoppler) {
                total += doppler.BytesRequired;
            }
            if(HasSmoothRange) {
                total += smooth.BytesRequired;
            }
            if(HasLockTime) {
                total += 8;
            }
            return total;
        }
    }

    // virtual public
    public void WriteTo(BinaryWriter writer) {
        // This layout must match ReadFrom exactly: the frequency ident, the flag word, then each
        // flagged value in a fixed order.
        writer.Write((Byte)freqy.Ident);
        writer.Write((UInt32)flags);
        if(HasSNR) {
            writer.Write(snr);
        }
        if(HasRange) {
            range.WriteTo(writer);
        }
        if(HasPhase) {
            phase.WriteTo(writer);
        }
        // The cycle-slip byte is written even when HasCycleSlip is false, so ReadFrom always
        // consumes it at this position.
        writer.Write((Byte)cycleSlip);
        if(HasDoppler) {
            doppler.WriteTo(writer);
        }
        if(HasSmoothRange) {
            smooth.WriteTo(writer);
        }
        if(HasLockTime) {
            writer.Write(locktime);
        }
    }

    // virtual public
    public bool ReadFrom(BinaryReader reader) {
        try {
            // Parses into a scratch object seeded with this PRN, since the PRN is not part of the
            // stream. This object changes only after the whole record reads successfully.
            QZSSMeas mValue = new QZSSMeas(prn);

            Byte freqy = reader.ReadByte();
            // Only the CA, L1 and L2 idents are accepted, and any other byte fails the read. The
            // local byte shadows the freqy field.
            if(freqy == GPSFreqy.CA.Ident) {
                mValue.freqy = GPSFreqy.CA;
            }
            else if(freqy == GPSFreqy.L1.Ident) {
                mValue.freqy = GPSFreqy.L1;
            }
            else if(freqy == GPSFreqy.L2.Ident) {
                mValue.freqy = GPSFreqy.L2;
            }
            else {
                return false;
            }

            // The flag word just read decides which of the following values are present, mirroring
            // WriteTo.
            mValue.flags = (Flag)reader.ReadUInt32();
            if(mValue.HasSNR) {
                mValue.snr = reader.ReadDouble();
            }
            if(mValue.HasRange) {
                if(!mValue.range.ReadFrom(reader)) {
                    return false;
                }
            }
            if(mValue.HasPhase) {
                if(!mValue.phase.ReadFrom(reader)) {
                    return false;
                }
            }
            mValue.cycleSlip = (CycleSlip)reader.ReadByte();
            if(mValue.HasDoppler) {
                if(!mValue.doppler.ReadFrom(reader)) {
                    return false;
                }
            }
            if(mValue.HasSmoothRange) {
                if(!mValue.smooth.ReadFrom(reader)) {
                    return false;
                }
            }
            if(mValue.HasLockTime) {
                mValue.locktime = reader.ReadDouble();
            }
            // read successful:
            Copy(mValue);
            // Copy above takes the FlatCopy path, so the scratch object's flags and values replace
            // this object's state wholesale.
            return true;

        }
        catch(Exception) {
            // Any exception from the reader, such as running out of data, is reported as a failed
            // read. Bytes consumed before the failure stay consumed.
            return false;
        }
    }


    // virtual public
    public bool Decode(Bytes bytes) {
        // Reads in PC byte order, the same order Encode writes, so the two round-trip.
        Stream stream = new BytesReader(bytes);
        OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
        return ReadFrom(reader);
    }

    // virtual public
    public Bytes Encode() {
        Bytes bytes = new Bytes();
        // Capacity is preset from BytesRequired so the buffer is sized for the whole record before
        // writing.
        bytes.Capacity = BytesRequired;
        Stream stream = new BytesWriter(bytes);
        OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
        WriteTo(writer);
        return bytes;
    }




    // ========================



    // virtual public
    public void Reset() {
        // Clears every presence bit and zeroes the values. Unlike Init, it selects L1 and leaves
        // the PRN as it is.
        flags   = Flag.None;
        freqy   = GPSFreqy.L1;

        snr         = 0.0;
        range.Reset();
        phase.Reset();
        cycleSlip   = CycleSlip.NoSlip;
        doppler.Reset();
        smooth.Reset();
        locktime    = 0.0;
    }

    public void Clear(Flag toClear) {
        // Only the bits in toClear are removed, and the stored values stay until a later setter
        // overwrites them. For example, flags SNR|Range cleared with Range leave SNR.
        flags = (flags & (~toClear));
    }

    // ==========================
    // Accessors:
    //   'Setters'

    public void SetPRN(PRN _prn) {
        prn     = _prn;
    }
    public void SetFrequency(GPSFreqy _freqy) {
        freqy   = _freqy;
    }
    public GPSFreqy Freqy {
        get {
            return freqy;
        }
        set {
            freqy = value;
        }
    }

    public void SetSNR(double _snr) {
        // Each setter pairs the value with its presence bit. The overloads taking doubles wrap
        // them in a QValue first.
        flags   |= Flag.SNR;
        snr     = _snr;
    }

    public void SetRange(double _range) {
        SetRange(new QValue(_range));
    }

    public void SetRange(double _range, double sd) {
        SetRange(new QValue(_range,sd));
    }

    public void SetRange(QValue _range) {
        flags   |= Flag.Range;
        range   = _range;
    }

    public void SetPhase(double _phase) {
        SetPhase(new QValue(_phase));
    }

    public void SetPhase(double _phase, double sd) {
        SetPhase(new QValue(_phase,sd));
    }

    public void SetPhase(QValue _phase) {
        flags   |= Flag.Phase;
        phase   = _phase;
    }

    public void SetCycleSlip(CycleSlip _slip) {
        flags   |= Flag.CycleSlip;
        cycleSlip   = _slip;
    }

    public void SetDoppler(double _doppler) {
        SetDoppler(new QValue(_doppler));
    }

    public void SetDoppler(double _doppler, double sd) {
        SetDoppler(new QValue(_doppler,sd));
    }

    public void SetDoppler(QValue _doppler) {
        flags   |= Flag.Doppler;
        doppler = _doppler;
    }

    public void SetSmoothRange(double _range) {
        SetSmoothRange(new QValue(_range));
    }
    public void SetSmoothRange(double _range, double sd) {
        SetSmoothRange(new QValue(_range,sd));
    }
    public void SetSmoothRange(QValue _smooth) {
        flags   |= Flag.Smooth;
        smooth  = _smooth;
    }

    public void SetLockTime(double _locktime) {
        flags       |= Flag.Locktime;
        locktime    = _locktime;
    }

    public bool IsValid(Flag required) {
        // All required bits must be set, so IsValid(Flag.None) is true. For example, flags
        // SNR|Range (0x3) against Range|Phase (0x6) gives 0x2, which is not 0x6, so the result is
        // false.
        return ((flags & required) == required);
    }

    public bool IsCycleSlip() {
        // True only when a slip flag was recorded and it says Slip; an unflagged cycleSlip value
        // is ignored.
        return     IsValid(Flag.CycleSlip)
                   && (cycleSlip == CycleSlip.Slip);
    }

    public Flag Flags {
        get {
            return flags;
        }
    }

    // From System.Object
    public override string ToString() {
        return string.Format("PRN: {0} {1}",prn,flags);
    }
    //---------------------------
    // Private:

    // Flag flags:
    private Flag flags;

    // PRN prn:
    private PRN prn;

    // GPSFreqy freqy:
    private GPSFreqy freqy;

    // double snr:
    private double snr;

    //  Q Vals:
    private QValue  range;
    private QValue  phase;
    private CycleSlip cycleSlip;

    private QValue  doppler;
    private QValue  smooth;

    // double locktime:
    private double locktime;

    // ====================
    // Public Accessors:
    //  'Getters'

    // PRN PRN:
    public PRN PRN {
        // Setting PRN or Freqy changes no flags, because these two identify the measurement rather
        // than being optional values.
        get {
            return prn;
        }
        set {
            prn = value;
        }
    }

    // double SNR:
    //
    public double SNR {
        get {
            return snr;
        }
        // The property setters route through the SetX methods, so assigning a value also marks it
        // present.
        set {
            SetSNR(value);
        }
    }

    // QValue Range:
    public QValue Range {
        get {
            return range;
        }
        set {
            SetRange(value);
        }
    }

    // QValue Phase:
    public QValue Phase {
        get {
            return phase;
        }
        set {
            SetPhase(value);
        }
    }

    // CycleSlip CycleSlip:
    public CycleSlip CycleSlip {
        get {
            return cycleSlip;
        }
        set {
            SetCycleSlip(value);
        }
    }

    // QValue Doppler:
    public QValue Doppler {
        get {
            return doppler;
        }
        set {
            SetDoppler(value);
        }
    }

    // QValue SmoothRange:
    public QValue SmoothRange {
        get {
            return smooth;
        }
        set {
            SetSmoothRange(value);
        }
    }

    // double LockTime:
    public double LockTime {
        get {
            return locktime;
        }
        set {
            SetLockTime(value);
        }
    }


    // =====================
    //  Query Values:

    // bool IsNull:
    public bool IsNull {
        // Emptiness is judged by the PRN alone; flags and values are not consulted.
        get {
            return prn.IsNull;
        }
    }

    // bool HasSNR:
    public bool HasSNR {
        get {
            return ((flags & Flag.SNR) == Flag.SNR);
        }
    }

    // bool HasRange:
    public bool HasRange {
        get {
            return ((flags & Flag.Range) == Flag.Range);
        }
    }

    // bool HasPhase:
    public bool HasPhase {
        get {
            return ((flags & Flag.Phase) == Flag.Phase);
        }
    }

    // bool HasDoppler:
    public bool HasDoppler {
        get {
            return ((flags & Flag.Doppler) == Flag.Doppler);
        }
    }

    // bool HasSmoothRange:
    public bool HasSmoothRange {
        get {
            return ((flags & Flag.Smooth) == Flag.Smooth);
        }
    }

    // bool HasLockTime:
    public bool HasLockTime {
        get {
            return ((flags & Flag.Locktime) == Flag.Locktime);
        }
    }

    // bool HasCycleSlip:
    public bool HasCycleSlip {
        get {
            return ((flags & Flag.CycleSlip) == Flag.CycleSlip);
        }
    }

    // ========================
    // Private:
    private void FlatCopy(QZSSMeas meas) {
            // Assigns every field, including values whose flag is clear, so this object mirrors
            // the source exactly.
            flags           = meas.flags;
            prn             = meas.prn;
            freqy           = meas.freqy;
            snr             = meas.snr;
            range           = meas.range;
            phase           = meas.phase;
            cycleSlip       = meas.cycleSlip;
            doppler         = meas.doppler;
            smooth          = meas.smooth;
            locktime        = meas.locktime;
    }
};
}
