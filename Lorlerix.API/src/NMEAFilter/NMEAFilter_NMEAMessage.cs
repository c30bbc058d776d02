/*
 * Holds one NMEA sentence text and its type, and notifies newData subscribers each time Parse
 * stores a new one.
 */
using System;

namespace Lorlerix.API.NMEAFilter {
  public class NMEAMessageEventHandlerArgs : EventArgs {
    public NMEAMessage nmeaMsg { get; private set; }
    public NMEAMessageEventHandlerArgs(NMEAMessage nmeaMsg) {
      this.nmeaMsg = nmeaMsg;
    }
  }


  public class NMEAMessage {

    public event EventHandler<NMEAMessageEventHandlerArgs> newData;
    private string body;
    private NMEAType type = NMEAType.None;
    private int sentences;
    private int sentenceId;

    public string Body { get { return body; } set { body = value; } }
    public NMEAType Type { get { return type; } set { type = value; } }
    public int Sentences { get { return sentences; } set { sentences = value; } }
    public int SentenceId { get { return sentenceId; } set { sentenceId = value; } }

    public NMEAMessage() {



    }


    /// <summary>
    /// Overwrites only body and type, leaving Sentences and SentenceId as they were, then raises
    /// newData with this object as both sender and payload.
    /// </summary>
    public void Parse(string msg, NMEAType msgType) {
      type = msgType;
      body = msg;
      RaiseNMEAMsgEvent(this);
    }

    protected virtual void RaiseNMEAMsgEvent(NMEAMessage msg) {
      // With no subscribers, nothing happens.
      if (newData != null)
        newData(this, new NMEAMessageEventHandlerArgs(msg));
    }
  }
}
