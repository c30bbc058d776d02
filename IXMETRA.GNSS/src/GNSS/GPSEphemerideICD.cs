/*
 * Holds one satellite's ephemeris and clock terms as the raw integers carried in the navigation
 * message, before any scale factor is applied. It also holds optional status values whose presence
 * is tracked in a private bitmask. Each optional setter stores its value and sets its own bit in
 * flags, and the matching Has... property reads that bit back, so a default instance reports no
 * optional data. Equality runs through IsTheSameAs, which needs an exact match of every required
 * field and then passes the optional ones to HasEquivalentStatus.
 */
using IXMETRA;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// Raw ephemeris data 
    /// </summary>
    public struct GPSEphemerideICD
    {
        // Required 
        public  byte  IODE;
        /// <summary>
        /// The fields from Crs to Af0 stay unscaled; the ICDDefinition entries of the same names
        /// give each one's bit position, width and power-of-two scale.
        /// </summary>
        public  short Crs;
        public  short DeltaN;
        public  int   M0;
        public  short Cuc;
        public  uint  E;
        public  short Cus;
        public  uint  RootA;
        public  ushort ToE;
        public  short Cic;
        public  int   Omega0;
        public  short Cis;
        public  int   I0;
        public  short Crc;
        public  int   Omega;
        public  int   OmegaDot;
        public  short IDot;
        public  ushort IODC;
        public  sbyte  Tgd;
        public  ushort ToC;
        public  sbyte  Af2;
        public  short  Af1;
        public  int    Af0;

        // Additional optional data
        private byte flags;

        /// <summary>
        /// Bits in flags are 0x01 URA, 0x02 Health, 0x04 FitInterval, 0x08 L2Codes, 0x10
        /// HasL2PData, 0x20 ASFlag and 0x40 AlertFlag. HasEquivalentStatus reads a backing field
        /// below only while its bit is set on both sides.
        /// </summary>
        private byte ura;

        private byte health;

        private byte fitInterval;

        private byte l2Codes;

        private bool hasL2PData;

        private int  asFlag;

        private int  alertFlag;

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // obj must be a boxed GPSEphemerideICD, because the unboxing cast throws for null or
            // any other type instead of returning false.
            return this.IsTheSameAs((GPSEphemerideICD) obj);
        }

        public static bool operator==(GPSEphemerideICD one, GPSEphemerideICD two)
        {
            return one.IsTheSameAs(two);
        }

        public static bool operator!=(GPSEphemerideICD one, GPSEphemerideICD two)
        {
            return !one.IsTheSameAs(two);
        }

        /// <summary>
        /// Checks the required fields in declaration order and returns false at the first
        /// difference. Only when all of them match does the result depend on the optional status
        /// values.
        /// </summary>
        public bool IsTheSameAs(GPSEphemerideICD icd)
        {
            if (IODE != icd.IODE)
            {
               return false;
            }
                 
            if (Crs != icd.Crs)
            {
               return false;
            }

            if (DeltaN != icd.DeltaN)
            {
               return false;
            }

            if (M0 != icd.M0)
            {
               return false;
            }
                 
            if (Cuc != icd.Cuc)
            {
               return false;
            }

            if (E != icd.E)
            {
               return false;
            }

            if (Cus != icd.Cus)
            {
               return false;
            }
                 
            if (RootA != icd.RootA)
            {
               return false;
            }
                 
            if (ToE != icd.ToE)
            {
               return false;
            }
                 
            if (Cic != icd.Cic)
            {
               return false;
            }
                 
            if (Omega0 != icd.Omega0)
            {
               return false;
            }
                 
            if (Cis != icd.Cis)
            {
               return false;
            }
                 
            if (I0 != icd.I0)
            {
               return false;
            }
                 
            if (Crc != icd.Crc)
            {
               return false;
            }
                 
            if (Omega != icd.Omega)
            {
               return false;
            }
                 
            if (OmegaDot != icd.OmegaDot)
            {
               return false;
            }
                 
            if (IDot != icd.IDot)
            {
               return false;
            }
                 
            if (IODC != icd.IODC)
            {
               return false;
            }
                 
            if (Tgd != icd.Tgd)
            {
               return false;
            }
                 
            if (ToC != icd.ToC)
            {
               return false;
            }
                 
            if (Af2 != icd.Af2)
            {
               return false;
            }
                 
            if (Af1 != icd.Af1)
            {
               return false;
            }
                 
            if (Af0 != icd.Af0)
            {
               return false;
            }

            // Optional values are compared leniently, so a value present on only one side does not
            // count as a difference.
            return this.HasEquivalentStatus(icd);
        }
       
        /// <summary>
        /// Clearing flags is enough to mark every optional value as absent. The backing fields keep
        /// their old contents but are no longer compared.
        /// </summary>
        private void ResetStatus()
        {
            flags = 0x00;
        }

        /// <summary>
        /// Each presence test reads one bit of flags and tells whether a value was ever assigned,
        /// not whether it is non-zero.
        /// </summary>
        public bool HasURA
        {
           get
           {
               return (flags & 0x01) == 0x01;
           }
        }

        public  bool HasHealth
        {
           get
           {
               return (flags & 0x02) == 0x02;
           }
        }   

        public bool HasFitInterval
        {
           get
           {
               return (flags & 0x04) == 0x04;
           }
        }

        public bool HasL2Codes
        {
           get
           {
               return (flags & 0x08) == 0x08;
           }
        }

        /// <summary>
        /// This is presence bit 0x10 for the HasL2PData value property below, not the value itself.
        /// </summary>
        public bool HasHasL2PData
        {
           get
           {
               return (flags & 0x10) == 0x10;
           }
        }

        public bool HasASFlag
        {
           get
           {
               return (flags & 0x20) == 0x20;
           }
        }

        public bool HasAlertFlag
        {
           get
           {
               return (flags & 0x40) == 0x40;
           }
        }

        /// <summary>
        /// Every setter sets its presence bit, even when the value is zero or unchanged, and only
        /// ResetStatus clears bits.
        /// </summary>
        public  byte URA
        {
           get
           {
               return ura;
           }

           set
           {
               ura = value;
               flags |= 0x01;
           }
        }

        public  byte Health
        {
           get
           {
               return health;
           }

           set
           {
               health = value;
               flags |= 0x02;
           }
        }   

        public byte FitInterval
        {
           get
           {
               return fitInterval;
           }

           set
           {
               fitInterval = value;
               flags |= 0x04;
           }
        }

        public byte L2Codes
        {
           get
           {
               return l2Codes;
           }

           set
           {
               l2Codes = value;
               flags |= 0x08;
           }
        }

        /// <summary>
        /// This bool may be false while its presence bit is set, so HasHasL2PData, not this
        /// property, tells whether it was supplied.
        /// </summary>
        public bool HasL2PData
        {
           get
           {
               return hasL2PData;
           }

           set
           {
               hasL2PData = value;
               flags |= 0x10;
           }
        }

        public  int ASFlag
        {
           get
           {
               return asFlag;
           }

           set
           {
               asFlag = value;
               flags |= 0x20;
           }
        }

        public int AlertFlag
        {
           get
           {
               return alertFlag;
           }

           set
           {
               alertFlag = value;
               flags |= 0x40;
           }
        }

        /// <summary>
        /// An optional value counts as a difference only when both sides have its bit set and the
        /// values disagree; if either side lacks it, that check is skipped. For example, A with URA
        /// 3 and B with no URA pass the URA check, while A with URA 3 and B with URA 4 return
        /// false.
        /// </summary>
        public bool HasEquivalentStatus(GPSEphemerideICD icd)
        {
            if (HasURA && icd.HasURA && ura != icd.ura)
            {
               return false;
            }
            if (HasHealth && icd.HasHealth && health != icd.health)
            {
               return false;
            }
            if (HasFitInterval && icd.HasFitInterval && fitInterval != icd.fitInterval)
            {
               return false;
            }
            if (HasL2Codes && icd.HasL2Codes && l2Codes != icd.l2Codes)
            {
               return false;
            }
            if (HasHasL2PData && icd.HasHasL2PData && hasL2PData != icd.hasL2PData)
            {
               return false;
            }
            if (HasASFlag && icd.HasASFlag && asFlag != icd.asFlag)
            {
               return false;
            }
            if (HasAlertFlag && icd.HasAlertFlag && alertFlag != icd.alertFlag)
            {
               return false;
            }
            return true;
        }
    }
}
