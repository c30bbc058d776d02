/*
 * Exposes a device's channels by index, which channel is active, and per-channel monitoring with
 * change events; the config form makes the active channel settable and adds channel update and
 * deletion.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IChannelCollection
    {

        int ChannelCount { get; }
        ICollection<string> StreamIDs { get; }

        int ActiveChannelIndex { get; }
        IChannel ActiveChannel { get; }
        event DataUpdateHandler ActiveChannelChanged;

        IChannel GetChannel(int channelIndex);
        /// <summary>
        /// Monitoring can start from an index or a channel object, while StopChannelMonitors takes
        /// no argument and covers all monitors.
        /// </summary>
        void StartChannelMonitor(int channelIndex);
        void StartChannelMonitor(IChannel channel);
        void StopChannelMonitors();
        /// <summary>
        /// ChannelChanged passes the integer index of the channel that changed.
        /// </summary>
        event IndexedDataUpdateHandler ChannelChanged;
    }

    public interface IChannelCollectionConfig : IChannelCollection
    {

        /// <summary>
        /// These redeclare the getters with setters, so code holding only IChannelCollection still
        /// sees the read-only form.
        /// </summary>
        new int ActiveChannelIndex { get; set; }
        new IChannel ActiveChannel { get; set; }
        event ChannelDeletedHandler ChannelDeleted;
        void UpdateChannel(IChannel channel);

    }

    /// <summary>
    /// The deleted channel is passed as a string, not as an index.
    /// </summary>
    public delegate void ChannelDeletedHandler(string channel );

}
