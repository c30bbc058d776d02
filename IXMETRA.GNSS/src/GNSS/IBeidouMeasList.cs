using System;
using System.Collections.Generic;
using IXMETRA;

namespace IXMETRA.GNSS
{
/// <summary>
/// Inteface to a list of Beidou measurements.
/// </summary>
//\[getstart]IBeidouMeasList <<<<<<<<<
public interface IBeidouMeasList : IArray<IBeidouMeas>, IFlattenable, IRegularClass<IBeidouMeasList>, System.ICloneable, System.Collections.Generic.IEnumerable<IBeidouMeas>
{
  /// <summary>
  /// Gets the number of measurements in the list.
  /// </summary>
  int NmrMeas
  {
    // Number of measurements currently held in the list.
    get;
  }
}
//\[end] <<<<<<<<<
}
