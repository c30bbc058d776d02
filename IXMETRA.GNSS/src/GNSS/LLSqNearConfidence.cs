/*
 * Near-confidence levels N80, N90 and N95, numbered from zero in order.
 */
namespace IXMETRA.GNSS
{
    public enum LLSqNearConfidence
    {
        N80,
        N90,
        N95
    }
}
