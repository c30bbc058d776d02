using IXMETRA.IO;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
/// <summary>
/// Enumeration of the discrete data classes contained in GPS almanac and ephemeris.
/// </summary>
//\[getstart]AlmanacElementType <<<<<<<<
public enum AlmanacElementType
{
  /// <summary>
  /// GPS SV (or ephemeris)
  /// </summary>
  GPSSV,
  /// <summary>
  /// Glonass SV (or ephemeris)
  /// </summary>
  GlonassSV,
  /// <summary>
  /// Iono
  /// </summary>
  Iono,
  /// <summary>
  /// UTC
  /// </summary>
  UTC,
  /// <summary>
  /// All of the above
  /// </summary>
  All
}
//\[end] <<<<<<<<
}
