/*
 * Edge polarity with two base values; every alias shares one of them, so Rising, Low2High and
 * POSITIVE compare equal to RisingEdge.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum MarkerPolarity
    {

        RisingEdge, 
        FallingEdge,
        // Names used by 005, 012 and 014.
        Rising = RisingEdge,
        Low2High = RisingEdge,
        POSITIVE = RisingEdge,
        High2Low = FallingEdge,
        NEGATIVE = FallingEdge,
        Negative = FallingEdge

    }

}
