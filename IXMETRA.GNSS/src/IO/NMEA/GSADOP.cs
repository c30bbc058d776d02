/*
 * Bit flags for GSA dilution values; All is 7, PDOP plus HDOP plus VDOP.
 */
using System;
namespace IXMETRA.IO.NMEA
{
    [Flags]
    public enum GSADOP
    {
        None = 0,
        PDOP = 1,
        HDOP = 2,
        VDOP = 4,
        All = 7
    }
}
