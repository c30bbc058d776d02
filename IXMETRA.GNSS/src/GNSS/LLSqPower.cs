/*
 * Power levels P80 to P99, numbered zero to three in order.
 */
namespace IXMETRA.GNSS
{
    public enum LLSqPower
    {
        P80,
        P90,
        P95,
        P99
    }
}
