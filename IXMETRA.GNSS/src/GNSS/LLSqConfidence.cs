/*
 * Confidence level choices C95, C99 and C99_9, numbered from zero.
 */
namespace IXMETRA.GNSS
{
    public enum LLSqConfidence
    {
        C95,
        C99,
        C99_9
    }
}
