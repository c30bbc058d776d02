/*
 * Time reference used for PPS alignment; TimeSys is value zero, so an unset alignment reads as
 * TimeSys.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum PPSTimingAlignment
    {

        TimeSys,
        UTC,
        RxClock,
        GLONASS,
        Adjust

    }

}
