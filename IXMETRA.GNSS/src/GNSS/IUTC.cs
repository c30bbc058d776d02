/*
 * UTC conversion parameters stamped with ToI: A0 and A1 terms, leap seconds DtLS, reference ToT
 * and WnT, and leap-second event fields.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IUTC : IRegularClass<UTC>, ICloneable, IFlattenable
    {
        GPSTime ToI { get; }
        double A0 { get; }
        double A1 { get; }
        int DtLS { get; }
        double ToT { get; }
        int WnT { get; }
        int WnLSF { get; }
        int Dn { get; }
        int DtLSF { get; }
    }
}
