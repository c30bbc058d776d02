/*
 * Live observation data from a receiver: constellation status, measurement set, position, almanac
 * and GPS and GLONASS ephemerides, each with its own change event, plus a GPS timer.
 */
using System;
using IXMETRA.GNSS;

namespace Lorlerix.API
{

    public interface IObservation
    {
    
        IConstellation Status { get; }
        event EventHandler StatusChanged;

        IGNSSMeasSet Meas { get; }
        event GNSSMeasSetHandler MeasChanged;

        IPosition Position { get; }
        /// <summary>
        /// PositionReceived passes the IPosition itself, so a handler needn't read the property
        /// again.
        /// </summary>
        event PositionHandler PositionReceived;

        IAlmanac Almanac { get;  }
        event EventHandler AlmanacChanged;

        IGPSEphemeris GPSEphemeris { get; }
        event EventHandler GPSEphemerisChanged;

        IGlonassEphemeris GlonassEphemeris { get; }
        event EventHandler GlonassEphemerisChanged;

        /// <summary>
        /// GPSTimer has no change event.
        /// </summary>
        IGPSTimer GPSTimer { get; }

    }

}
