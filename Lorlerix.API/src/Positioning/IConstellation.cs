/*
 * One satellite system's satellites, read by index through GetSatellite, with SatelliteCount
 * giving how many there are.
 */
using System;

namespace Lorlerix.API.Positioning
{

    public interface IConstellation
    {

        ConstellationType Type { get; }

        int SatelliteCount { get; }
        ISatelliteInfo GetSatellite(int satelliteIndex);

    }

}
