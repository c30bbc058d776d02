/*
 * Receiver status: UTC time and an IXMETRA.GNSS constellation, each with an EventHandler change
 * event.
 */
using System;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{

    public interface IReceiverStatus
    {
        DateTime UTCTime { get; }
        event EventHandler UTCTimeChanged;

        IConstellation Constellation { get; }
        event EventHandler ConstellationChanged;
    }

}
