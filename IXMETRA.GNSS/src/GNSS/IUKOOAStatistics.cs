/*
 * Statistics of a position solution: chosen confidence and power levels, degrees of freedom, unit
 * variance with its F test, RMS, reference-station count, error ellipse, standard deviations,
 * residuals and 2D external reliability.
 */
using System;
using IXMETRA.Coord;
namespace IXMETRA.GNSS
{
    public interface IUKOOAStatistics : IRegularClass<IUKOOAStatistics>, ICloneable, IFlattenable
    {
        LLSqConfidence Confidence { get; }
        LLSqPower Power { get; }
        int DegreesOfFreedom { get; }
        double UnitVariance { get; }
        FTest FTest { get; }
        double RMS { get; }
        int NmrRefStation { get; }
        Ellipse ErrorEllipse { get; }
        IXMETRA.Coord.Grid.SD SD { get; }
        RegularList<UKOOAStatistics.Resid> Resids { get; }
        ExtRel ExtRel2D { get; }
    }
}
