/*
 * Holds an ordered list of satellite entries and reads and writes it as a 16-bit entry count
 * followed by each entry's own serialized form. Subclasses supply the entry type in two ways:
 * Create builds entries for the AddSV overloads, and CreateDefaultSV gives a blank entry for
 * ReadFrom to fill. Decode and Encode wrap ReadFrom and WriteTo in reader and writer objects over
 * a Bytes buffer, using the PC byte order. The static Standard helpers produce a second layout in
 * which each entry is written without its identifier. IntSVInfoSet is the concrete set for int
 * identifiers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// GNSS satellite/signal information.
    /// </summary>
    public abstract class SVInfoSet<T> : IEnumerable<ISVInfo<T>>, IFlattenable, IRegularClass<SVInfoSet<T>>, System.ICloneable
    {
        /// <summary>
        /// Entries in insertion order; Add stores the given object, while Copy stores clones.
        /// </summary>
        private List<ISVInfo<T>> svs;

        public SVInfoSet()
        {
            svs = new List<ISVInfo<T>>();
        }

        public SVInfoSet(SVInfoSet<T> info)
        {
            svs = new List<ISVInfo<T>>();
            // Copy clones each entry of info, so the new set shares no entry objects with it.
            Copy(info);
        }

        #region IRegularClass implementation
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        public void SetToDefault()
        {
            svs.Clear();
        }

        public abstract SVInfoSet<T> CreateDefault();

        public abstract SVInfoSet<T> Clone();

        public void Copy(SVInfoSet<T> info)
        {
            // The list is cleared before the source is enumerated, so info must be a different set
            // from this one; copying a set into itself would end with it empty.
            svs.Clear();
            foreach (ISVInfo<T> i in info)
            {
                // Each entry is cast to IRegularClass<ISVInfo<T>> and cloned; an entry that does
                // not implement that interface makes the cast throw InvalidCastException.
                svs.Add(((IRegularClass<ISVInfo<T>>)i).Clone());
            }
        }
        #endregion

        public void Clear()
        {
            svs.Clear();
        }

        protected abstract SVInfo<T> Create(T ident);

        public void Add(ISVInfo<T> toAdd)
        {
            // Stores the reference itself without cloning, so later changes made through the
            // caller's reference show up in this set.
            svs.Add(toAdd);
        }

        public void AddSV(T ident, Angle elev, Angle azi, SVInfoFlags flags)
        {
            // Presence bits are stripped from the caller's flags so that they come only from the
            // setters below; for example, passing SVInfoFlags.SNR here leaves HasSNR false, and no
            // SNR value is serialized.
            flags &= ~(SVInfoFlags.Position | SVInfoFlags.SNR | SVInfoFlags.SNRL2);
            SVInfo<T> info = Create(ident);
            info.SetPosition(elev, azi);
            info.Flags |= flags;
            svs.Add(info);
        }

        public void AddSV(T ident, Angle elev, Angle azi, double snr, SVInfoFlags flags)
        {
            // Same masking: SNR is set by SetSNR, and SNRL2 stays clear because this overload
            // takes no L2 value.
            flags &= ~(SVInfoFlags.Position | SVInfoFlags.SNR | SVInfoFlags.SNRL2);
            SVInfo<T> info = Create(ident);
            info.SetPosition(elev, azi);
            info.SetSNR(snr);
            info.Flags |= flags;
            svs.Add(info);
        }

        public void AddSV(T ident, Angle elev, Angle azi, double snr, double snrL2, SVInfoFlags flags)
        {
            // All three presence bits come from the setter calls, never from the flags argument.
            flags &= ~(SVInfoFlags.Position | SVInfoFlags.SNR | SVInfoFlags.SNRL2);
            SVInfo<T> info = Create(ident);
            info.SetPosition(elev, azi);
            info.SetSNR(snr);
            info.SetSNR_L2(snrL2);
            info.Flags |= flags;
            svs.Add(info);
        }
        
        public int BytesRequired
        {
            get {
                // Two bytes for the Int16 count, plus each entry's full size including its
                // identifier; for example, two IntSVInfo entries with position and SNR need 2 + 2
                // × (4 + 4 + 8 + 4) = 42 bytes.
                int bytes = 2;
                foreach (ISVInfo<T> sv in svs)
                {
                    bytes += ((IFlattenable)sv).BytesRequired;
                }
                return bytes;
            }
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
        
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Existing entries are dropped first; if a later entry fails, the method returns
                // false with the entries read so far still in the list.
                svs.Clear();
                // A negative count makes the loop run zero times, giving an empty set and a true
                // result.
                int count = reader.ReadInt16();
                for (int i = 0; i < count; ++i)
                {
                    // A blank entry from the subclass is filled in place by its own ReadFrom,
                    // which reads both identifier and body.
                    ISVInfo<T> info = CreateDefaultSV();
                    if (!((IFlattenable)info).ReadFrom(reader))
                    {
                        return false;
                    }
                    else
                    {
                        svs.Add(info);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception from the reader, such as running out of data, becomes a false
                // result.
                return false;
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The count is narrowed to 16 bits, so this format holds at most 32767 entries; the
            // entries then follow in list order.
            writer.Write((short)NmrSV);
            foreach (ISVInfo<T> sv in svs)
            {
                ((IFlattenable)sv).WriteTo(writer);
            }
        }

        public abstract ISVInfo<T> CreateDefaultSV();

        public static int StandardBytesRequired(SVInfoSet<T> info)
        {
            // The standard layout omits identifiers: 2 bytes of count plus each entry's body only,
            // so the two IntSVInfo entries above need 2 + 2 × 16 = 34 bytes.
            int bytes = 2;
            foreach (ISVInfo<T> sv in info)
            {
                bytes += SVInfo<T>.StandardBytesRequired(sv);
            }
            return bytes;
        }

        public static void StandardWriteBody(SVInfoSet<T> info, BinaryWriter writer)
        {
            // Same count prefix as WriteTo, but bodies go through SVInfo<T>.StandardWriteBody,
            // which accepts any ISVInfo<T>, not only SVInfo<T> objects.
            writer.Write((short)info.NmrSV);
            foreach (ISVInfo<T> sv in info)
            {
                SVInfo<T>.StandardWriteBody(sv, writer);
            }
        }

        public int NmrSV
        {
            get { return svs.Count; }
        }

        public ISVInfo<T> GetSV(int i)
        {
            // The index must lie in 0 to NmrSV - 1; otherwise the List indexer throws
            // ArgumentOutOfRangeException.
            return svs[i];
        }

        public IEnumerator<ISVInfo<T>> GetEnumerator()
        {
            return svs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return svs.GetEnumerator();
        }
    }
    
    /// <summary>
    /// Concrete set whose entries are IntSVInfo objects with int identifiers.
    /// </summary>
    public class IntSVInfoSet : SVInfoSet<int>
    {
        public IntSVInfoSet()
        {
        }

        public IntSVInfoSet(IntSVInfoSet info)
            : base(info)
        {
        }

        #region IRegularClass implementation
        public override SVInfoSet<int> CreateDefault()
        {
            return new IntSVInfoSet();
        }

        public override SVInfoSet<int> Clone()
        {
            return new IntSVInfoSet(this);
        }
        #endregion

        protected override SVInfo<int> Create(int ident)
        {
            return new IntSVInfo(ident);
        }

        public override ISVInfo<int> CreateDefaultSV()
        {
            // Identifier 0 is a placeholder that IntSVInfo.ReadFrom overwrites with the value
            // read.
            return new IntSVInfo(0);
        }
    }
}
