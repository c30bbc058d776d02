/*
 * Carries sentences and subscriber type lists through events, and keeps the latest text of one
 * sentence type. Parse overwrites body and type and raises newData on every call, even for
 * identical text, and this is how NMEAFilter forwards each sentence. Sentences and SentenceId are
 * only stored; Parse never sets them.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.Mmi.Proxies
{
    public class NMEAMessageEventHandlerArgs : EventArgs
    {
        /// <summary>
        /// Refers to the same NMEAMessage that raised the event, so handlers see its current Body
        /// and Type.
        /// </summary>
        public NMEAMessage nmeaMsg { get; private set; }

        public NMEAMessageEventHandlerArgs(NMEAMessage nmeaMsg)
        {
            this.nmeaMsg = nmeaMsg;
        }
    }

    public class NMEATypesEventHandlerArgs : EventArgs
    {
        public List<NMEAType> Types { get; private set; }

        public NMEATypesEventHandlerArgs(List<NMEAType> types)
        {
            Types = types;
        }
    }

    public class NMEAMessage
    {
        public event EventHandler<NMEAMessageEventHandlerArgs> newData;

        private string body;

        private NMEAType type = NMEAType.None;

        private int sentences;

        private int sentenceId;

        public NMEAMessage()
        {}

        public void Parse(string msg,NMEAType msgType)
        {
          type = msgType;
          body = msg;
          RaiseNMEAMsgEvent(this);    
        }
        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        public NMEAType Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Sentences
        {
            get { return sentences; }
            set { sentences = value; }
        }

        public int SentenceId
        {
            get { return sentenceId; }
            set { sentenceId = value; }
        }

        protected virtual void RaiseNMEAMsgEvent(NMEAMessage msg)
        {
            if (newData != null)
                newData(this,new NMEAMessageEventHandlerArgs(msg));
        }

    }
}
