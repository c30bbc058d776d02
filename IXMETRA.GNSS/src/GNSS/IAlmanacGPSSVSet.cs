using System;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
/// <summary>
/// Provides an interface to a set of GPS SVs.
/// </summary>
//\[getstart]IAlmanacGPSSV <<<<<<<<
public interface IAlmanacGPSSVSet : IEnumerable<IAlmanacGPSSV>, IFlattenable, IRegularClass<IAlmanacGPSSVSet>, System.ICloneable
{
  // IAlmanacGPSSVSet properties
  /// <summary>
  /// Gets the number of SVs in the set.
  /// </summary>
  int NmrSV {get;}
  /// <summary>
  /// Gets a reference to the specified SV.
  /// </summary>
  /// <param name="i">Index to the requested SV.</param>
  /// <returns>The requested SV.</returns>
  IAlmanacGPSSV this[int i] {get;}
  /// <summary>
  /// Gets a reference to the list of SVs.
  /// </summary>
  RegularList<IAlmanacGPSSV> SVs { get; }
}
//\[end] <<<<<<<<
}
