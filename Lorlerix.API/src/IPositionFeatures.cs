/*
 * Features of a position: a count in Length, access by list position through the indexer, or
 * lookup by integer identifier through Find.
 */
using System.Collections.Generic;
using IXMETRA;

namespace Lorlerix.API
{
    public interface IPositionFeatures : IEnumerable<IPositionFeature>, IRegularClass<IPositionFeatures>, IFlattenable
    {

        int Length { get; }

        IPositionFeature this[int index] { get; }

        IPositionFeature Find(int ident);

    }

}
