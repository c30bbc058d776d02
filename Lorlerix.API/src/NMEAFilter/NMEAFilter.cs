/*
 * Splits incoming NMEA text into lines and checks the XOR checksum of each line. Lines that fail
 * the check are joined with following lines by a small state machine that persists across calls.
 * Each valid sentence is routed to a single NMEAMessage per sentence type, whose newData event
 * passes it on to every registered subscriber. Subscriber type lists are stored in an XML file: a
 * constructor loads it, or writes the defaults (two subscribers on fixed ports, one taking GGA and
 * one ZDA) when it is missing. Later type changes and list replacements rewrite the file.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Collections.Generic;
using Lorlerix.API;
using System.Xml.Serialization;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API.NMEAFilter
{
    public class NMEAFilter : IPublisher, IDisposable
    {
        /// <summary>
        /// The state lives in a field, so a sentence split across two ParseMsg calls can still be
        /// joined.
        /// </summary>
        private enum parseState
        {
            /// <summary>
            /// look for crc at end, or truncated msg line
            /// </summary>
            crc,
            /// <summary>
            /// first message line missing start of message but has crc
            /// </summary>
            truncated,
            /// <summary>
            /// no crc on line after truncated line
            /// </summary>
            truncated_chksm,
            /// <summary>
            /// something unpredictable
            /// </summary>
            fail
        }

        //Constants
        private const int nmeaOutPortA = 19016;
        /// <summary>
        /// Ports for the two default subscribers, nmeaA and nmeaB, created in the constructors and
        /// in LoadSettings.
        /// </summary>
        private const int nmeaOutPortB = 19017;
        private const int nmeaOutPortC = 19018;

        //Lists
        private List<NMEAMessage> nmeaMsgs;
        /// <summary>
        /// Order matters: SaveSettings writes one type list per subscriber in this order, and
        /// LoadSettings assigns saved lists back by index 0 and 1.
        /// </summary>
        private List<ISubscriber> subscribers;

        //Subscribers
        private ISubscriber nmeaOutSubA;
        private ISubscriber nmeaOutSubB;

        private parseState parser;

        /// <summary>
        /// Holds the text gathered from lines that have not yet produced a valid checksum.
        /// </summary>
        private string trunc = string.Empty;

        //Event handler
        public event EventHandler<NMEAMessageEventHandlerArgs> newNmeaData;

        /// <summary>
        /// Type of the last sentence passed to ProcessNMEA; it is overwritten on every call.
        /// </summary>
        private NMEAType type = NMEAType.None;

        //Accessor functions
        public List<NMEAMessage> NmeaMsgs
        {
            get
            {
                // Returns the live list, so callers see messages added later.
                return this.nmeaMsgs;
            }
        }

        public List<ISubscriber> Subscribers
        {
            get
            {
                return this.subscribers;
            }

            set
            {
                // Replacing the whole list rewrites the settings file from the new list.
                this.subscribers = value;
                this.PropertyUpdated();
            }
        }

        /// <summary>
        /// Whether this file exists decides whether a constructor loads settings or creates and
        /// saves the defaults.
        /// </summary>
        private string filePath = "\\Application\\Lorlerix\\config\\mmi\\NMEASettings.xml";

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NMEAFilter()
        {
            this.subscribers = new List<ISubscriber>();
            this.nmeaMsgs = new List<NMEAMessage>();

            parser = parseState.crc;

            // On first run the defaults are written at once, so the next start takes the
            // LoadSettings path.
            if (!File.Exists(filePath))
            {
                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);

                this.RegisterSubscriber(nmeaOutSubA);
                this.RegisterSubscriber(nmeaOutSubB);

                nmeaOutSubA.types.Add(NMEAType.GGA);
                nmeaOutSubB.types.Add(NMEAType.ZDA);
                
                this.SaveSettings();
            }
            else
                this.LoadSettings();
        }
        /// <summary>
        /// Constructor taking a timer
        /// </summary>
        public NMEAFilter(Timer timer)
        {
            // Same setup as the parameterless constructor.
            this.subscribers = new List<ISubscriber>();
            this.nmeaMsgs = new List<NMEAMessage>();

            parser = parseState.crc;

            if (!File.Exists(filePath))
            {
                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);

                this.RegisterSubscriber(nmeaOutSubA);
                this.RegisterSubscriber(nmeaOutSubB);

                nmeaOutSubA.types.Add(NMEAType.GGA);
                nmeaOutSubB.types.Add(NMEAType.ZDA);

                this.SaveSettings();
            }
            else
                this.LoadSettings();
        }

        /// <summary>
        /// Register a subscriber to this object
        /// </summary>
        /// <param name="subscriber"></param>
        public void RegisterSubscriber(ISubscriber subscriber)
        {
            // The Contains check keeps a subscriber from being listed twice and from having its
            // typesChanged handler attached twice.
            if (!this.subscribers.Contains(subscriber))
            {
                this.subscribers.Add(subscriber);
                subscriber.typesChanged += new EventHandler(this.UpdateSubscriber);
            }
        }

        /// <summary>
        /// Remove a subscriber from this object
        /// </summary>
        /// <param name="subscriber"></param>
        public void RemoveSubscriber(ISubscriber subscriber)
        {
            if (this.subscribers.Contains(subscriber))
            {
                this.subscribers.Remove(subscriber);
            }
        }
        
        public void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e)
        {
            // Every subscriber receives every message; no type check happens here.
            if (this.Subscribers != null)
            {
                foreach (ISubscriber i in this.Subscribers)
                {
                    i.UpdateSocket(e.nmeaMsg);
                }
            }
        }

        /// <summary>
        /// Update listener for ISubscriber typesChanged event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void UpdateSubscriber(Object sender, EventArgs args)
        {
            // Any type change on a registered subscriber rewrites the whole settings file.
            this.SaveSettings();
        }

        public void ParseMsg(string message)
        {
            string msg = message;
            // Splitting on each newline character separately leaves an empty string between a CR
            // and an LF, for example "A\r\nB" gives "A", "", "B"; these empty entries are skipped
            // below.
            string[] msgs = msg.Split(Environment.NewLine.ToCharArray());

            try
            {
                foreach (string item in msgs)
                {
                    if (item == "")
                    {
                        continue;
                    }

                    switch (parser)
                    {
                        // A line that fails its checksum is kept in trunc, and the next non-empty
                        // line is appended to it. Up to two following lines are tried before
                        // giving up.
                        case parseState.crc:
                            if (!CrcValid(item))
                            {
                                trunc = item;
                                parser = parseState.truncated;
                                continue;
                            }
                            ProcessNMEA(item);
                            break;

                        case parseState.truncated:
                            trunc += item;
                            if (!CrcValid(trunc))
                            {
                                parser = parseState.truncated_chksm;
                                continue;
                            }
                            ProcessNMEA(trunc);

                            // trunc is not cleared here; the next failed line in the crc state
                            // replaces it.
                            parser = parseState.crc;
                            break;

                        case parseState.truncated_chksm:
                            trunc += item;
                            if (!this.CrcValid(trunc))
                            {
                                // After two appended lines still fail, the next line is discarded
                                // together with the buffer, and parsing returns to the crc state.
                                parser = parseState.fail;
                                continue;
                            }
                            ProcessNMEA(trunc);

                            parser = parseState.crc;
                            trunc = string.Empty;
                            break;

                        case parseState.fail:

                            trunc = string.Empty;
                            parser = parseState.crc;
                            break;
                    }


                }
            }
            catch
            {
                // An exception abandons the remaining lines of this call and resets the state, but
                // leaves trunc as it is.
                this.parser = parseState.crc;
            }
        }

        public void ProcessNMEA(string msg)
        {
            // Unrecognised headers map to NMEAType.None, so all of them share one NMEAMessage
            // entry.
            type = this.getNMEAType(msg);

            // Only one NMEAMessage is kept per type, and later sentences of that type are parsed
            // into it again.
            if (this.nmeaMsgs.Exists(x => x.Type == type))
            {
                this.nmeaMsgs.Find(x => x.Type == type).Parse(msg, type);
            }
            else
            {
                NMEAMessage temp = new NMEAMessage();
                temp.Parse(msg, type);
                // The handler is attached after the first Parse, so newData raised during that
                // first Parse does not reach subscribers.
                temp.newData += this.NotifySubscribers;
                this.nmeaMsgs.Add(temp);
            }
        }

        public NMEAType getNMEAType(string msg)
        {
            NMEAType type = NMEAType.None;

            try
            {
                // Skips the "$" and the two-letter talker prefix, so "$GPGGA,..." gives "GGA".
                // Matching is case-insensitive, and a short line or unknown name yields None.
                string nmeaHead = msg.Substring(3, 3);

                type = (NMEAType)Enum.Parse(typeof(NMEAType), nmeaHead, true);
                
                return type;
            }
            catch
            {
                return type;
            }

        }

        protected virtual void RaiseNMEAMsgEvent(NMEAType type, NMEAMessage msg)
        {
            EventHandler<NMEAMessageEventHandlerArgs> handler = this.newNmeaData;

            if (handler != null)
            {
                handler(this, new NMEAMessageEventHandlerArgs(msg));
            }
        }

        public bool CrcValid(string line)
        {
            try
            {
                // Takes the text between a leading "$" and the trailing "*hh". For "$AB*03", the
                // length 6 minus 4 gives "AB", and 'A' (0x41) XOR 'B' (0x42) is 0x03, which
                // matches the key "03".
                string data = line.Substring(line.IndexOf("$") + 1, line.Length - 4);
                string key = line.Substring(line.IndexOf("*") + 1, 2);
                int v = 0;

                foreach (char c in data.ToCharArray())
                {
                    v ^= Convert.ToByte(c);
                }

                // X2 formats the value as uppercase hex, so a key written with lowercase hex
                // digits does not match. A line too short to slice lands in the catch and returns
                // false.
                if (v.ToString("X2") == key)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public void LoadSettings()
        {
            List<List<NMEAType>> outSettings = new List<List<NMEAType>>();
            
            try
            {
                XmlSerializer listSerializer = new XmlSerializer(typeof(List<List<NMEAType>>));

                StreamReader listReader = new StreamReader(this.filePath);

                // A missing or malformed file leaves outSettings empty, and the default lists
                // below are used instead.
                outSettings = (List<List<NMEAType>>)listSerializer.Deserialize(listReader);

                listReader.Close();
            }
            catch
            {
            }


            // Indexes 0 and 1 below refer to these two subscribers only when the list was empty
            // beforehand, as it is when a constructor calls this method. Saved lists beyond the
            // first two are ignored.
            nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
            nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);

            this.RegisterSubscriber(nmeaOutSubA);
            this.RegisterSubscriber(nmeaOutSubB);

            if (outSettings == null || outSettings.Count < 2)
            {
                outSettings = new List<List<NMEAType>>();
                outSettings.Add(new List<NMEAType> { NMEAType.GGA });
                outSettings.Add(new List<NMEAType> { NMEAType.ZDA });
            }
            
            this.subscribers[0].types = outSettings[0];
            this.subscribers[1].types = outSettings[1];
        }

        public void SaveSettings()
        {
            List<List<NMEAType>> outSettings = new List<List<NMEAType>>();
            
            // Opened before the try block, so a failure to open the file reaches the caller.
            // Opening it this way truncates the existing file.
            StreamWriter listWriter = new StreamWriter(this.filePath);

            try
            {
                foreach (ISubscriber i in this.subscribers)
                {
                    // Each subscriber's types are copied into a fresh list, giving one inner list
                    // per subscriber in list order.
                    List<NMEAType> outerList = new List<NMEAType>();
                    
                    foreach (NMEAType j in i.types)
                    {
                        outerList.Add(j);
                    }

                    outSettings.Add(outerList);
                }

                XmlSerializer listSerializer = new XmlSerializer(typeof(List<List<NMEAType>>));

                listSerializer.Serialize(listWriter, outSettings);

                listWriter.Close();

            }
            catch (Exception)
            {
                listWriter.Close();
            }
            
}
        /// <summary>
        /// Called on updating a property
        /// </summary>
        protected void PropertyUpdated()
        {
            this.SaveSettings();
        }

        public void Dispose()
        {
            // Iterates over a copy, because RemoveSubscriber changes the list, and changing a List
            // during foreach throws InvalidOperationException.
            foreach (ISubscriber i in this.subscribers.ToArray())
            {
                this.RemoveSubscriber(i);
            }
        }
    }
}
