/*
 * One position fix built from parts: geographic coordinate, geoid separation, velocity, fix info
 * and constellation, each with a change event, plus features that can also be enumerated from the
 * position directly.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;

namespace Lorlerix.API
{

    /// <summary>
    /// Enumerating a position yields IPositionFeature items, the same element type that Features
    /// holds.
    /// </summary>
    public interface IPosition : IEnumerable<IPositionFeature>, IRegularClass<IPosition>, IFlattenable
    {

        int Ident { get; }

        Geog Geog { get; }
        event EventHandler GeogChanged;

        GeoidSeparation GeoidSeparation { get; }
        event EventHandler GeoidSeparationChanged;

        IVelocity Velocity { get; }
        event EventHandler VelocityChanged;

        FixInfo FixInfo { get; }
        event EventHandler FixInfoChanged;

        /// <summary>
        /// This is the IXMETRA.GNSS constellation, not Lorlerix.API.Positioning.IConstellation.
        /// </summary>
        IXMETRA.GNSS.IConstellation Constellation { get; }
        event EventHandler ConstellationChanged;

        IPositionFeatures Features { get; }

    }

    public delegate void PositionHandler(IPosition position);

}
