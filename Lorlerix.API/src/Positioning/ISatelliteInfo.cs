/*
 * One satellite's ID, elevation, azimuth and signal-to-noise ratio, with the ratio's unit string.
 */
namespace Lorlerix.API.Positioning
{
    public interface ISatelliteInfo
    {

        int ID { get; }
        double Elevation { get; }
        double Azimuth { get; }
        double SNRatio { get; }
        string SNRatioUnits { get; }

    }

}
