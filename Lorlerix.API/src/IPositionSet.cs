/*
 * A set of positions counted by NmrPosition; the indexer takes a list position, while Find takes
 * an integer identifier.
 */
using System.Collections.Generic;
using IXMETRA;

namespace Lorlerix.API
{
    public interface IPositionSet : IEnumerable<IPosition>, IRegularClass<IPositionSet>, IFlattenable
    {

        int NmrPosition { get; }

        IPosition this[int index] { get; }

        IPosition Find(int ident);

    }

}
