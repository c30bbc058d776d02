/*
 * Source of the current GPS time, read through Now.
 */
namespace IXMETRA.GNSS
{
    public interface IGPSTimer
    {
        GPSTime Now { get; }
    }
}
