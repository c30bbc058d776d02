/*
 * Eight ionospheric model coefficients, Alpha0 to Alpha3 and Beta0 to Beta3, stamped with the time
 * ToI.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSIono : IRegularClass<IGPSIono>, ICloneable, IFlattenable
    {
        GPSTime ToI { get; }
        double Alpha0 { get; }
        double Alpha1 { get; }
        double Alpha2 { get; }
        double Alpha3 { get; }
        double Beta0 { get; }
        double Beta1 { get; }
        double Beta2 { get; }
        double Beta3 { get; }
    }
}
