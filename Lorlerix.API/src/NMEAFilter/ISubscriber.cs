using System;
using System.Collections.Generic;
using IXMETRA.IO;

namespace Lorlerix.API.NMEAFilter {
    /// <summary>
    /// Object that subscribes to some of the messages.
    /// </summary>
    public interface ISubscriber {
        /// <summary>
        /// The names use lower case and must be kept that way to match the interface.
        /// </summary>
        string name {get;set;}

        // socket methods
        IXMETRA.IO.ServerSocketDevice nmeaServerOut { get; set; }
        /// <summary>
        /// Output can go through a server socket or a client socket.
        /// </summary>
        IXMETRA.IO.CheckedClientSocketDevice nmeaClientOut { get; set; }

        List<NMEAType> types { get; set; }
        /// <summary>
        /// The queue of messages waiting to be sent to this subscriber.
        /// </summary>
        List<NMEAMessage> toSend { get; }
        void UpdateSocket(NMEAMessage data);
        void UpdateSubscription(ISubscriber sub);
        /// <summary>
        /// Raised when the subscribed types list changes.
        /// </summary>
        event EventHandler typesChanged;
    }
}
