using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// The GPS measurements of one epoch grouped per satellite: each entry holds all the
    /// frequencies measured for one PRN.
    /// </summary>
    public interface IGPSMeasSVList : IGPSSVInfoSet, IRegularClass<IGPSMeasSVList>, System.Collections.Generic.IEnumerable<IGPSMeasSV>
    {
        new System.Collections.Generic.IEnumerator<IGPSMeasSV> GetEnumerator();
    }
}
