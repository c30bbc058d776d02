/*
 * Turns NMEA GGA sentences into a latest position and measurement time, and raises PositionChanged
 * for each one that carries a position. The StartFeed overloads form a chain: a TCP host and port
 * become an IOComponent, its byte output feeds an NMEAComponent, and that component feeds a node
 * whose receive action is OnNMEAMessage. A caller can enter the chain at any level with its own
 * component. Cycle pumps only the IO and NMEA components this class created itself.
 */
using System;
using System.Diagnostics;

using IXMETRA;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.Coord;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

using Lorlerix.API.Logging;

namespace Lorlerix.API.Tools
{
    public class PositionFeed : Component
    {
        public delegate void PositionChangedHandler(PositionFeed feed);
        public event PositionChangedHandler PositionChanged;

        Geog lastPosition = new Geog();
        /// <summary>
        /// Starts at construction time and keeps its last value when a GGA sentence arrives without
        /// a time.
        /// </summary>
        DateTime measurementTime = Timer.Now;
        
        IOComponent nmeaIO = null;
        NMEAComponent nmeaComp = null;
        Node<IMessage> nmeaNode = null;

        public PositionFeed(int threadID) : base(threadID) { }


        //****************************************************************

        public void StartFeed(string host, int port)
        {
            nmeaIO = new IOComponent(ThreadID);
            nmeaIO.Param = new StandardParam(StandardParam.IOType.TCPClient, host, port);
            StartFeed(nmeaIO);
        }

        //****************************************************************

        public void StartFeed(IOComponent io)
        {
            nmeaComp = new NMEAComponent(ThreadID);
            nmeaComp.BytesIO.Input.ConnectTo(io.BytesIO.Output);
            StartFeed(nmeaComp);
        }

        //****************************************************************

        public void StartFeed(NMEAComponent nmea)
        {
            nmeaNode = AddNode<IMessage>(NodeMode.Output);
            nmeaNode.Input.ConnectTo(nmea.MessageOut.Output);
            nmeaNode.SetReceiveAction(new Callback<IMessage>(OnNMEAMessage));
        }


        //****************************************************************

        public Geog LastPosition
        {
            get
            {
                {
                    return lastPosition;
                }
            }
        }

        //****************************************************************

        public DateTime MeasurementTime
        {
            get
            {
                {
                    return measurementTime;
                }
            }
        }

        //****************************************************************

        public override void Cycle()
        {
            // Components passed in by the caller are not stored, so the caller must cycle them;
            // only those made by the first two StartFeed overloads are pumped here.
            if (nmeaIO != null)
            {
                nmeaIO.Cycle();
            }
            if (nmeaComp != null)
            {
                nmeaComp.Cycle();
            }
        }

        //*************************************************************************

        private void OnNMEAMessage(IMessage message)
        {
            {
                GGAMessage ggaMessage = message as GGAMessage;
                // Other sentence types, and GGA fixes without a position, are ignored and raise no
                // event.
                if (ggaMessage == null || !ggaMessage.HasPosition)
                {
                    return;
                }

                lastPosition = new Geog(ggaMessage.TheLatitude, ggaMessage.TheLongitude, ggaMessage.TheHeight);
                if (ggaMessage.HasTime)
                {
                    measurementTime = ggaMessage.Time.ResolveToNow ();
                }
            }

            // notify listeners
            PositionChangedHandler handler = PositionChanged;
            // Listeners are called for every accepted GGA sentence, even when the position equals
            // the previous one.
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Calls to Dump are compiled only when GNSSFEED_DEBUG is defined.
        /// </summary>
        [Conditional("GNSSFEED_DEBUG")]
        void Dump(string msg)
        {
        }
    }
}
