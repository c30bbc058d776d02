namespace IXMETRA.GNSS
{
//\[getstart]FTest <<<<<<<<<
/// <summary>
/// Enumeration for FTest results.
/// </summary>
public enum FTest
{
  /// <summary>
  /// Outside lower limit -- very good.
  /// </summary>
  FailLow,

  /// <summary>
  /// Within limits -- normal.
  /// </summary>
  Good,

  /// <summary>
  /// Outside upper limit -- failed
  /// </summary>
  FailHigh,

  /// <summary>
  /// Insufficient SVs to run analysis.
  /// </summary>
  NoFTest
}
//\[end] <<<<<<<<<
}
