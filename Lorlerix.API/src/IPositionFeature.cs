/*
 * One optional part of a position, identified by a numeric TypeID, with a support flag and a
 * ValueChanged event.
 */
using System;
using IXMETRA;

namespace Lorlerix.API
{

    public interface IPositionFeature : IRegularClass<IPositionFeature>, IFlattenable
    {

        int TypeID { get; }
        string Description { get; }
        bool IsSupported { get; }
        event EventHandler ValueChanged;

    }

}
