/*
 * Provides a fixed set of GPS frequency values, namely a Null one plus CA, L1 and L2, as static
 * instances created once, since both constructors are private. Each valid instance wraps its own
 * copy of a nested Description holding an ident, a name, the frequency in hertz and a wavelength
 * worked out from the speed of light at construction. Equality, hashing and ordering all rest on
 * the ident. The Null instance has no Description, is equal only to itself and sorts before every
 * valid frequency. == keeps a null reference apart from the Null instance, while the ordering
 * operators treat the two alike.
 */
using IXMETRA.IO;



namespace IXMETRA.GNSS
{
    /// <summary>
    /// Enumeration for some obscure GPS Frequencies 
    /// </summary>
    public class GPSFreqy
    {
        public const double Gamma = 1.6469444444444445;				// 1.6469444444
        public const double GammaDivisor = -1.54572778016316;					// to convert Gamma difference to metres (via freqys in use)

        /// <summary>
        /// == and != go through IsTheSameAs, so comparing against a null reference is allowed and
        /// touches no member.
        /// </summary>
        public static bool operator ==(GPSFreqy f1, GPSFreqy f2)
        {
            return IsTheSameAs(f1, f2);
        }
        public static bool operator !=(GPSFreqy f1, GPSFreqy f2)
        {
            return !IsTheSameAs(f1, f2);
        }

        public static bool operator <=(GPSFreqy f1, GPSFreqy f2)
        {
            return Order(f1, f2) <= 0;
        }

        public static bool operator <(GPSFreqy f1, GPSFreqy f2)
        {
            return Order(f1, f2) < 0;
        }

        public static bool operator >=(GPSFreqy f1, GPSFreqy f2)
        {
            return Order(f1, f2) >= 0;
        }

        public static bool operator >(GPSFreqy f1, GPSFreqy f2)
        {
            return Order(f1, f2) > 0;
        }

        /// <summary>
        /// A null reference and the Null instance sort first and compare equal to each other. With
        /// one of them on the left the result is 0 - 1 = -1, and on the right it is +1. Only two
        /// valid values reach Compare, which subtracts idents: CA (1) against L2 (3) gives -2.
        /// </summary>
        private static int Order(GPSFreqy f1, GPSFreqy f2)
        {
            bool n1 = ReferenceEquals(f1, null) || f1.IsNull;
            bool n2 = ReferenceEquals(f2, null) || f2.IsNull;
            if (n1 || n2)
                return (n1 ? 0 : 1) - (n2 ? 0 : 1);
            return f1.Compare(f2);
        }


        /// <summary>
        /// The checks run in this order: identity, then a null reference on either side (never
        /// equal, not even to the Null instance), then Null instances (equal only to each other),
        /// and last the idents. Only the last step reads a Description.
        /// </summary>
        private static bool IsTheSameAs(GPSFreqy freqy1, GPSFreqy freqy2)
        {
            if (ReferenceEquals(freqy1, freqy2))
                return true;

            if (ReferenceEquals(freqy1, null) || ReferenceEquals(freqy2, null))
                return false;

            if (freqy1.IsNull || freqy2.IsNull) 
                return freqy1.IsNull == freqy2.IsNull;

            return freqy1.Ident == freqy2.Ident;
        }

        /// <summary>
        /// Fixed properties of one frequency; the static CA, L1 and L2 values are the templates
        /// that the GPSFreqy singletons copy.
        /// </summary>
        public class Description
        {
            /// <summary>
            /// Must stay declared above CA, L1 and L2, because static fields initialise in textual
            /// order and those constructors divide by it. It is read only at construction, so
            /// changing it later leaves existing wavelengths as they were.
            /// </summary>
            public static double LightSpeed = 299792458.0;

            /// <summary>
            /// CA and L1 have the same hertz but different idents, so they never compare equal.
            /// </summary>
            public static Description CA = new Description(1, "CA", 1575.42e+06);
            public static Description L1 = new Description(2, "L1", 1575.42e+06);
            public static Description L2 = new Description(3, "L2", 1227.60e+06);
            
            public int ident; 
            public string name; 
            public double hertz;
            public double wavelength;

            public Description(int _ident, string _name, double _hertz)
            {
                ident = _ident;
                name = _name;
                hertz = _hertz;
                // For L1, 299792458 / 1575.42e6 gives about 0.1903 m; for L2, 299792458 /
                // 1227.60e6 gives about 0.2442 m.
                wavelength = (GPSFreqy.Description.LightSpeed / hertz);
            }
            public Description(Description desc)
            {
                Copy(desc);
            }
            public void Copy(Description desc)
            {
                ident = desc.ident;
                name = desc.name;
                hertz = desc.hertz;
                wavelength = desc.wavelength;
            }
            /// <summary>
            /// Both operands are dereferenced, so a null reference on either side throws
            /// NullReferenceException rather than giving false.
            /// </summary>
            public static bool operator ==(Description desc1, Description desc2)
            {
                return desc1.ident == desc2.ident;
            }
            public static bool operator !=(Description desc1, Description desc2)
            {
                return desc1.ident != desc2.ident;
            }


            private static bool IsTheSameAs(Description desc1, Description desc2)
            {
                if (ReferenceEquals(desc1, desc2))
                    return true;

                if (ReferenceEquals(desc1, null) || ReferenceEquals(desc2, null))
                    return false;

                return desc1.ident == desc2.ident;
            }

            /// <summary>
            /// Matches only objects of exactly the same runtime type, then compares idents, which
            /// agrees with GetHashCode returning the ident.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj.GetType() != GetType())
                    return false;

                Description desc = obj as Description;
                return desc.ident == ident;
            }

            public override int GetHashCode()
            {
                return ident;
            }

        }



        /// <summary>
        /// Because the constructors are private, these four are the only GPSFreqy objects; callers
        /// reach them through Null, CA, L1 and L2.
        /// </summary>
        private static GPSFreqy nothing = new GPSFreqy();
        private static GPSFreqy ca = new GPSFreqy(Description.CA);
        private static GPSFreqy l1 = new GPSFreqy(Description.L1);
        private static GPSFreqy l2 = new GPSFreqy(Description.L2);

        private GPSFreqy()
        {
            desc = null;
        }
        /// <summary>
        /// Each singleton gets its own copy, so later writes to the public fields of Description.CA
        /// and the others do not reach it.
        /// </summary>
        private GPSFreqy(Description _desc)
        {
            desc = new Description(_desc);
        }
        private Description desc;
        // Inherited
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;

            if (ReferenceEquals(obj, null) || ReferenceEquals(this, null))
                return false;

            // Requires the exact type GPSFreqy, not a derived one.
            if (obj.GetType() != typeof(GPSFreqy))
                return false;

            GPSFreqy other = obj as GPSFreqy;
            return IsTheSameAs(this, other);
        }
        /// <summary>
        /// Null hashes to 0 and the valid values hash to their idents 1 to 3, so equal values
        /// always share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return IsNull ? 0 : Ident;
        }

        /// <summary>
        /// Reads Ident on both sides, so both must be valid; the ordering operators screen out Null
        /// through Order first.
        /// </summary>
        public int Compare(GPSFreqy freqy)
        {
            return Ident - freqy.Ident;
        }
        
        // Ways to examine a freqy
        public bool IsNull
        {
            get { return ReferenceEquals(desc, null); }
        }
        public bool IsValid
        {
            get { return !ReferenceEquals(desc, null); }
        }

        /// <summary>
        /// Ident, Name, Freq and WaveLength read desc directly and throw NullReferenceException on
        /// the Null instance, so check IsValid first.
        /// </summary>
        public int Ident
        {
            get { return desc.ident; }
        }
        
        public string Name
        {
            get { return desc.name; }
        }
        public double Freq
        {
            get { return desc.hertz; }
        }
        public double WaveLength
        {
            get { return desc.wavelength; }
        }

        public static GPSFreqy Null
        {
            get { return nothing; }
        }
        public static GPSFreqy CA
        {
            get { return ca; }
        }
        public static GPSFreqy L1
        {
            get { return l1; }
        }
        public static GPSFreqy L2
        {
            get { return l2; }
        }
    }
}
