using System;
using System.Collections.Generic;

namespace IXMETRA.GNSS
{
/// <summary>
/// Provides an interface to a set of Glonass SVs.
/// </summary>
//\[getstart]IAlmanacGPSSV <<<<<<<<
public interface IAlmanacGlonassSVSet : IEnumerable<IAlmanacGlonassSV>, IFlattenable, IRegularClass<IAlmanacGlonassSVSet>, System.ICloneable
{
  // IAlmanacGlonassSVSet properties
  /// <summary>
  /// Gets the number of SVs in the set.
  /// </summary>
  int NmrSV {get;}
  /// <summary>
  /// Gets a reference to the specified SV.
  /// </summary>
  /// <param name="i">Index to the requested SV.</param>
  /// <returns>The requested SV.</returns>
  IAlmanacGlonassSV this[int i] {get;}
  /// <summary>
  /// Gets a reference to the list of SVs.
  /// </summary>
  RegularList<IAlmanacGlonassSV> SVs { get; }
}
//\[end] <<<<<<<<
}
