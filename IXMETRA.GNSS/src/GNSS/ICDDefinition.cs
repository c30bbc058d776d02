/*
 * Describes where one navigation-message field sits (subframe, word, start bit, width in bits and
 * signedness) and how its raw integer becomes a physical value through a power-of-two scale
 * factor. The constructor derives that scale factor, the number of decimal places needed to show
 * one scaled step, and a display format with a unit suffix; the properties only return what was
 * stored. A static table of instances, one for each required field of GPSEphemerideICD, is created
 * during type initialization.
 */
using System;

using IXMETRA;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// ICDDefinition describes a block of bits with a prefix, scale factor and unit
    /// </summary>
    public class ICDDefinition
    {
        private string       name;
        private int          power;
        private double       sf;
        private int          dp;
        private string       format;
        private ICDUnits     units;
        private int          subFrame;
        private int          word;
        private int          startBit;
        private int          width;
        private bool         signed;

        public ICDDefinition(string _name,int _subFrame,int _word,int _startBit,int _width,bool _signed,int _power,ICDUnits _units)
        {
            name     = _name;
            power    = _power;
            units    = _units;
            subFrame = _subFrame;
            word     = _word;
            startBit = _startBit;
            width    = _width;
            signed   = _signed;

            // sf is 2 to the power given, so negative powers give fractions; for example, power -5
            // gives 0.03125.
            sf = Math.Pow(2.0,power);

            // Compute the decimal places needed to accomodate the scale factor
            if (sf > 1.0)
            {
               // Scale factors above 1 come from positive powers, such as ToE's 4 giving sf 16,
               // and produce whole numbers, so no decimals are needed.
               dp = 0;
            }
            else
            {
               // Decimal places are the ceiling of |log10(sf)|, which is enough to show one raw
               // step. Power -5 gives log10(0.03125), about -1.51, and so 2 places; power -31
               // gives about -9.33 and so 10. Power 0 gives sf 1.0, which is not above 1.0, so it
               // lands here with log10 of 0 and dp 0.
               dp = (int) Math.Ceiling(Math.Abs(Math.Log10(sf)));
            }

            // Format string built with <dp> decimal places followed by the unit
            format = Utility.CreateFormatString(0,0,dp);

            // Only the listed units append a suffix. SemiCircle, Radian and DimensionLess reach
            // the default case and keep the bare number format.
            switch (units)
            {
               case ICDUnits.Metres :
                    format += "m";
                    break;

               case ICDUnits.Seconds:
                    format += "s";
                     break;

               case ICDUnits.SecondsPerSecond:
                    format += "s/s";
                    break;

               case ICDUnits.SecondsPerSqSeconds:
                    format += "s/s2";
                    break;

               // MetresRoot uses the same plain metre suffix as Metres.
               case ICDUnits.MetresRoot:
                    format += "m";       
                    break;

               default:
                    break;
            }
        }

        public string          Name
        {
           get
           {
               return name;
           }
        }

        public int             Power
        {
           get
           {
               return power;
           }
        }

        public double          SF
        {
           get
           {
               return sf;
           }
        }

        public int             DP
        {
           get
           {
               return dp;
           }
        }

        public string          Format
        {
           get
           {
               return format;
           }
        }

        public ICDUnits        Units
        {
           get
           {
               return units;
           }
        }

        public int             SubFrame
        {
           get
           {
               return subFrame;
           }
        }

        public int             Word
        {
           get
           {
               return word;
           }
        }

        public int             Width
        {
           get
           {
               return width;
           }
        }

        public bool            Signed
        {
           get
           {
               return signed;
           }
        }

        /// <summary>
        /// The arguments are name, subframe, word, start bit, width, signed, power and units. IODE
        /// is an 8-bit unsigned value with power 0, so sf is 1 and there are no decimals.
        /// </summary>
        public static ICDDefinition IODE   = new ICDDefinition("IODE",2, 3,61,8,false,0,ICDUnits.DimensionLess);
        public static ICDDefinition Crs    = new ICDDefinition("CRS",2,  3,69,16,true,-5,ICDUnits.Metres);
        public static ICDDefinition DeltaN = new ICDDefinition("DeltaN",2,  4, 91,16,true,-43,ICDUnits.SemiCircle);
        public static ICDDefinition M0     = new ICDDefinition("M0",2,  4,107,32,true,-31,ICDUnits.SemiCircle);
        public static ICDDefinition Cuc    = new ICDDefinition("Cuc",2,  6,151,16,true,-29,ICDUnits.Radian);
        public static ICDDefinition E      = new ICDDefinition("E",2,  6,167,32,false,-33,ICDUnits.DimensionLess);
        public static ICDDefinition Cus    = new ICDDefinition("Cus",2,  8,211,16,true,-29,ICDUnits.Radian);
        public static ICDDefinition RootA  = new ICDDefinition("RootA",2,  8,227,32,false,-19,ICDUnits.MetresRoot);
        public static ICDDefinition ToE    = new ICDDefinition("Toe",2, 10,271,16,false,4,ICDUnits.Seconds);

        /// <summary>
        /// These are the subframe 3 entries; their 32-bit fields use power -31 with SemiCircle
        /// units, and the 16-bit harmonic terms use -29 with Radian units.
        /// </summary>
        public static ICDDefinition Cic    = new ICDDefinition("Cic",3,  3, 61,16,true,-29,ICDUnits.Radian);
        public static ICDDefinition Omega0 = new ICDDefinition("Omega0",3,  3, 77,32,true,-31,ICDUnits.SemiCircle);
        public static ICDDefinition Cis    = new ICDDefinition("Cis",3,  5,121,16,true,-29,ICDUnits.Radian);
        public static ICDDefinition I0     = new ICDDefinition("I0",3,  5,137,32,true,-31,ICDUnits.SemiCircle);
        public static ICDDefinition Crc    = new ICDDefinition("Crc",3,  7,181,16,true,-5,ICDUnits.Metres);
        public static ICDDefinition Omega  = new ICDDefinition("Omega",3,  7,197,32,true,-31,ICDUnits.SemiCircle);
        /// <summary>
        /// OmegaDot is 24 bits wide and IDot 14 bits, both narrower than the int and short fields
        /// that hold them in GPSEphemerideICD.
        /// </summary>
        public static ICDDefinition OmegaDot = new ICDDefinition("OmegaDot",3,  9,241,24,true,-43,ICDUnits.SemiCircle);
        public static ICDDefinition IDot   = new ICDDefinition("IDot",3, 10,279,14,true,-43,ICDUnits.SemiCircle);

        /// <summary>
        /// These are the subframe 1 clock entries. Af0 is 22 bits wide, signed, with power -31, so
        /// one raw step is 2^-31 s and DP is 10.
        /// </summary>
        public static ICDDefinition IODC    = new ICDDefinition("IODC",1,  3, 83,10,false,0,ICDUnits.DimensionLess);
        public static ICDDefinition Tgd     = new ICDDefinition("Tgd",1,  7,197,8,true,-31,ICDUnits.Seconds);
        public static ICDDefinition ToC     = new ICDDefinition("Toc",1,  8,219,16,false,4,ICDUnits.Seconds);
        public static ICDDefinition Af2     = new ICDDefinition("Af2",1,  9,241,8,true,-55,ICDUnits.SecondsPerSqSeconds);
        public static ICDDefinition Af1     = new ICDDefinition("Af1",1,  9,249,16,true,-43,ICDUnits.SecondsPerSecond);
        public static ICDDefinition Af0     = new ICDDefinition("Af0",1, 10,271,22,true,-31,ICDUnits.Seconds);
     }
}
