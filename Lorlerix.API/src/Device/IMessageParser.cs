/*
 * Takes raw Bytes through Parse and reports messages through OnMessage, whose MessageHandler type
 * the device events also use.
 */
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    public interface IMessageParser
    {

        void Parse(Bytes bytes);
        event MessageHandler OnMessage;

    }

    public delegate void MessageHandler( IMessage message );

}
