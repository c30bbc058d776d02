/*
 * Sends each sentence whose type is on its list to two sockets: a server on the given port and a
 * client to localhost at that port plus 10000, e.g. 19016 and 29016. Replacing the list through
 * UpdateSubscription raises typesChanged, which a registering NMEAFilter uses to save settings and
 * reconfigure the receiver; setting types directly raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA.IO;

namespace Lorlerix.Mmi.Proxies
{
    public class Subscriber : ISubscriber
    {
        public event EventHandler<NMEATypesEventHandlerArgs> typesChanged;

        private string _name;
        private ServerSocketDevice _nmeaServerOut;
        private CheckedClientSocketDevice _nmeaClientOut;
        private List<NMEAType> _types;
        private List<NMEAMessage> _toSend;

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        public ServerSocketDevice nmeaServerOut
        {
            get { return _nmeaServerOut; }
            set { _nmeaServerOut = value; }
        }
        public CheckedClientSocketDevice nmeaClientOut
        {
            get { return _nmeaClientOut; }
            set { _nmeaClientOut = value; }
        }
        public List<NMEAType> types
        {
            get { return _types; }
            set { _types = value;}
        }
        public List<NMEAMessage> toSend
        {
            get { return _toSend; }
        }

        /// <summary>
        /// Only the name-and-port constructor creates these sockets; the other constructors leave
        /// them unset.
        /// </summary>
        public void UpdateSocket(NMEAMessage msg)
        {
            if (types.Contains(msg.Type))
            {
                nmeaServerOut.SendString(msg.Body + "\r\n");
                nmeaClientOut.SendString(msg.Body + "\r\n");
            }
        }

        public void UpdateSubscription(ISubscriber sub)
        {
            // Takes the other subscriber's list itself, not a copy, so later edits to either list
            // are shared by both.
            _types = sub.types;
            OnTypesChanged(_types);
        }

        protected virtual void OnTypesChanged(List<NMEAType> types)
        {
            if (typesChanged != null)
                typesChanged(this, new NMEATypesEventHandlerArgs(types));
        }

        public Subscriber()
        {
            _types = new List<NMEAType>();
            _toSend = new List<NMEAMessage>();
        }

        public Subscriber(ISubscriber sub)
        {
            this._name = sub.name;
            _types = new List<NMEAType>();
            _toSend = new List<NMEAMessage>();
        }

        public Subscriber(string name,int port)
        {
            _name = name;
            _types = new List<NMEAType>();
            _nmeaServerOut = new ServerSocketDevice(port);
            _nmeaClientOut = new CheckedClientSocketDevice("localhost",port + 10000);
            _toSend = new List<NMEAMessage>();
        }


    }
}
