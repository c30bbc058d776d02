/*
 * Passes messages between a byte-level device and subscribers through three events:
 * ExternalMessage, MessageReceived and MessageSent. DeviceDirect keeps each event's delegate in
 * its own field, and raises each one from a single method. SimpleDeviceDirect subscribes to a
 * device's incoming and outgoing byte events. Incoming bytes go through Parser, whose OnMessage
 * feeds HandleReceivedMessage. Outgoing bytes go through OutParser, whose OnMessage feeds
 * InternalSendMessage. When there is no Parser, each incoming chunk is wrapped whole in a message
 * with an unknown identifier.
 */
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    public class DeviceDirect : IDeviceDirect
    {
        private MessageHandler external;
        private MessageHandler sent;
        private MessageHandler received;

        public event MessageHandler ExternalMessage
        {
            add { external += value; }
            remove { external -= value; }
        }
        public event MessageHandler MessageReceived
        {
            add { received += value; }
            remove { received -= value; }
        }
        public event MessageHandler MessageSent
        {
            add { sent += value; }
            remove { sent -= value; }
        }

        public void SendMessage(IMessage message)
        {
            // Copying the delegate into a local before the null check means an unsubscribe on
            // another thread between the check and the call cannot leave a null delegate to
            // invoke. The other two raise methods use the same pattern.
            MessageHandler handler = external;
            if (handler != null)
                handler(message);
        }

        public void InternalSendMessage(IMessage message)
        {
            MessageHandler handler = sent;
            if (handler != null)
                handler(message);
        }

        public void HandleReceivedMessage(IMessage message)
        {
            MessageHandler handler = received;
            if (handler != null)
                handler(message);
        }
    }


    public class SimpleDeviceDirect : DeviceDirect
    {
        private IDevice device;
        private IMessageParser parser;
        private IMessageParser outParser;

        public IDevice Device
        {
            get { return device; }
            set { SetDevice(value); }
        }

        public void SetDevice(IDevice _device)
        {
            // Assigning the same device again returns early, so the handlers are not attached a
            // second time; otherwise each chunk of bytes would be handled twice.
            if (device == _device)
                return;
            // The previous device is detached before it is replaced, so it stops feeding this
            // object.
            if (device != null)
            {
                device.OnBytes -= OnDeviceBytes;
                device.OnSendBytes -= OnDeviceSendBytes;
            }
            device = _device;
            if (device != null)
            {
                device.OnBytes += OnDeviceBytes;
                device.OnSendBytes += OnDeviceSendBytes;
            }
        }

        public IMessageParser Parser
        {
            get { return parser; }
            set { SetParser(value); }
        }

        public void SetParser(IMessageParser _parser)
        {
            // The same early return and detach-then-attach order as SetDevice, here for the
            // parser's OnMessage.
            if (parser == _parser)
                return;
            if (parser != null)
            {
                parser.OnMessage -= HandleReceivedMessage;
            }
            parser = _parser;
            if (parser != null)
            {
                // Messages produced by this parser take the received path and raise
                // MessageReceived.
                parser.OnMessage += HandleReceivedMessage;
            }
        }

        public IMessageParser OutParser
        {
            get { return outParser; }
            set { SetOutParser(value); }
        }

        public void SetOutParser(IMessageParser _outParser)
        {
            if (outParser == _outParser)
                return;
            if (outParser != null)
            {
                outParser.OnMessage -= InternalSendMessage;
            }
            outParser = _outParser;
            if (outParser != null)
            {
                // Messages produced by the out-parser take the sent path and raise MessageSent.
                outParser.OnMessage += InternalSendMessage;
            }
        }

        /// <summary>
        /// With a parser, messages reach MessageReceived only through the parser's OnMessage
        /// subscription made in SetParser. This method itself raises nothing in that case.
        /// </summary>
        public virtual void OnDeviceBytes(Bytes bytes)
        {
            if (parser != null)
                parser.Parse(bytes);
            else
            {
                // Construct a message with the given bytes and an unknown identifier and post
                IMessage msg = new StdMessage("???", bytes);
                HandleReceivedMessage(msg);
            }
        }

        public virtual void OnDeviceSendBytes(Bytes bytes)
        {
            // With no out-parser, outgoing device bytes are ignored here; OnMessageToSend then
            // raises MessageSent itself.
            if (outParser != null)
                outParser.Parse(bytes);
        }

        /// <summary>
        /// Writes the content to the device when there is one. MessageSent is raised directly only
        /// when no OutParser is set. With an OutParser, MessageSent depends on the bytes coming
        /// back through OnDeviceSendBytes. Without a device, the content goes nowhere, but
        /// MessageSent still fires when OutParser is null.
        /// </summary>
        public virtual void OnMessageToSend(IMessage message)
        {
            if (device != null)
                device.SendBytes(message.Content);
            if (outParser == null)
                InternalSendMessage(message);
        }
    }
}
