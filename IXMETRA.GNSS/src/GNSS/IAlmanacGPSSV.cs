using System;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
/// <summary>
/// Provides an interface to GPS almanac and ephemeris data for a single SV.
/// </summary>
//\[getstart]IAlmanacGPSSV <<<<<<<<
public interface IAlmanacGPSSV : IRegularClass<IAlmanacGPSSV>, System.ICloneable, IFlattenable
{
  // IAlmanacGPSSV properties
  /// <summary>
  /// Gets the GPS PRN Number of the SV to which the almanac data pertains.
  /// </summary>
  PRN PRN { get; }
  /// <summary>
  /// Gets the GPSTime of the Ephemeris data.
  /// </summary>
  GPSTime ToI { get; }
  /// <summary>
  /// Gets the GPSTime of the Almanac data.
  /// </summary>
  GPSTime ToA { get; }
  /// <summary>
  /// Gets the health code of the SV, as reported in the almanac subframes
  /// (in existing systems, derived from several almanac subframes).
  /// </summary>
  int Health { get; }
  /// <summary>
  /// Gets the eccentricity of the ephemeris data.
  /// </summary>
  double Eccent { get; }
  /// <summary>
  /// Gets the inclination angle of the ephemeris data.
  /// </summary>
  SAngle I0 { get; }
  /// <summary>
  /// Gets the RAAN rate.
  /// </summary>
  SAngle OmegaDot { get; }
  /// <summary>
  /// Gets the square root of the semimajor axis.
  /// </summary>
  double RootA { get; }
  /// <summary>
  /// Gets the right ascension angle of ascending node at reference GPSTime.
  /// </summary>
  SAngle Omega0 { get; }
  /// <summary>
  /// Gets the argument of perigee.
  /// </summary>
  SAngle Omega { get; }
  /// <summary>
  /// Gets the mean anomaly at reference GPSTime.
  /// </summary>
  SAngle M0 { get; }
  /// <summary>
  /// Gets the SV clock offset and linear offset, relative to toe.
  /// </summary>
  double Af0 { get; }
  /// <summary>
  /// Gets the SV clock frequency offset, relative to toe.
  /// </summary>
  double Af1 { get; }

  /// <summary>
  /// Calculates the SV orbital position and clock for a specified epoch.
  /// </summary>
  /// <param name="when">The epoch to calcluate the data for.</param>
  /// <param name="where">The calculated position.</param>
  /// <param name="clockOffset">The calculated SV clock offset.</param>
  /// <returns>true if the calculation was successful; otherwise false.</returns>
  bool CalculatePosn(GPSTime when, ECEF where, out double clockOffset);
  /// <summary>
  /// Calculates the SV orbital position and clock for a specified epoch.
  /// </summary>
  /// <param name="when">The epoch to calcluate the data for.</param>
  /// <param name="where">The calculated position.</param>
  /// <returns>true if the calculation was successful; otherwise false.</returns>
  bool CalculatePosn(GPSTime when, ECEF where);
}
//\[end] <<<<<<<<
}
