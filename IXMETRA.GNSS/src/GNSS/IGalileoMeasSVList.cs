using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// The Galileo measurements of one epoch grouped per satellite: each entry holds all the
    /// frequencies measured for one PRN.
    /// </summary>
    public interface IGalileoMeasSVList : IGalileoSVInfoSet, IRegularClass<IGalileoMeasSVList>, System.Collections.Generic.IEnumerable<IGalileoMeasSV>
    {
        new System.Collections.Generic.IEnumerator<IGalileoMeasSV> GetEnumerator();
    }
}
