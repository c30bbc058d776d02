namespace IXMETRA.GNSS
{
/// <summary>
/// Enumeration for the Satellite cycle slip state.
/// </summary>
//\[getstart]CycleSlip <<<<<<<<<
public enum CycleSlip
{
  /// <summary>
  /// A measurement has been made indicating a slip of undefined size has occurred at this epoch.
  /// </summary>
  Slip,

  /// <summary>
  /// No slip occurred at this epoch.
  /// </summary>
  NoSlip,

  /// <summary>
  /// SV lock is lost, not possible to detect whether any cycle slip might have occurred.
  /// </summary>
  PossibleSlip,

  /// <summary>
  /// Names the receiver decoders use: lock just (re)started, or lock continuous.
  /// </summary>
  Start = PossibleSlip,
  UNKNOWN = PossibleSlip,
  Continue = NoSlip,
  KNOWN = NoSlip,
}
//\[end] <<<<<<<<<
}
