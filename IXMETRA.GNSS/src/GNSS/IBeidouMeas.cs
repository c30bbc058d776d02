using System;
using IXMETRA.IO;
using IXMETRA;

namespace IXMETRA.GNSS
{
/// <summary>
/// Interface for common elements of a Beidou measurement.
/// </summary>
/// <remarks>Derived from IFlattenable, IRegularClass and ICloneable.
/// </remarks>
//\[getstart]IBeidouMeas <<<<<<<<<
public interface IBeidouMeas : IFlattenable, IRegularClass<IBeidouMeas>, System.ICloneable
{
  /// <summary>
  /// Gets the PRN number of the SV for this measurement.
  /// </summary>
  PRN PRN
  {
    // Identifies the SV that the measurement belongs to.
    get;
  }
  /// <summary>
  /// Gets the frequency of the measurement.
  /// </summary>
  GPSFreqy Freqy
  {
    // Frequency that the measurement was made on.
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement is a null object.
  /// </summary>
  bool IsNull
  {
    // Lets a measurement be tested for the null object without a null reference check.
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains an SNR value.
  /// </summary>
  bool HasSNR
  {
    get;
  }
  /// <summary>
  /// Gets the SNR value of the SV.
  /// </summary>
  double SNR
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains a range value.
  /// </summary>
  bool HasRange
  {
    // Test this before reading Range, since Range may not hold a measured value.
    get;
  }
  /// <summary>
  /// Gets the range value.
  /// </summary>
  QValue Range
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains a phase value.
  /// </summary>
  bool HasPhase
  {
    get;
  }
  /// <summary>
  /// Gets the phase value.
  /// </summary>
  QValue Phase
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains a cycle slip value.
  /// </summary>
  bool HasCycleSlip
  {
    get;
  }
  /// <summary>
  /// Gets the CycleSlip value.
  /// </summary>
  CycleSlip CycleSlip
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains a doppler value.
  /// </summary>
  bool HasDoppler
  {
    get;
  }
  /// <summary>
  /// Gets the doppler value.
  /// </summary>
  QValue Doppler
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement contains a smoothed range value.
  /// </summary>
  bool HasSmoothRange
  {
    // Test this before reading SmoothRange, since SmoothRange may not hold a measured value.
    get;
  }
  /// <summary>
  /// Gets the smoothed range value.
  /// </summary>
  QValue SmoothRange
  {
    get;
  }
  /// <summary>
  /// Gets a value indicating if the measurement has a lock time value.
  /// </summary>
  bool HasLockTime
  {
    get;
  }
  /// <summary>
  /// Gets the lock time value.
  /// </summary>
  double LockTime
  {
    get;
  }
}
//\[end] <<<<<<<<<
}
