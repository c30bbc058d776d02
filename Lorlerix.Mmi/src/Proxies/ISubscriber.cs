/*
 * Contract for an NMEA subscriber: a name, a server socket output, a client socket output, the
 * NMEA types it wants, a list of messages to send, and a typesChanged event.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.Mmi.Proxies
{
    public interface ISubscriber
    {
        string name { get; set; }

        IXMETRA.IO.ServerSocketDevice nmeaServerOut { get; set; }

        IXMETRA.IO.CheckedClientSocketDevice nmeaClientOut { get; set; }

        /// <summary>
        /// The NMEA types this subscriber takes; typesChanged carries type changes as
        /// NMEATypesEventHandlerArgs.
        /// </summary>
        List<NMEAType> types { get; set; }

        List<NMEAMessage> toSend { get; }

        void UpdateSocket(NMEAMessage data);

        void UpdateSubscription(ISubscriber sub);

        event EventHandler<NMEATypesEventHandlerArgs> typesChanged;
    }
}
