/*
 * Callback type that receives one QZSS measurement set.
 */
namespace IXMETRA.GNSS
{
    public delegate void QZSSMeasSetHandler(IQZSSMeasSet bdsMeas);
}
