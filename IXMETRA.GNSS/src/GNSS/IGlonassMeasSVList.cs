using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// The GLONASS measurements of one epoch grouped per satellite: each entry holds all the
    /// frequencies measured for one Slot.
    /// </summary>
    public interface IGlonassMeasSVList : IGlonassSVInfoSet, IRegularClass<IGlonassMeasSVList>, System.Collections.Generic.IEnumerable<IGlonassMeasSV>
    {
        new System.Collections.Generic.IEnumerator<IGlonassMeasSV> GetEnumerator();
    }
}
