using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// The Beidou measurements of one epoch grouped per satellite: each entry holds all the
    /// frequencies measured for one PRN.
    /// </summary>
    public interface IBeidouMeasSVList : IBeidouSVInfoSet, IRegularClass<IBeidouMeasSVList>, System.Collections.Generic.IEnumerable<IBeidouMeasSV>
    {
        new System.Collections.Generic.IEnumerator<IBeidouMeasSV> GetEnumerator();
    }
}
