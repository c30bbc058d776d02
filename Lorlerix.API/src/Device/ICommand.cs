/*
 * A device command that is sent through a DeviceCommandSender delegate and then matched against
 * response bytes; its age, expiry, cancellation and completion flags tell the caller when to drop
 * or restart it.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{

    public interface IDeviceCommand
    {

        void Send( DeviceCommandSender receiver );
        void Restart();
        IMessage CommandMessage { get; }
        TimeSpan CurrentAge { get; }
        /// <summary>
        /// Matches returns a command rather than a bool, so a reply is answered with a command
        /// object.
        /// </summary>
        IDeviceCommand Matches(Bytes responseMessage);
        bool CompletionCriteriaMet { get; }
        bool CanDeleteWhenMatched { get; }
        bool HasExpired { get;  }
        bool IsCancelled { get;  }

    }

    /// <summary>
    /// The sender delegate takes the message to write, and Send receives it as its argument.
    /// </summary>
    public delegate void DeviceCommandSender( IMessage message );

}
