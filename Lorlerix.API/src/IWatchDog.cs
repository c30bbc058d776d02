/*
 * Watchdog for a device connection: link state, a ushort Status next to a string array of status
 * codes, and the time since the last update. The enums list the link states and the remote
 * watchdog message kinds.
 */
using System;

namespace Lorlerix.API
{

    public interface IWatchDog
    {

        WatchDogLink Link { get; }
        event EventHandler LinkChanged;
        string[] StatusCodes { get; }
        ushort Status { get; }
        event EventHandler StatusChanged;
        event EventHandler StatusUpdated;
        TimeSpan TimeSinceUpdate { get;  }
        
    }

    public enum WatchDogLink
    {

        Direct,
        NotConnected,
        Connected,
        /// <summary>
        /// Disconnected equals NotConnected, so it is not a third state.
        /// </summary>
        Disconnected = NotConnected

    }

    public enum RemoteWatchDogMessageType
    {

        InitRequest,
        Init,
        Status

    }

}
