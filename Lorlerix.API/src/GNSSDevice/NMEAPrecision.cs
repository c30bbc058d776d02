/*
 * The names carry digits, but the values count from zero, so (int)NMEAPrecision._5 is 0, not 5.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum NMEAPrecision
    {

        _5,
        _6,
        _7,
        _8

    }

}
