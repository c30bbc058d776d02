/*
 * Models one satellite's status and measurements as an identifier, elevation, azimuth, two SNR
 * values and a flag bitset, and reads and writes them in a compact binary form. The flags do
 * double duty: status bits (tracked, used, below mask, unhealthy, disabled, CA, L1, L2) and
 * presence bits (Position, SNR, SNRL2) that say which optional values are valid and get
 * serialized. Each concrete subclass writes its identifier first, then the shared body: an Int32
 * of flags followed by float values only for the presence bits that are set. Subclasses choose the
 * identifier type, its size and how it is read, written, defaulted and copied: IntSVInfo uses an
 * int, the GPS, Galileo, Beidou and QZSS classes a PRN, and GlonassSVInfo a Slot.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// GNSS satellite/signal information.
    /// </summary>
    public abstract class SVInfo<T> : ISVInfo<T>, IFlattenable, IRegularClass<ISVInfo<T>>, System.ICloneable
    {
        /// <summary>
        /// Assigned through CopyIdent, so that a subclass such as GlonassSVInfo can copy the value
        /// into its existing identifier.
        /// </summary>
        private T ident;
        /// <summary>
        /// Meaningful only while the Position bit is set; otherwise they keep whatever was last
        /// stored.
        /// </summary>
        private SAngle elev, azi;
        /// <summary>
        /// Meaningful only while the SNR or SNRL2 bit, respectively, is set.
        /// </summary>
        private double snr, snrL2;
        /// <summary>
        /// Status bits and presence bits together; Reset clears all of them but leaves the stored
        /// values in place.
        /// </summary>
        private SVInfoFlags flags;

        /// <summary>
        /// The presence bits start clear, so the zero angles and zero SNR values are not reported
        /// as present.
        /// </summary>
        public SVInfo(T _ident)
        {
            ident = _ident;
            flags = SVInfoFlags.None;
            elev = Angle.Zero;
            azi = Angle.Zero;
        }

        public SVInfo(ISVInfo<T> info)
        {
            // ident starts from DefaultIdent so that a CopyIdent override which writes into the
            // existing identifier, as GlonassSVInfo's does, has one to write into before Copy
            // runs.
            ident = DefaultIdent();
            elev = Angle.Zero;
            azi = Angle.Zero;
            Copy(info);         
        }

        #region IRegularClass implementation
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        public abstract ISVInfo<T> CreateDefault();

        public abstract ISVInfo<T> Clone();

        protected virtual T DefaultIdent()
        {
            return default(T);
        }

        /// <summary>
        /// The base version is plain assignment; an override can copy the identifier's contents
        /// instead.
        /// </summary>
        protected virtual void CopyIdent(ref T local, T external)
        {
            local = external;
        }

        public void SetToDefault()
        {
            // Only the identifier and flags are reset; the position and SNR fields keep their
            // numbers but are hidden, because their presence bits are cleared.
            CopyIdent(ref ident, DefaultIdent());
            this.Reset();
        }

        public void Copy(ISVInfo<T> isv)
        {
            CopyIdent(ref ident, isv.Ident);
            // Flags are cleared and rebuilt one by one from the source's boolean properties, and a
            // value is copied only if the source reports it as present. Bits outside these eleven
            // are not carried over, and the values of absent items stay as they were in this
            // object.
            this.Reset();
            if (isv.IsTracked)
            {
                this.SetIsTracked(true);
            }
            if (isv.IsUsed)
            {
                this.SetIsUsed(true);
            }
            if (isv.HasPosition)
            {
                this.SetPosition(isv.Elev, isv.Azi);
            }
            if (isv.HasSNR)
            {
                this.SetSNR(isv.SNR);
            }
            if (isv.HasSNRL2)
            {
                this.SetSNR_L2(isv.SNR_L2);
            }
            if (isv.BelowMask)
            {
                this.SetIsBelowMask(true);
            }
            if (isv.Unhealthy)
            {
                this.SetIsUnhealthy(true);
            }
            if (isv.Disabled)
            {
                this.SetIsDisabled(true);
            }
            if (isv.HasCA)
            {
                this.SetHasCA(true);
            }
            if (isv.HasL1)
            {
                this.SetHasL1(true);
            }
            if (isv.HasL2)
            {
                this.SetHasL2(true);
            }
        }
        #endregion

        protected void SetIdent(T _ident)
        {
            CopyIdent(ref ident, _ident);
        }

        public void SetPosition(Angle _elev, Angle _azi)
        {
            // Elevation is copied in degree form and azimuth in heading form, the same two forms
            // StandardWriteBody writes.
            elev.AsDegree = _elev.AsDegree;
            azi.AsHeading = _azi.AsHeading;
            // Only Reset or the Flags setter clear this bit again; the SNR setters below behave
            // the same way for their bits.
            flags |= SVInfoFlags.Position;
        }

        public void SetSNR(double value)
        {
            this.snr = value;
            flags |= SVInfoFlags.SNR;
        }

        public void SetSNR_L2(double value)
        {
            this.snrL2 = value;
            flags |= SVInfoFlags.SNRL2;
        }

        public void SetIsTracked(bool value)
        {
            // Each of the eight status setters sets or clears one bit and leaves the rest of the
            // bitset unchanged.
            if (value)
            {
                flags |= SVInfoFlags.Tracked;
            }
            else
            {
                flags &= ~SVInfoFlags.Tracked;
            }
        }

        public void SetIsUsed(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.Used;
            }
            else
            {
                flags &= ~SVInfoFlags.Used;
            }
        }

        public void SetIsBelowMask(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.BelowMask;
            }
            else
            {
                flags &= ~SVInfoFlags.BelowMask;
            }
        }

        public void SetIsUnhealthy(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.Unhealthy;
            }
            else
            {
                flags &= ~SVInfoFlags.Unhealthy;
            }
        }

        public void SetIsDisabled(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.Disabled;
            }
            else
            {
                flags &= ~SVInfoFlags.Disabled;
            }
        }

        public void SetHasCA(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.CA;
            }
            else
            {
                flags &= ~SVInfoFlags.CA;
            }
        }

        public void SetHasL1(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.L1;
            }
            else
            {
                flags &= ~SVInfoFlags.L1;
            }
        }

        public void SetHasL2(bool value)
        {
            if (value)
            {
                flags |= SVInfoFlags.L2;
            }
            else
            {
                flags &= ~SVInfoFlags.L2;
            }
        }

        public void Reset()
        {
            // Clears every bit, presence bits included, so HasPosition, HasSNR and HasSNRL2 read
            // false afterwards, while ident, the angles and the SNR fields keep their values.
            flags = SVInfoFlags.None;
        }

        public bool IsTracked
        {
            get { return (flags & SVInfoFlags.Tracked) == SVInfoFlags.Tracked; }
            set { SetIsTracked(value); }
        }

        public bool IsUsed
        {
            get { return (flags & SVInfoFlags.Used) == SVInfoFlags.Used; }
            set { SetIsUsed(value); }
        }
        /// <summary>
        /// Read-only; presence is set only through SetPosition, SetSNR, SetSNR_L2, ReadBody or the
        /// Flags setter.
        /// </summary>
        public bool HasPosition
        {
            get { return (flags & SVInfoFlags.Position) == SVInfoFlags.Position; }
        }

        public bool HasSNR
        {
            get { return (flags & SVInfoFlags.SNR) == SVInfoFlags.SNR; }
        }

        public bool HasSNRL2
        {
            get { return (flags & SVInfoFlags.SNRL2) == SVInfoFlags.SNRL2; }
        }

        public bool BelowMask
        {
            get { return (flags & SVInfoFlags.BelowMask) == SVInfoFlags.BelowMask; }
            set { SetIsBelowMask(value); }
        }

        public bool Unhealthy
        {
            get { return (flags & SVInfoFlags.Unhealthy) == SVInfoFlags.Unhealthy; }
            set { SetIsUnhealthy(value); }
        }

        public bool Disabled
        {
            get { return (flags & SVInfoFlags.Disabled) == SVInfoFlags.Disabled; }
            set { SetIsDisabled(value); }
        }

        public bool HasCA
        {
            get { return (flags & SVInfoFlags.CA) == SVInfoFlags.CA; }
            set { SetHasCA(value); }
        }

        public bool HasL1
        {
            get { return (flags & SVInfoFlags.L1) == SVInfoFlags.L1; }
            set { SetHasL1(value); }
        }

        public bool HasL2
        {
            get { return (flags & SVInfoFlags.L2) == SVInfoFlags.L2; }
            set { SetHasL2(value); }
        }

        public string StatusDesc
        {
            get
            {
                // Lists the set status words in the fixed order Used, Unhealthy, BelowMask,
                // Disabled, Tracked, each followed by a space. For example, a used and tracked
                // satellite gives "Used Tracked ", and no set bits give an empty string. The CA,
                // L1 and L2 bits are not included.
                StringBuilder b = new StringBuilder();
                if (IsUsed)
                    b.Append("Used ");
                if (Unhealthy)
                    b.Append("Unhealthy ");
                if (BelowMask)
                    b.Append("BelowMask ");
                if (Disabled)
                    b.Append("Disabled ");
                if (IsTracked)
                    b.Append("Tracked ");
                return b.ToString();
            }
        }

        public T Ident
        {
            get { return ident; }
        }

        /// <summary>
        /// Elevation of satellite, if available.
        /// </summary>
        public SAngle Elev
        {
            get { return elev; }
        }

        /// <summary>
        /// Azimuth of satellite, if available.
        /// </summary>
        public SAngle Azi
        {
            get { return azi; }
        }
        
        /// <summary>
        /// Signal-to-noise ratio (dB/Hz).
        /// </summary>
        public double SNR
        {
            get { return snr; }
            set { SetSNR(value); }
        }

        /// <summary>
        /// Signal-to-noise ratio (dB/Hz) for second frequency, if applicable.
        /// </summary>
        public double SNR_L2
        {
            get { return snrL2; }
            set { SetSNR_L2(value); }
        }

        /// <summary>
        /// Flags enumerating data content of object.
        /// </summary>
        public SVInfoFlags Flags
        {
            get { return flags; }
            // Replaces the whole bitset, presence bits included; setting Position this way without
            // SetPosition makes Elev and Azi report whatever the fields hold, which is zero for a
            // new object.
            set { flags = value; }
        }

        public int BytesRequired
        {
            // Identifier bytes plus body; for example, a GPSSVInfo with position and SNR needs 1 +
            // 4 + 8 + 4 = 17 bytes.
            get { return IdentSize + BodyBytesRequired; }
        }

        public bool Decode(Bytes bytes)
        {
            Stream s = new BytesReader(bytes);
            OrderedBinaryReader r = new OrderedBinaryReader(s, ByteOrder.PC);
            return ReadFrom(r);
        }
        
        public Bytes Encode()
        {
            Bytes b = new Bytes();
            b.Capacity = BytesRequired;
            Stream s = new BytesWriter(b);
            OrderedBinaryWriter w = new OrderedBinaryWriter(s, ByteOrder.PC);
            WriteTo(w);
            return b;
        }

        public abstract int IdentSize
        {
            get;
        }

        protected int BodyBytesRequired
        {
            get
            {
                // 4 bytes for the Int32 flags, 8 for the two position floats and 4 for each SNR
                // float, giving 4 to 20 bytes; this must match what StandardWriteBody writes and
                // ReadBody reads.
                int bytesExtra = 4;
                if (HasPosition)
                {
                    bytesExtra += 8;
                }
                if (HasSNR)
                {
                    bytesExtra += 4;
                }
                if (HasSNRL2)
                {
                    bytesExtra += 4;
                }
                return bytesExtra;
            }
        }

        public abstract bool ReadFrom(BinaryReader reader);

        public abstract void WriteTo(BinaryWriter writer);

        protected bool ReadBody(BinaryReader reader)
        {
            try
            {
                // The flags word is taken as read, so it decides which optional floats follow;
                // each bit in it is kept, including any outside the eleven named ones.
                int info = reader.ReadInt32();
                this.flags = (SVInfoFlags)info;
                // Floats are read in the same order StandardWriteBody writes them: elevation,
                // azimuth, SNR, then SNR L2.
                if (HasPosition)
                {
                    // Values arrive as 32-bit floats and are widened to double.
                    double pe = reader.ReadSingle();
                    double pa = reader.ReadSingle();
                    // Both angles are rebuilt from their float as a Degree value.
                    elev.Set(new Angle(new Degree(pe)));
                    azi.Set(new Angle(new Degree(pa)));
                }
                if (HasSNR)
                {
                    this.snr = reader.ReadSingle();
                }
                if (HasSNRL2)
                {
                    this.snrL2 = reader.ReadSingle();
                }
                return true;
            }
            catch (Exception)
            {
                // A short stream or other reader exception gives false; flags and any values read
                // before the failure remain in this object.
                return false;
            }
        }

        protected void WriteBody(BinaryWriter writer)
        {
            // Delegates to the static writer, so instances and any other ISVInfo<T> objects share
            // one body layout.
            StandardWriteBody(this, writer);
        }

        public static SVInfoFlags GetFlags(ISVInfo<T> info)
        {
            // Rebuilds the bitset from the eleven boolean properties rather than reading Flags, so
            // it works for any ISVInfo<T>; as a result, bits outside these eleven are never
            // written.
            SVInfoFlags flags = SVInfoFlags.None;
            SetFlag(SVInfoFlags.Tracked, info.IsTracked, ref flags);
            SetFlag(SVInfoFlags.Used, info.IsUsed, ref flags);
            SetFlag(SVInfoFlags.BelowMask, info.BelowMask, ref flags);
            SetFlag(SVInfoFlags.Unhealthy, info.Unhealthy, ref flags);
            SetFlag(SVInfoFlags.Disabled, info.Disabled, ref flags);
            SetFlag(SVInfoFlags.CA, info.HasCA, ref flags);
            SetFlag(SVInfoFlags.L1, info.HasL1, ref flags);
            SetFlag(SVInfoFlags.L2, info.HasL2, ref flags);
            SetFlag(SVInfoFlags.Position, info.HasPosition, ref flags);
            SetFlag(SVInfoFlags.SNR, info.HasSNR, ref flags);
            SetFlag(SVInfoFlags.SNRL2, info.HasSNRL2, ref flags);
            return flags;
        }

        private static void SetFlag(SVInfoFlags flagToSet, bool value, ref SVInfoFlags flags)
        {
            if (value)
            {
                flags = flags | flagToSet;
            }
            else
            {
                flags = flags & ~(flagToSet);
            }
        }

        public static int StandardBytesRequired(ISVInfo<T> info)
        {
            // Same arithmetic as BodyBytesRequired, but for any ISVInfo<T>; identifier bytes are
            // not counted.
            int bytesExtra = 4;
            if (info.HasPosition)
            {
                bytesExtra += 8;
            }
            if (info.HasSNR)
            {
                bytesExtra += 4;
            }
            if (info.HasSNRL2)
            {
                bytesExtra += 4;
            }
            return bytesExtra;
        }

        public static void StandardWriteBody(ISVInfo<T> info, BinaryWriter writer)
        {
            // The flags written come from GetFlags, so the presence bits in the stream are exactly
            // the ones that select the floats below, which is what ReadBody relies on.
            SVInfoFlags flags = SVInfo<T>.GetFlags(info);
            writer.Write((int)flags);
            if (info.HasPosition)
            {
                // Each value is narrowed to float, so precision beyond single precision is lost in
                // a round trip; elevation is written from AsDegree and azimuth from AsHeading.
                writer.Write((float)info.Elev.AsDegree.Value);
                writer.Write((float)info.Azi.AsHeading.Value);
            }
            if (info.HasSNR)
            {
                writer.Write((float)info.SNR);
            }
            if (info.HasSNRL2)
            {
                writer.Write((float)info.SNR_L2);
            }
        }
    }
    
    /// <summary>
    /// Entry with an int identifier written before the body; an entry with identifier 7 and no
    /// flags set encodes to 4 + 4 = 8 bytes.
    /// </summary>
    public class IntSVInfo : SVInfo<int>
    {
        public IntSVInfo(int id)
            : base(id)
        {
        }

        public IntSVInfo(IntSVInfo info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<int> CreateDefault()
        {
            return new IntSVInfo(0);
        }

        public override ISVInfo<int> Clone()
        {
            return new IntSVInfo(this);
        }
        #endregion

        public override int IdentSize
        {
            get { return 4; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                int id = reader.ReadInt32();
                this.SetIdent(id);
            }
            catch (Exception)
            {
                return false;
            }
            // Body errors are handled inside ReadBody, so this call sits outside the try block.
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // Ident is an int, so the Write(int) overload is used, matching the 4 bytes IdentSize
            // counts.
            writer.Write(Ident);
            WriteBody(writer);
        }
    }

    /// <summary>
    /// Entry identified by a PRN; it also implements IGPSSVInfo, whose IRegularClass members are
    /// written out explicitly below and forward to the shared implementations.
    /// </summary>
    public class GPSSVInfo : SVInfo<PRN>, IGPSSVInfo, ISVInfo<PRN>
    {
        public GPSSVInfo(PRN prn)
            : base(prn)
        {
        }

        public GPSSVInfo(ISVInfo<PRN> info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<PRN> CreateDefault()
        {
            return new GPSSVInfo(DefaultIdent());
        }

        IGPSSVInfo IRegularClass<IGPSSVInfo>.CreateDefault()
        {
            return new GPSSVInfo(DefaultIdent());
        }

        public override ISVInfo<PRN> Clone()
        {
            return new GPSSVInfo(this);
        }

        IGPSSVInfo IRegularClass<IGPSSVInfo>.Clone()
        {
            return new GPSSVInfo(this);
        }

        void IRegularClass<IGPSSVInfo>.Copy(IGPSSVInfo toCopy)
        {
            // The cast throws InvalidCastException if toCopy does not also implement ISVInfo<PRN>.
            ISVInfo<PRN> info = (ISVInfo<PRN>)toCopy;
            this.Copy(info);
        }

        protected override PRN DefaultIdent()
        {
            // CreateDefault and SetToDefault both take their identifier from here.
            return new PRN();
        }

        protected override void CopyIdent(ref PRN local, PRN external)
        {
            local = external;
        }
        #endregion

        #region IGPSSVInfo implementation
        public PRN PRN
        {
            get { return Ident; }
        }

        public override string ToString()
        {
            return PRN.ToString();
        }

        public override int IdentSize
        {
            // One byte is counted for the identifier, so BytesRequired and the set's sizes assume
            // PRN.WriteTo writes a single byte.
            get { return 1; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            // The identifier is read into a fresh PRN and committed with SetIdent only on success,
            // so a failed read keeps the old identifier. There is no try block, so an exception
            // from PRN.ReadFrom reaches the caller; SVInfoSet.ReadFrom turns it into false.
            PRN prn = new PRN();
            if (!prn.ReadFrom(reader))
            {
                return false;
            }
            SetIdent(prn);
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // Identifier first, then the shared body, the order ReadFrom expects.
            Ident.WriteTo(writer);
            WriteBody(writer);
        }
        #endregion
    }

    /// <summary>
    /// Entry identified by a Slot; unlike the PRN classes, it copies identifiers into its existing
    /// Slot and catches exceptions while reading the identifier.
    /// </summary>
    public class GlonassSVInfo : SVInfo<Slot>, IGlonassSVInfo
    {
        public GlonassSVInfo(Slot slot)
            : base(slot)
        {
        }

        public GlonassSVInfo(ISVInfo<Slot> info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<Slot> CreateDefault()
        {
            return new GlonassSVInfo(DefaultIdent());
        }

        IGlonassSVInfo IRegularClass<IGlonassSVInfo>.CreateDefault()
        {
            return new GlonassSVInfo(DefaultIdent());
        }

        public override ISVInfo<Slot> Clone()
        {
            return new GlonassSVInfo(this);
        }

        IGlonassSVInfo IRegularClass<IGlonassSVInfo>.Clone()
        {
            return new GlonassSVInfo(this);
        }

        void IRegularClass<IGlonassSVInfo>.Copy(IGlonassSVInfo toCopy)
        {
            // The cast throws InvalidCastException if toCopy does not also implement
            // ISVInfo<Slot>.
            ISVInfo<Slot> info = (ISVInfo<Slot>)toCopy;
            this.Copy(info);
        }

        protected override Slot DefaultIdent()
        {
            return new Slot();
        }

        protected override void CopyIdent(ref Slot local, Slot external)
        {
            // Copies the value with Set on the existing local slot instead of assigning the
            // external one.
            local.Set(external.Value);
        }
        #endregion

        #region IGlonassSVInfo implementation
        public Slot Slot
        {
            get { return Ident; }
        }

        public override int IdentSize
        {
            // One byte is counted for the slot identifier.
            get { return 1; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            try
            {
                Slot sl = new Slot();
                // A false result from Slot.ReadFrom, or an exception, counts as failure.
                if (!sl.ReadFrom(reader))
                {
                    return false;
                }
                // The identifier is committed only after a successful read.
                SetIdent(sl);
            }
            catch (Exception)
            {
                return false;
            }
            // Body errors are reported by ReadBody itself.
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            Ident.WriteTo(writer);
            WriteBody(writer);
        }
        #endregion
    }

    /// <summary>
    /// Same layout and behaviour as GPSSVInfo, with IGalileoSVInfo as the extra interface.
    /// </summary>
    public class GalileoSVInfo : SVInfo<PRN>, IGalileoSVInfo
    {
        public GalileoSVInfo(PRN prn)
            : base(prn)
        {
        }

        public GalileoSVInfo(ISVInfo<PRN> info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<PRN> CreateDefault()
        {
            return new GalileoSVInfo(DefaultIdent());
        }

        IGalileoSVInfo IRegularClass<IGalileoSVInfo>.CreateDefault()
        {
            return new GalileoSVInfo(DefaultIdent());
        }

        public override ISVInfo<PRN> Clone()
        {
            return new GalileoSVInfo(this);
        }

        IGalileoSVInfo IRegularClass<IGalileoSVInfo>.Clone()
        {
            return new GalileoSVInfo(this);
        }

        void IRegularClass<IGalileoSVInfo>.Copy(IGalileoSVInfo toCopy)
        {
            // The cast throws InvalidCastException if toCopy does not also implement ISVInfo<PRN>.
            ISVInfo<PRN> info = (ISVInfo<PRN>)toCopy;
            this.Copy(info);
        }

        protected override PRN DefaultIdent()
        {
            return new PRN();
        }

        protected override void CopyIdent(ref PRN local, PRN external)
        {
            local = external;
        }
        #endregion

        #region IGalileoSVInfo implementation
        public PRN PRN
        {
            get { return Ident; }
        }
        
        public override string ToString()
        {
            return PRN.ToString();
        }

        public override int IdentSize
        {
            get { return 1; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            // A failed PRN read returns false before SetIdent, keeping the old identifier;
            // exceptions are not caught here.
            PRN prn = new PRN();
            if (!prn.ReadFrom(reader))
            {
                return false;
            }
            SetIdent(prn);
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            Ident.WriteTo(writer);
            WriteBody(writer);
        }
        #endregion
    }
    
    /// <summary>
    /// Same layout and behaviour as GPSSVInfo, with IBeidouSVInfo as the extra interface.
    /// </summary>
    public class BeidouSVInfo : SVInfo<PRN>, IBeidouSVInfo
    {
        public BeidouSVInfo(PRN prn)
            : base(prn)
        {
        }

        public BeidouSVInfo(ISVInfo<PRN> info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<PRN> CreateDefault()
        {
            return new BeidouSVInfo(DefaultIdent());
        }

        IBeidouSVInfo IRegularClass<IBeidouSVInfo>.CreateDefault()
        {
            return new BeidouSVInfo(DefaultIdent());
        }

        public override ISVInfo<PRN> Clone()
        {
            return new BeidouSVInfo(this);
        }

        IBeidouSVInfo IRegularClass<IBeidouSVInfo>.Clone()
        {
            return new BeidouSVInfo(this);
        }

        void IRegularClass<IBeidouSVInfo>.Copy(IBeidouSVInfo toCopy)
        {
            ISVInfo<PRN> info = (ISVInfo<PRN>)toCopy;
            this.Copy(info);
        }

        protected override PRN DefaultIdent()
        {
            return new PRN();
        }

        protected override void CopyIdent(ref PRN local, PRN external)
        {
            local = external;
        }
        #endregion

        #region IBeidouSVInfo implementation
        public PRN PRN
        {
            get { return Ident; }
        }

        public override string ToString()
        {
            return PRN.ToString();
        }

        public override int IdentSize
        {
            // One byte is counted for the PRN, as in the other PRN-based classes.
            get { return 1; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            // A failed PRN read returns false before SetIdent, keeping the old identifier;
            // exceptions are not caught here.
            PRN prn = new PRN();
            if (!prn.ReadFrom(reader))
            {
                return false;
            }
            SetIdent(prn);
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            Ident.WriteTo(writer);
            WriteBody(writer);
        }
        #endregion
    }

    /// <summary>
    /// Same layout and behaviour as GPSSVInfo, with IQZSSSVInfo as the extra interface.
    /// </summary>
    public class QZSSSVInfo : SVInfo<PRN>, IQZSSSVInfo
    {
        public QZSSSVInfo(PRN prn)
            : base(prn)
        {
        }

        public QZSSSVInfo(ISVInfo<PRN> info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override ISVInfo<PRN> CreateDefault()
        {
            return new QZSSSVInfo(DefaultIdent());
        }

        IQZSSSVInfo IRegularClass<IQZSSSVInfo>.CreateDefault()
        {
            return new QZSSSVInfo(DefaultIdent());
        }

        public override ISVInfo<PRN> Clone()
        {
            return new QZSSSVInfo(this);
        }

        IQZSSSVInfo IRegularClass<IQZSSSVInfo>.Clone()
        {
            return new QZSSSVInfo(this);
        }

        void IRegularClass<IQZSSSVInfo>.Copy(IQZSSSVInfo toCopy)
        {
            ISVInfo<PRN> info = (ISVInfo<PRN>)toCopy;
            this.Copy(info);
        }

        protected override PRN DefaultIdent()
        {
            return new PRN();
        }

        protected override void CopyIdent(ref PRN local, PRN external)
        {
            local = external;
        }
        #endregion

        #region IQZSSSVInfo implementation
        public PRN PRN
        {
            get { return Ident; }
        }

        public override string ToString()
        {
            return PRN.ToString();
        }

        public override int IdentSize
        {
            // One byte is counted for the PRN, as in the other PRN-based classes.
            get { return 1; }
        }

        public override bool ReadFrom(BinaryReader reader)
        {
            // A failed PRN read returns false before SetIdent, keeping the old identifier;
            // exceptions are not caught here.
            PRN prn = new PRN();
            if (!prn.ReadFrom(reader))
            {
                return false;
            }
            SetIdent(prn);
            return ReadBody(reader);
        }

        public override void WriteTo(BinaryWriter writer)
        {
            // Identifier first, then the shared body, matching ReadFrom.
            Ident.WriteTo(writer);
            WriteBody(writer);
        }
        #endregion
    }
}
