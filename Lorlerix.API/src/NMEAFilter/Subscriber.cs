/*
 * Represents one named NMEA consumer. It keeps the list of NMEA types it wants and forwards each
 * matching sentence body, followed by a newline, to a listening server socket and to an outgoing
 * client socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXMETRA.IO;

namespace Lorlerix.API.NMEAFilter {
  public class Subscriber : ISubscriber {

    public event EventHandler typesChanged;

    string _name;
    IXMETRA.IO.ServerSocketDevice _nmeaServerOut;
    IXMETRA.IO.CheckedClientSocketDevice _nmeaClientOut;
    List<NMEAType> _types;
    List<NMEAMessage> _toSend;

    public string name {
      get { return _name; }
      set { _name = value; }
    }
    public IXMETRA.IO.ServerSocketDevice nmeaServerOut {
      get { return _nmeaServerOut; }
      set { _nmeaServerOut = value; }
    }
    public IXMETRA.IO.CheckedClientSocketDevice nmeaClientOut {
      get { return _nmeaClientOut; }
      set { _nmeaClientOut = value; }
    }
    public List<NMEAType> types {
      get { return _types; }
      set { _types = value; }
    }
    public List<NMEAMessage> toSend {
      get { return _toSend; }
    }

    public void UpdateSocket(NMEAMessage msg) {
      // Both sockets must be set before this runs; messages whose type is not in types are
      // dropped.
      if (types.Contains(msg.Type)) {
        _nmeaServerOut.SendString(msg.Body + Environment.NewLine);
        _nmeaClientOut.SendString(msg.Body + Environment.NewLine);
      }
    }

    public void UpdateSubscription(ISubscriber sub) {
      // Takes over the other subscriber's type list and raises typesChanged with null event
      // arguments.
      _types = sub.types;
      OnTypesChanged();
    }

    protected virtual void OnTypesChanged() {
      if (typesChanged != null) {
        typesChanged(this, null);
      }
    }

    public Subscriber() {
      _types = new List<NMEAType>();
      _toSend = new List<NMEAMessage>();
    }

    /// <summary>
    /// Copies only the name; types starts empty.
    /// </summary>
    public Subscriber(ISubscriber sub) {
      _name = sub.name;

      _types = new List<NMEAType>();
      _toSend = new List<NMEAMessage>();
    }
    public Subscriber(string name, int port) {
      _name = name;
      _types = new List<NMEAType>();
      _nmeaServerOut = new ServerSocketDevice(port);
      // The client connects to localhost at port plus 10000, so port 5000 pairs with 15000.
      _nmeaClientOut = new CheckedClientSocketDevice("localhost", port + 10000);

      _toSend = new List<NMEAMessage>();
    }
  }
}
