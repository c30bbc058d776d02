/*
 * Contract for a source that registers and removes subscribers and passes NMEA message events on
 * to them.
 */
namespace Lorlerix.Mmi.Proxies
{
    public interface IPublisher
    {
        void RegisterSubscriber(ISubscriber subscriber);

        void RemoveSubscriber(ISubscriber subscriber);

        void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e);
    }
}
