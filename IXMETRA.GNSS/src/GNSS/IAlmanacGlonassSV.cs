using System;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
/// <summary>
/// Provides an interface to almanac and ephemeris data for a single Glonass SV.
/// </summary>
//\[getstart]IAlmanacGPSSV <<<<<<<<
public interface IAlmanacGlonassSV : IRegularClass<IAlmanacGlonassSV>, System.ICloneable, IFlattenable
{
  // IAlmanacGlonassSV properties
  /// <summary>
  /// Gets the slot number.
  /// </summary>
  Slot Slot { get; }
  /// <summary>
  /// Gets the channel number.
  /// </summary>
  int Channel { get; }
  /// <summary>
  /// Gets the GPSTime at which the almanac data was current.
  /// </summary>
  GPSTime ToI { get; }
  /// <summary>
  /// Gets the SV health code.
  /// </summary>
  int Health { get; }
  /// <summary>
  /// Gets the calendar day number within the four-year period
  /// beginning since the leap year.
  /// </summary>
  int DNA { get; }
  /// <summary>
  /// Gets the mean longitude of ascending node at reference time.
  /// </summary>
  SAngle Lambda { get; }
  /// <summary>
  /// Gets the reference time of the mean longitude of ascending node.
  /// </summary>
  double TLambda { get; }
  /// <summary>
  /// Gets the eccentricity.
  /// </summary>
  double Eccent { get; }
  /// <summary>
  /// Gets the Argument of Perigee.
  /// </summary>
  SAngle Perigee { get; }
  /// <summary>
  /// Gets the correction to the mean inclination.
  /// </summary>
  SAngle DeltaI { get; }
  /// <summary>
  /// Gets the correction to the mean mean motion.
  /// </summary>
  double DeltaDrac { get; }
  /// <summary>
  /// Gets the rate of change of DeltaDrac.
  /// </summary>
  double DeltaDracDot { get; }
  /// <summary>
  /// Gets the coarse value of the SV clock correction.
  /// </summary>
  double TauN { get; }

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
