/*
 * Wraps a GPS satellite number in a single byte, where 1 to 32 are valid and 0 means Null. The
 * constructor and the Value setter map 0 to 32 and anything outside 0..32 to Null. ReadFrom works
 * differently: it keeps a 0 byte as Null and turns values above 32 into Null. Equality, ordering
 * and the IComparable and IEquatable members all go through Compare, the byte difference. A static
 * list built once holds every valid number in ascending order for enumeration through All.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IXMETRA.IO;



namespace IXMETRA.GNSS
{
    // Want things in here as efficient as possible .... they are very chunky lumps otherwise

    /// <summary>
    /// Simple Struct encapsulating up to 32
    /// </summary>
    public struct PRN : IComparable<PRN>, IEquatable<PRN>
    {
        /// <summary>
        /// Bounds used by Set, the static constructor and ReadFrom.
        /// </summary>
        private static int Min = 1;
        private static int Max = 32;

        /// <summary>
        /// The default struct, with prn 0; note that new PRN(0) is PRN 32, not Null.
        /// </summary>
        public static PRN Null = new PRN();
        private static List<PRN> allPRNS = new List<PRN>();
        private byte prn;

        /// <summary>
        /// Static field initialisers run before this body, so allPRNS already exists and Min and
        /// Max are set when each new PRN(i) calls Set.
        /// </summary>
        static PRN()
        {
            for (int i = Min; i <= Max; i++)
            {
                allPRNS.Add(new PRN(i));
            }
        }

        /// <summary>
        /// A struct constructor must assign every field before it calls an instance method, so prn
        /// is zeroed before Set.
        /// </summary>
        public PRN(int _prn)
        {
            prn = 0;
            Set(_prn);
        }

        #region Operators

        public static bool operator ==(PRN prn, PRN prn2)
        {
            return prn.Compare(prn2) == 0;
        }
        public static bool operator !=(PRN prn, PRN prn2)
        {
            return !(prn == prn2);
        }

        public static bool operator <=(PRN prn, PRN prn2)
        {
            return prn.Compare(prn2) <= 0;
        }
        public static bool operator <(PRN prn, PRN prn2)
        {
            return prn.Compare(prn2) < 0;
        }

        public static bool operator >=(PRN prn, PRN prn2)
        {
            return prn.Compare(prn2) >= 0;
        }
        public static bool operator >(PRN prn, PRN prn2)
        {
            return prn.Compare(prn2) > 0;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Allow this svid to be used as keys in Hash Sets
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the struct's field content, so PRNs that compare equal hash alike.
            return base.GetHashCode();
        }
        /// <summary>
        /// Test for other object type not scoped in the C# grammar (without using reflection)
        /// </summary>
        public override bool Equals(object obj)
        {
            // The cast unboxes, so obj must be a boxed PRN; any other type throws
            // InvalidCastException instead of returning false.
            return Compare((PRN)obj) == 0;
        }
        #endregion

        /// <summary>
        /// Ranges from -32 to 32: PRN 3 against PRN 7 gives -4, and Null (0) sorts before every
        /// valid number.
        /// </summary>
        public int Compare(PRN toCompare)
        {
            return prn - toCompare.prn;
        }
        #region IComparable<PRN> Members
        int IComparable<PRN>.CompareTo(PRN test)
        {
            return Compare(test);
        }
        #endregion

        #region IEquatable<PRN> Members
        bool IEquatable<PRN>.Equals(PRN test)
        {
            return Compare(test) == 0;
        }
        #endregion

        private void Reset()
        {
            prn = 0;
        }
        /// <summary>
        /// 0 becomes 32 (new PRN(0).Value is 32), 1..32 are stored as given, and anything else,
        /// such as 33 or -1, becomes Null.
        /// </summary>
        private void Set(int _prn)
        {
            if (_prn == 0)
            {
                prn = 32;
            }
            else if (_prn >= Min && _prn <= Max)
            {
                prn = (byte)_prn;
            }
            else
            {
                prn = 0;
            }
        }
        /// <summary>
        /// Keeps the low five bits and reads 0 as 32: 0x23 gives 3 and 0x20 gives 32.
        /// </summary>
        private void SetFrom5Bit(int _prn)
        {
            int masked = (_prn & 0x1f);
            prn = (byte)((masked == 0) ? 32 : masked);
        }
        public int Value
        {
            get { return prn; }
            set { Set(value); }
        }
        public bool IsNull
        {
            get { return prn == 0; }
        }

        public bool IsValid
        {
            get { return prn != 0; }
        }
        /// <summary>
        /// Inverse of the five-bit mapping: 32 becomes 0 and other values are unchanged. Null also
        /// gives 0, so FiveBit cannot tell Null from 32.
        /// </summary>
        public int FiveBit
        {
            get
            {
                return ((prn == 32) ? 0 : prn);
            }
        }
        public static IEnumerable<PRN> All
        {
            get { return allPRNS; }
        }

        /// <summary>
        /// Unlike Set, a raw 0 stays Null, and bytes 33 to 255 become Null. If the read throws, for
        /// example at end of stream, the method returns false and leaves the value unchanged.
        /// </summary>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                prn = reader.ReadByte();
                if (prn > Max)
                    Reset();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the raw byte, so ReadFrom restores the same value, including Null.
        /// </summary>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            writer.Write(prn);
        }

        public override string ToString()
        {
            return Print();
        }

        /// <summary>
        /// Two digits with zero padding: 3 prints "03" and Null prints "00".
        /// </summary>
        public string Print()
        {
            return string.Format("{0:00}", prn);
        }
    }
}
