/*
 * Positional data: position, time, fix mode and constellations, each with a change event;
 * constellations are read by index, with ConstellationCount giving how many there are.
 */
using System;

namespace Lorlerix.API.Positioning
{

    public interface IPositionalData
    {

        IPosition Position { get; }
        event DataUpdateHandler PositionChanged;

        DateTime Time { get; }
        event DataUpdateHandler TimeChanged;

        /// <summary>
        /// In this namespace PositionMode resolves to Lorlerix.API.Positioning.PositionMode, the
        /// shorter enum, not Lorlerix.API.PositionMode.
        /// </summary>
        PositionMode PositionMode { get; }
        event DataUpdateHandler PositionModeChanged;

        int ConstellationCount { get; }
        IConstellation GetConstellation(int constellationIndex);
        event DataUpdateHandler ConstellationChanged;

    }

}
