/*
 * Pulse intervals from Off at 0 to sec10 at 7; every alias points at Off or sec1, so DISABLED and
 * Hz0 equal Off and ONE_SECOND equals sec1, value 4.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum PPSInterval
    {

        Off,
        msec100,
        msec200,
        msec500,
        sec1,
        sec2,
        sec5,
        sec10,
        // Names used by 005, 012 and 014.
        DISABLED = Off,
        Hz0 = Off,
        PPS_INTERVAL_DISABLED = Off,
        Second = sec1,
        PerSecond = sec1,
        ONE_SECOND = sec1

    }

}
