/*
 * Holds one satellite set per system (GPS, GLONASS, an integer-numbered set exposed as Other,
 * Galileo, BeiDou and QZSS) and routes adds, clears, copies and binary encoding to each set in
 * turn. Both constructors allocate all six sets, so the instance methods never meet a null field.
 * WriteTo, ReadFrom, BytesRequired and the static Standard helpers all visit the sets in the order
 * GPS, GLONASS, Other, Galileo, BeiDou, QZSS. A change to that order must be made in all of them
 * together. The AddSV overloads choose their target sets by the identifier type: PRN, Slot or int.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using IXMETRA.IO;
using IXMETRA.GNSS;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// Represents a collection of visible srvice vehicles (SVs) along with their observed 
    /// elevations, azimuths and signal strengths.  The Constellation class is a concrete
    /// implementation of the IConstellation interface. <b><i>Constellation</i></b> supports
    /// both multiple constellations in addition to whole satellite numbers (SVNs) when 
    /// referring to SVs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class Constellation : IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        
        /// <summary>
        /// These six sets are only assigned in the constructors. The properties below return these
        /// same objects, so a caller who changes them changes this constellation.
        /// </summary>
        GPSSVInfoSet gps;
        GlonassSVInfoSet glonass;
        /// <summary>
        /// Declared as the generic SVInfoSet&lt;int&gt; and exposed as Other; the AddSV overloads
        /// that take a plain int add here.
        /// </summary>
        SVInfoSet<int> sbas;
        GalileoSVInfoSet galileo;
        BeidouSVInfoSet beidou;
        QZSSSVInfoSet qzss;
                                
        /// <summary>
        /// Constructs an empty constellation
        /// </summary>
        public Constellation ()
        {
            // Every set is allocated up front so that Clear, Copy and the serializers can call
            // into each one without null checks.
            gps = new GPSSVInfoSet();
            glonass = new GlonassSVInfoSet();
            sbas = new IntSVInfoSet();
            galileo = new GalileoSVInfoSet();
            beidou = new BeidouSVInfoSet();
            qzss = new QZSSSVInfoSet();
        }

        /// <summary>
        /// Constructs a copy of the supplied constellation
        /// </summary>
        public Constellation(IConstellation constellation)
        {
            // The sets must exist before Copy runs, because Copy only fills existing sets and
            // never allocates them.
            gps = new GPSSVInfoSet();
            glonass = new GlonassSVInfoSet();
            sbas = new IntSVInfoSet();
            galileo = new GalileoSVInfoSet();
            beidou = new BeidouSVInfoSet();
            qzss = new QZSSSVInfoSet();

            Copy(constellation);
        }

        /// <summary>
        /// Supports <see cref="IRegularClass{IConstellation}.CreateDefault"/>
        /// </summary>
        /// <returns> Returns a default empty <see cref="IConstellation"/></returns>
        public IConstellation CreateDefault()
        {
            return new Constellation();
        }

        /// <summary>
        /// Creates a copy of this constellation.
        /// </summary>
        /// <returns> Returns a copy as an <see cref="IConstellation"/></returns>
        public IConstellation Clone()
        {
            // The copy constructor builds fresh sets and fills them through Copy, so the clone
            // does not share set objects with this instance.
            return new Constellation(this);
        }

        /// <summary>
        /// Creates a copy of this constellation.
        /// </summary>
        /// <returns> Returns a copy of this constellation</returns>
        Object ICloneable.Clone()
        {
            // Explicit ICloneable implementation that forwards to the typed Clone, so both paths
            // produce the same kind of copy.
            return Clone();
        }

        /// <summary>
        /// <see cref="IRegularClass{IConstellation}.SetToDefault"/>
        /// </summary>
        public void SetToDefault()
        {
            // The default state here is simply every set cleared.
            Clear();
        }

        /// <summary>
        /// Copies set by set through the interface. A null set in the source skips that system, so
        /// whatever this constellation already held for it stays in place. For example, copying a
        /// source whose Galileo is null keeps the existing Galileo entries. A null argument throws
        /// NullReferenceException on the first property access.
        /// </summary>
        public void Copy(IConstellation constellation)
        {
            if (constellation.GPS != null)
                gps.Copy( constellation.GPS );

            if (constellation.Glonass != null )
                glonass.Copy( constellation.Glonass );

            if ( constellation.Other != null )
                sbas.Copy( constellation.Other );

            if ( constellation.Galileo != null )
                galileo.Copy( constellation.Galileo );
            
            if ( constellation.Beidou != null )
                beidou.Copy( constellation.Beidou );

            if ( constellation.QZSS != null )
                qzss.Copy( constellation.QZSS );
        }

        /// <summary>
        /// <see cref="IFlattenable.BytesRequired"/>
        /// </summary>
        public int BytesRequired
        {
            get
            {
                // Sum of the six sets' own sizes. For example, sets needing 10, 0, 0, 4, 0 and 0
                // bytes give 14. Encode presets its buffer capacity from this value.
                return 
                    gps.BytesRequired +
                    glonass.BytesRequired +
                    sbas.BytesRequired +
                    galileo.BytesRequired +
                    beidou.BytesRequired +
                    qzss.BytesRequired;
            }
        }

        /// <summary>
        /// <see cref="IFlattenable.Decode"/>
        /// </summary>
        /// <param name="bytes"> A <see cref="IXMETRA.IO.Bytes"/> object.</param>
        public bool Decode( Bytes bytes )
        {
            // Bytes are read in ByteOrder.PC, the same order Encode writes with; mixing orders
            // would misread multi-byte fields.
            Stream m = new BytesReader(bytes);
            OrderedBinaryReader s = new OrderedBinaryReader(m, ByteOrder.PC);
            return ReadFrom(s);  
        }

        /// <summary>
        /// <see cref="IFlattenable.Encode"/>
        /// </summary>
        /// <returns> A <see cref="IXMETRA.IO.Bytes"/> object.</returns>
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
        /// <see cref="IFlattenable.ReadFrom"/>
        /// </summary>
        /// <param name="reader"> A <see cref="System.IO.BinaryReader"/> object.</param>
        public bool ReadFrom(BinaryReader reader)
        {
            // Reading stops at the first set that reports failure and returns false, and the sets
            // after it are not read. The sets before it have already consumed their part of the
            // stream, so a false result can leave this constellation partly updated.
            if (!gps.ReadFrom(reader))
                return false;
            if (!glonass.ReadFrom(reader))
                return false;
            if (!sbas.ReadFrom(reader))
                return false;
            if (!galileo.ReadFrom(reader))
                return false;
            if (!beidou.ReadFrom(reader))
                return false;
            if (!qzss.ReadFrom(reader))
                return false;

            return true;
        }

        /// <summary>
        /// <see cref="IFlattenable.WriteTo"/>
        /// </summary>
        /// <param name="writer"> A <see cref="System.IO.BinaryWriter"/> object.</param>
        public void WriteTo( BinaryWriter writer )
        {
            // Each set writes its satellites with their identities, as ReadFrom and BytesRequired
            // expect, in the order ReadFrom reads them.
            gps.WriteTo(writer);
            glonass.WriteTo(writer);
            sbas.WriteTo(writer);
            galileo.WriteTo(writer);
            beidou.WriteTo(writer);
            qzss.WriteTo(writer);
        }

        /// <summary>
        /// Static counterpart to BytesRequired that works on any IConstellation through its
        /// interface properties. Other is sized by the generic SVInfoSet&lt;int&gt; helper.
        /// </summary>
        public static int StandardBytesRequired( IConstellation constel )
        {
            int bytes = 0;

            bytes += GPSSVInfoSet.StandardBytesRequired(constel.GPS);
            bytes += GlonassSVInfoSet.StandardBytesRequired(constel.Glonass);
            bytes += SVInfoSet<int>.StandardBytesRequired(constel.Other );
            bytes += GalileoSVInfoSet.StandardBytesRequired(constel.Galileo);
            bytes += BeidouSVInfoSet.StandardBytesRequired(constel.Beidou);
            bytes += QZSSSVInfoSet.StandardBytesRequired(constel.QZSS);

            return bytes;
        }

        /// <summary>
        /// Visits the sets in the same order as StandardBytesRequired and WriteTo.
        /// </summary>
        public static void StandardWriteBody( IConstellation constel, BinaryWriter writer )
        {
            GPSSVInfoSet.StandardWriteBody( constel.GPS, writer );
            GlonassSVInfoSet.StandardWriteBody( constel.Glonass, writer );
            SVInfoSet<int>.StandardWriteBody( constel.Other, writer );
            GalileoSVInfoSet.StandardWriteBody( constel.Galileo, writer );
            BeidouSVInfoSet.StandardWriteBody( constel.Beidou, writer );
            QZSSSVInfoSet.StandardWriteBody( constel.QZSS, writer );
        }

        /// <summary>
        /// <see cref="IConstellation.Clear"/>
        /// </summary>
        public void Clear()
        {
            gps.Clear();
            glonass.Clear();
            sbas.Clear();
            galileo.Clear();
            beidou.Clear();
            qzss.Clear();
        }

        /// <summary>
        /// The same PRN is handed to the GPS, Galileo, BeiDou and QZSS sets alike, and each set's
        /// own AddSV decides what to do with it. PRN adds never touch the GLONASS or Other sets.
        /// </summary>
        public void AddSV(PRN prn, Angle elev, Angle azi, SVInfoFlags flags)
        {
            gps.AddSV(prn, elev, azi, flags);
            galileo.AddSV(prn, elev, azi, flags);
            beidou.AddSV(prn, elev, azi, flags);
            qzss.AddSV(prn, elev, azi, flags);
        }

        public void AddSV(PRN prn, Angle elev, Angle azi, double snr, 
            SVInfoFlags flags)
        {
            gps.AddSV(prn, elev, azi, snr, flags);
            galileo.AddSV(prn, elev, azi, snr, flags);
            beidou.AddSV(prn, elev, azi, snr, flags);
            qzss.AddSV(prn, elev, azi, snr, flags);
        }
        
        /// <summary>
        /// snr_l2 is passed to each set as a second signal-strength value alongside snr, with the
        /// same fan-out as the other PRN overloads.
        /// </summary>
        public void AddSV(PRN prn, Angle elev, Angle azi, double snr,
            double snr_l2, SVInfoFlags flags)
        {
            gps.AddSV(prn, elev, azi, snr, snr_l2, flags);
            galileo.AddSV(prn, elev, azi, snr, snr_l2, flags);
            beidou.AddSV(prn, elev, azi, snr, snr_l2, flags);
            qzss.AddSV(prn, elev, azi, snr, snr_l2, flags);
        }

        /// <summary>
        /// Slot-identified satellites go only to the GLONASS set.
        /// </summary>
        public void AddSV(Slot slot, Angle elev, Angle azi, SVInfoFlags flags)
        {
            glonass.AddSV(slot, elev, azi, flags);
        }

        public void AddSV(Slot slot, Angle elev, Angle azi, double snr,
            SVInfoFlags flags)
        {
            glonass.AddSV(slot, elev, azi, snr, flags);
        }

        public void AddSV(Slot slot, Angle elev, Angle azi, double snr,
            double snr_l2, SVInfoFlags flags)
        {
            glonass.AddSV(slot, elev, azi, snr, snr_l2, flags);
        }

        /// <summary>
        /// Plain integer identifiers go only to the Other set.
        /// </summary>
        public void AddSV(int sv, Angle elev, Angle azi, SVInfoFlags flags)
        {
            sbas.AddSV(sv, elev, azi, flags);
        }

        public void AddSV(int sv, Angle elev, Angle azi, double snr,
            SVInfoFlags flags)
        {
            sbas.AddSV(sv, elev, azi, snr, flags);
        }

        public void AddSV(int sv, Angle elev, Angle azi, double snr,
            double snr_l2, SVInfoFlags flags)
        {
            sbas.AddSV(sv, elev, azi, snr, snr_l2, flags);
        }

        public IGPSSVInfoSet GPS
        {
            get {return gps;}
        }

        public IGlonassSVInfoSet Glonass
        {
            get { return glonass; }
        }

        /// <summary>
        /// Unlike the other set properties, this returns the concrete generic set type rather than
        /// an interface.
        /// </summary>
        public SVInfoSet<int> Other
        {
            get { return sbas; }
        }

        public IGalileoSVInfoSet Galileo
        {
            get { return galileo; }
        }
        public IBeidouSVInfoSet Beidou
        {
            get { return beidou; }
        }
        public IQZSSSVInfoSet QZSS
        {
            get { return qzss; }
        }
    }
}
