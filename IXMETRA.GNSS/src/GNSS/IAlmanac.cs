using System;

namespace IXMETRA.GNSS
{
/// <summary>
/// Interface to a query for access to GPS and/or Glonass Almanac data.
/// </summary>
//\[getstart]IAlmanac <<<<<<<<
public interface IAlmanac : IRegularClass<IAlmanac>, System.ICloneable, IFlattenable
{
  /// <summary>
  /// Gets a reference to the set of GPS SVs in the almanac.
  /// </summary>
  IAlmanacGPSSVSet SV { get; }
  /// <summary>
  /// Gets a reference to the ionospheric delay parameters from the almanac.
  /// </summary>
  GPSIono Iono { get; }
  /// <summary>
  /// Gets a reference to the UTC offset parameters from the almanac.
  /// </summary>
  UTC UTC { get; }
  /// <summary>
  /// Gets a reference to the set of Glonass SVs in the almanac.
  /// </summary>
  IAlmanacGlonassSVSet GloSV { get; }

  /// <summary>
  /// Determines if a specified GPS SV is in the current almanac.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <returns>true if the specified SV is in the current almanac; otherwise false.</returns>
  bool ContainsGPSSV(PRN prn);
  /// <summary>
  /// Retreives the ephemeris for a specified GPS SV.
  /// </summary>
  /// <param name="prn">The PRN number of the SV.</param>
  /// <returns>The SV ephemeris; or null if the SV is not in the almanac.</returns>
  IAlmanacGPSSV FindGPSSV(PRN prn);
  /// <summary>
  /// Determines if a specified Glonass SV is in the almanac.
  /// </summary>
  /// <param name="slot">The slot number of the SV.</param>
  /// <returns>true if the SV is in the almanac; otherwise false.</returns>
  bool ContainsGloSV(Slot slot);
  /// <summary>
  /// Retreives the ephemeris for a specified Glonass SV.
  /// </summary>
  /// <param name="slot">The slot number of the SV.</param>
  /// <returns>The ephemeris for the requested SV; or null if the SV is not in the almanac.</returns>
  IAlmanacGlonassSV FindGloSV(Slot slot);
}
//\[end] <<<<<<<<
}
