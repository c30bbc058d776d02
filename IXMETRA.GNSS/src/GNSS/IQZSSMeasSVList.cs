using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// The QZSS measurements of one epoch grouped per satellite: each entry holds all the
    /// frequencies measured for one PRN.
    /// </summary>
    public interface IQZSSMeasSVList : IQZSSSVInfoSet, IRegularClass<IQZSSMeasSVList>, System.Collections.Generic.IEnumerable<IQZSSMeasSV>
    {
        new System.Collections.Generic.IEnumerator<IQZSSMeasSV> GetEnumerator();
    }
}
