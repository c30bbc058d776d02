/*
 * Holds the identifier of the channel in use as a remote message; it is built from nothing
 * ("unknown"), from a channel's ID or from another current-channel report, and the base class
 * serialises it as that one string.
 */
using System.IO;

using IXMETRA;

namespace Lorlerix.API.CorrectionDevice
{
    //************************************************************************
    /// <summary>
    /// Read-only class for the current channel received from Wsub.
    /// </summary>

    internal class RemoteCurrentChannel : RemoteLBandMessage, ILBandCurrentChannel
    {
        public RemoteCurrentChannel()
        {
            // Placeholder so that a default-built message still has a string to report and to
            // write.
            channel = "unknown";
        }

        public RemoteCurrentChannel(IChannel _channel)
        {
            channel = _channel.ChannelID;
        }

        public RemoteCurrentChannel(ILBandCurrentChannel info) : base(info)
        {
            channel = info.Channel;
        }

        string channel;

        #region ILBandCurrentChannel Members

        public string Channel
        {
            get { return channel; }
        }

        #endregion

        protected override int SubclassBytesRequired
        {
            get
            {
                return channel.BytesRequired();
            }
        }

        protected override bool SubclassReadFrom(BinaryReader reader)
        {
            // Reads the single string that SubclassWriteTo writes; the body of this message holds
            // nothing else.
            channel = reader.ReadString();
            return true;
        }

        protected override void SubclassWriteTo(BinaryWriter writer)
        {
            writer.Write(channel);
        }
    }
}
