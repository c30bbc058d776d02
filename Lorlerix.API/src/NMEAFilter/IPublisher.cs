using IXMETRA.IO;

namespace Lorlerix.API.NMEAFilter
{
    /// <summary>
    /// Sends NMEA messages to the subscribers registered for each message type.
    /// </summary>
    public interface IPublisher
    {
        // adds subscribers and their subscriptions
        void RegisterSubscriber(ISubscriber subscriber);
        // removes a subscriber
        void RemoveSubscriber(ISubscriber subscriber);
        // notify the subscribers of matching message types
        void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e);
    }
}
