/*
 * A time series entry with get-only seconds, value and a byte of flags.
 */
namespace IXMETRA.Sharp.TimeSeries
{
    public interface IRecord
    {
        double Seconds { get; }
        double Value { get; }
        byte Flags { get; }
    }
}
