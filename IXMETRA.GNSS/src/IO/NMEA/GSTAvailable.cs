using System;
namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// Which GST fields are present. Ellipse is 28, that is SemiMajor, SemiMinor and Orientation (4
    /// + 8 + 16). SDs is 224, that is SDLatitude, SDLongitude and SDHeight (32 + 64 + 128).
    /// </summary>
    [Flags]
    public enum GSTAvailable
    {
        None = 0,
        Time = 1,
        RMS = 2,
        SemiMajor = 4,
        SemiMinor = 8,
        Orientation = 16,
        Ellipse = 28,
        SDLatitude = 32,
        SDLongitude = 64,
        SDHeight = 128,
        SDs = 224,
        All = 255
    }
}
