namespace IXMETRA.GNSS
{
//\[getstart]DOPSource <<<<<<<<<
/// <summary>
/// Enumeration that identifies the method of calculation of DOPs.
/// </summary>
public enum DOPSource
{
  /// <summary>
  /// DOPS have not been calculated.
  /// </summary>
  NotSet,

  /// <summary>
  /// Calculated from GDOP.
  /// </summary>
  All,

  /// <summary>
  /// Calculated from measurements.
  /// </summary>
  Variances,

  /// <summary>
  /// Calculated from PDOP and HDOP.
  /// </summary>
  PDOP,

  /// <summary>
  /// Calculated from HDOP.
  /// </summary>
  HDOP,
}
//\[end] <<<<<<<<<
}
