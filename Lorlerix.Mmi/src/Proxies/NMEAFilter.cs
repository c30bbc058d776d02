/*
 * Splits raw receiver text into NMEA and UKOOA sentences, checks their XOR checksums, and routes
 * each sentence to subscriber sockets by sentence type. ParseMsg runs a small state machine that
 * can rejoin a sentence split over up to three pieces. It then hands each line to ProcessNMEA or
 * ProcessUkooa, which keep one NMEAMessage per type in nmeaMsgs; that object's newData event calls
 * NotifySubscribers, which passes the sentence to every subscriber to filter. The type lists of
 * the two output subscribers are saved as XML and reloaded at construction. When a subscriber's
 * types change, receiver outputs are switched through the options control, and a check five
 * seconds later repeats this until the stored types match the subscriptions, then saves the
 * receiver configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Lorlerix.Mmi.Proxies
{
    public class NMEAFilter : IPublisher
    {
        #region Parser States

        /// <summary>
        /// States of the ParseMsg machine: crc expects a whole sentence, truncated and
        /// truncated_chksm hold a buffered fragment after one or two joins, ukooa sends the current
        /// line to ProcessUkooa, and fail discards the next piece before returning to crc.
        /// </summary>
        enum parseState
        {
            crc,
            truncated,
            truncated_chksm,
            ukooa,
            fail
        }

        #endregion

        #region Data Members

        private const int nmeaOutPortA = 19016;
        private const int nmeaOutPortB = 19017;
        private const int nmeaOutPortC = 19018;

        /// <summary>
        /// Holds at most one NMEAMessage per type, reused for every later sentence of that type;
        /// checkNMEA compares its types against the subscriptions.
        /// </summary>
        private List<NMEAMessage> nmeaMsgs;

        private List<ISubscriber> subscribers;

        private ISubscriber nmeaOutSubA;

        private ISubscriber nmeaOutSubB;

        public event EventHandler<NMEAMessageEventHandlerArgs> newNmeaData;

        /// <summary>
        /// Fragment buffer for a sentence whose checksum failed, grown by the truncated states
        /// until it passes or the machine reaches fail.
        /// </summary>
        private string trunc = string.Empty;

		/// <summary>
		/// Kept across ParseMsg calls, so a sentence split between two reads can still be rejoined.
		/// </summary>
		private parseState parser;

        private Oem6OptionsMessageControl control;

        /// <summary>
        /// Written by ProcessNMEA and ProcessUkooa and read by their Exists and Find lambdas, so it
        /// holds the type of the sentence being processed.
        /// </summary>
        private NMEAType type = NMEAType.None;

        /// <summary>
        /// XML file holding one list of types per subscriber, in subscriber order; whether it
        /// exists decides if the constructors load it or write defaults.
        /// </summary>
        private string filePath = @"\Application\Lorlerix\config\mmi\NMEASettings.xml";

        #endregion

        #region Properties

        public List<NMEAMessage> NmeaMsgs
        {
            get { return nmeaMsgs; }
            set { nmeaMsgs = value; }
        }

        public List<ISubscriber> Subscribers
        {
            get
            {
                return subscribers;
            }
            set
            {
                // Replacing the list saves the new subscribers' types at once; this setter
                // attaches no typesChanged handlers to them.
                subscribers = value;
                PropertyUpdated();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public NMEAFilter()
        {
            subscribers = new List<ISubscriber>();
            nmeaMsgs = new List<NMEAMessage>();
            parser = parseState.crc;
            control = Oem6OptionsMessageControl.ControlInstance;

            // Create default NMEA settings if file is not found
            if (!File.Exists(filePath))
            {
                // Defaults: subscriber A serves port 19016 with GGA and B serves 19017 with ZDA;
                // adding to types directly raises no typesChanged, so nothing is sent to the
                // receiver here and SaveSettings writes the file explicitly.
                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);
                this.RegisterSubscriber(nmeaOutSubA);
                this.RegisterSubscriber(nmeaOutSubB);

                nmeaOutSubA.types.Add(NMEAType.GGA);
                nmeaOutSubB.types.Add(NMEAType.ZDA);

                // Writing the defaults means the next construction takes the LoadSettings branch.
                SaveSettings();
            }
            else // Load settings from NMEASettings.xml
            {
                LoadSettings();
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NMEAFilter(IXMETRA.Timer timer)
        {
            // Same setup as the parameterless constructor: default subscribers and a settings file
            // when none exists, otherwise LoadSettings.
            subscribers = new List<ISubscriber>();
            nmeaMsgs = new List<NMEAMessage>();
            parser = parseState.crc;
            control = Oem6OptionsMessageControl.ControlInstance;

            // Create default NMEA settings if file is not found
            if (!File.Exists(filePath))
            {
                nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
                nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);
                this.RegisterSubscriber(nmeaOutSubA);
                this.RegisterSubscriber(nmeaOutSubB);

                nmeaOutSubA.types.Add(NMEAType.GGA);
                nmeaOutSubB.types.Add(NMEAType.ZDA);

                SaveSettings();
            }
            else // Load settings from NMEASettings.xml
            {
                LoadSettings();
            }
        }

        /// <summary>
        /// Function to register a NMEA stream subscriber.
        /// </summary>
        /// <param name="subscriber">Subscriber Obj</param>
        public void RegisterSubscriber(ISubscriber subscriber)
        {
            // A subscriber is registered at most once as List.Contains judges it, so a repeat call
            // attaches no second pair of handlers.
            if (!subscribers.Contains(subscriber))
            {
                subscribers.Add(subscriber);
                // On each typesChanged the handlers run in this order: first the settings are
                // saved, then subscriber_typesChanged reconciles the receiver outputs and stored
                // messages.
                subscriber.typesChanged += new EventHandler<NMEATypesEventHandlerArgs>(UpdateSubscriber);
                subscriber.typesChanged += new EventHandler<NMEATypesEventHandlerArgs>(subscriber_typesChanged);
            }
        }

        /// <summary>
        /// Function used to remove a NMEA stream subscriber.
        /// </summary>
        /// <param name="subscriber">Subscriber Object</param>
        public void RemoveSubscriber(ISubscriber subscriber)
        {
            // Removal shifts later subscribers down, which changes what the index-based code in
            // LoadSettings, subscriber_typesChanged and checkNMEA treats as subscribers 0 and 1.
            if (subscribers.Contains(subscriber))
            {
                subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Event handler to notify all registered Subscribers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NotifySubscribers(object sender, NMEAMessageEventHandlerArgs e)
        {
            // Every sentence goes to every subscriber; each one's UpdateSocket drops types it has
            // not subscribed to.
            if(subscribers != null)
            {
                foreach(ISubscriber subscriber in subscribers)
                {
                    subscriber.UpdateSocket(e.nmeaMsg);
                }
            }

        }

        /// <summary>
        /// Update changes to NMEA socket settings and save
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void UpdateSubscriber(object sender, EventArgs args)
        {
            // Saves all subscribers' types whenever any one of them raises typesChanged.
            SaveSettings();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Function used to take raw obj and send off to the respective functions previously registered.
        /// </summary>
        /// <param name="message">Raw NMEA Message</param>
        public void ParseMsg(string message)
        {
            // One read may hold several sentences, or only part of one; each piece goes through
            // the state machine in order.
            string[] messages = message.Split('\r', '\n');

            // If a NMEA CRC is invalid, buffer the string and concatenate with the subsequent invalid packet
            // until a CRC pass can be performed. If a subsequent packet fails, raise an invalid CRC flag 
            try
            {
                foreach (string msg in messages)
                {
                    if (msg == "")         //\r \n appear two seperate events now not together
                        continue;

                    // A bracketed line overrides the current state, so a UKOOA line that arrives
                    // while a fragment is buffered abandons that fragment.
                    if (msg.StartsWith("[ ") && msg.EndsWith("]"))   //UKOOA
                    {
                        parser = parseState.ukooa;
                    }

                    switch (parser)
                    {
                        case parseState.crc:
                            {
                                // Example: a valid "$GPGGA,...*hh" line is processed at once;
                                // "$GPGGA,12" fails and is buffered, and if the next piece
                                // "3,...*hh" completes it, the joined string passes in the
                                // truncated state.
                                if (CrcValid(msg))
                                {
                                    ProcessNMEA(msg);
                                    break;
                                }

                                trunc = msg;
                                parser = parseState.truncated;
                                break;
                            }
                        case parseState.truncated:
                            {
                                // Second piece joined; a failure here still allows one more piece
                                // before giving up.
                                trunc += msg;
                                if (CrcValid(trunc))
                                {
                                    ProcessNMEA(trunc);
                                    parser = parseState.crc;
                                    break;
                                }

                                parser = parseState.truncated_chksm;
                                break;
                            }
                        case parseState.truncated_chksm:
                            {
                                trunc += msg;
                                if (CrcValid(trunc))
                                {
                                    ProcessNMEA(trunc);
                                    parser = parseState.crc;
                                    trunc = string.Empty;
                                    break;
                                }

                                // Three pieces without a valid checksum: the fragment is dropped
                                // when the next piece arrives.
                                parser = parseState.fail;
                                break;
                            }
                        case parseState.ukooa:
                            {
                                ProcessUkooa(msg);
                                parser = parseState.crc;
                                break;
                            }
                        case parseState.fail:
                            {
                                // The piece that arrives in this state is discarded, not parsed;
                                // only the piece after it starts fresh in crc.
                                trunc = string.Empty;
                                parser = parseState.crc;
                                break;
                            }
                    }
                }
            }
            catch
            {
                // An exception from any step, including subscriber sends reached through the
                // newData event, ends this call's loop and drops its remaining pieces, while the
                // buffered fragment stays.
                parser = parseState.crc;
            }
        }

        /// <summary>
        /// Function used to trasnfer the messages to their respective streams.
        /// </summary>
        /// <param name="msg">NMEA Message</param>
        public void ProcessNMEA(string msg)
        {
            // The detected type is kept in the shared field, so the lambdas below compare against
            // it.
            type = getNMEAType(msg);

            // Reusing the existing object means subscribers are notified through the handler
            // attached when that type was first seen.
            if (nmeaMsgs.Exists(x => x.Type == type))
            {
                nmeaMsgs.Find(x => x.Type == type).Parse(msg,type);
            }
            else
            {
                // Parse runs before NotifySubscribers is attached, so the first sentence of a new
                // type raises newData with no listener and is stored but not forwarded; later
                // sentences of that type are sent.
                NMEAMessage tmpObj = new NMEAMessage();
                tmpObj.Parse(msg, type);
                tmpObj.newData += new EventHandler<NMEAMessageEventHandlerArgs>(NotifySubscribers);
                nmeaMsgs.Add(tmpObj);
            }
        }

        public void ProcessUkooa(string msg)
        {
            // Same keep-one-per-type handling as ProcessNMEA, with the type fixed to UKOOA because
            // the brackets, not the text, identify it.
            type = NMEAType.UKOOA;

            if (nmeaMsgs.Exists(x => x.Type == type))
            {
                nmeaMsgs.Find(x => x.Type == type).Parse(msg, type);
            }
            else
            {
                NMEAMessage tmpObj = new NMEAMessage();
                tmpObj.Parse(msg, type);
                tmpObj.newData += new EventHandler<NMEAMessageEventHandlerArgs>(NotifySubscribers);
                nmeaMsgs.Add(tmpObj);
            }
        }

        /// <summary>
        /// Function used to extract the message type from the NMEA string.
        /// </summary>
        /// <param name="msg">NMEA Message </param>
        /// <returns>NMEAType</returns>
        public NMEAType getNMEAType(string msg)
        {
            NMEAType type = NMEAType.None;

            try
            {
                // Characters 3 to 5 are the sentence code after '$' and the two-letter talker, so
                // "$GPGGA,..." gives "GGA"; matching ignores case, and a line under six characters
                // or a code missing from NMEAType yields None.
                string msgType = msg.Substring(3, 3);
                type = (NMEAType)Enum.Parse(typeof(NMEAType), msgType, true);
                return type;
            }
            catch
            {
                return type;
            }
        }


        // Wrapper for event invocation.
        protected virtual void RaiseNMEAMsgEvent(NMEAType type, NMEAMessage msg)
        {
            if (newNmeaData != null)
                newNmeaData(this, new NMEAMessageEventHandlerArgs(msg));
        }

        /// <summary>
        /// CRC Checker.
        /// </summary>
        /// <param name="line">NMEA Line to be Checked.</param>
        /// <returns>CRC Result.</returns>
        public bool CrcValid(string line)
        {
            try
            {
                // The data run starts after '$' with length Length - 4, which ends just before
                // "*hh" when '$' is the first character; with '$' further in, the range passes the
                // end, Substring throws and the result is false.
                string data = line.Substring(line.IndexOf("$") + 1, line.Length - 4);
                string crc = line.Substring(line.IndexOf("*") + 1, 2);
                int checksum = 0;

                // Example: for "$AB*03" the data is "AB", 0x41 XOR 0x42 = 0x03, formatted "03",
                // which equals the two characters after '*'.
                foreach (char b in data.ToCharArray())
                {
                    checksum ^= Convert.ToByte(b);
                }

                // X2 gives two uppercase hex digits, and the string comparison is case-sensitive.
                if (checksum.ToString("X2") == crc)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any out-of-range substring, such as fewer than two characters after '*', returns
                // false and does not throw.
                return false;
            }
        }

        /// <summary>
        /// Load NMEA settings from file.
        /// </summary>
        public void LoadSettings()
        {
            List<List<NMEAType>> settings = new List<List<NMEAType>>();

            try
            {
                // A missing or unreadable file is swallowed below and leaves the empty list, so
                // both subscribers keep empty type lists.
                XmlSerializer reader = new XmlSerializer(typeof(List<List<NMEAType>>));
                StreamReader sr = new StreamReader(filePath);
                settings = (List<List<NMEAType>>)reader.Deserialize(sr);
                sr.Close();
            }
            catch
            {

            }
        
            // Subscribers are created here, not read from the file; only their type lists are
            // stored.
            nmeaOutSubA = new Subscriber("nmeaA", nmeaOutPortA);
            nmeaOutSubB = new Subscriber("nmeaB", nmeaOutPortB);
            this.RegisterSubscriber(nmeaOutSubA);
            this.RegisterSubscriber(nmeaOutSubB);

            // Lists are applied by position, which relies on A and B being registered first: a
            // file holding [[GGA],[ZDA,HDT]] gives A GGA and B ZDA and HDT. The types setter
            // raises no typesChanged, so nothing is saved or sent to the receiver here.
            if (settings != null && settings.Count > 1)
            {
                subscribers[0].types = settings[0];
                subscribers[1].types = settings[1];
            }
        }

        /// <summary>
        /// Save NMEA settings to file.
        /// </summary>
        public void SaveSettings()
        {
            List<List<NMEAType>> settings = new List<List<NMEAType>>();
            // Opened before the try, so a failure to create the file reaches the caller, including
            // the constructors; the writer replaces any earlier content.
            StreamWriter sw = new StreamWriter(filePath);

            try
            {
                foreach (ISubscriber subscriber in subscribers)
                {
                    // Types are copied into fresh lists, so the serializer writes a snapshot in
                    // subscriber order, the order LoadSettings reads back.
                    List<NMEAType> tmpList = new List<NMEAType>();
                    foreach (NMEAType type in subscriber.types)
                    {
                        tmpList.Add(type);
                    }

                    settings.Add(tmpList);
                }

                XmlSerializer writer = new XmlSerializer(typeof(List<List<NMEAType>>));
                writer.Serialize(sw, settings);
                sw.Close();
            }
            catch (Exception)
            {
                sw.Close();
            }
        }

        /// <summary>
        /// Called by the Subscribers setter so that a replaced list is saved.
        /// </summary>
        protected void PropertyUpdated()
        {
            this.SaveSettings();
        }

        #endregion

        /// <summary>
        /// Reconciles the receiver with the union of subscribers 0 and 1, so at least two
        /// subscribers must be registered; the event argument is not read, which lets checkNMEA
        /// pass null.
        /// </summary>
        private void subscriber_typesChanged(object sender, NMEATypesEventHandlerArgs e)
        {
            List<NMEAType> toBeRemoved = new List<NMEAType>();
            List<NMEAType> toBeAdded = new List<NMEAType>();

            // Snapshot used by the final loop, because RemoveAll changes nmeaMsgs.
            List<NMEAMessage> allMessages = new List<NMEAMessage>(nmeaMsgs);

            List<NMEAType> subTypesA = subscribers[0].types;
            List<NMEAType> subTypesB = subscribers[1].types;

            // Example: stored GGA, ZDA and GSV with A = [GGA] and B = [HDT] gives toBeRemoved =
            // [ZDA, GSV] and toBeAdded = [HDT]. A type that is in both A and B and not yet stored
            // is added twice.
            foreach (NMEAMessage msg in nmeaMsgs)
            {
                if (!subTypesA.Exists(x => x == msg.Type) && !subTypesB.Exists(x => x == msg.Type))
                {
                    toBeRemoved.Add(msg.Type);
                }
            }

            foreach (NMEAType type in subTypesA)
            {
                if (!nmeaMsgs.Exists(x => x.Type == type))
                {
                    toBeAdded.Add(type);
                }
            }

            foreach (NMEAType type in subTypesB)
            {
                if (!nmeaMsgs.Exists(x => x.Type == type))
                {
                    toBeAdded.Add(type);
                }
            }

            updateMasterNMEA(toBeRemoved, toBeAdded);

            // checkNMEA runs after 5000 ms; by then sentences of the newly enabled types can have
            // arrived and been stored by ProcessNMEA.
            IXMETRA.Timer.UI.SetToFireAfter(checkNMEA, 5000);  // Need to give the config a chance to propogate before checking for accuracy

            // Stored messages of removed types are deleted only after the receiver has been told
            // to stop sending them.
            foreach (NMEAMessage msg in allMessages)
            {
                if (toBeRemoved.Contains(msg.Type))
                {
                    nmeaMsgs.RemoveAll(x => x.Type == msg.Type);
                }
            }
             
        }

        /// <summary>
        /// Turns receiver outputs off for removed types, then on for added ones; UKOOA and HDT have
        /// their own switches, and every other type is set by its enum name.
        /// </summary>
        private void updateMasterNMEA(List<NMEAType> toBeRemoved, List<NMEAType> toBeAdded)
        {
            if(toBeRemoved.Count != 0)
            {
                foreach (NMEAType type in toBeRemoved)
                {
                    if (type == NMEAType.UKOOA)
                        control.SetUKOOA(false);
                    else if (type == NMEAType.HDT)
                        control.SetHeadingNMEA(false);
                    else
                        control.SetNMEAMsg(1, type.ToString(), false);
                }
            }

            if(toBeAdded.Count != 0)
            {
                foreach (NMEAType type in toBeAdded)
                {
                    if (type == NMEAType.UKOOA)
                        control.SetUKOOA(true);
                    else if (type == NMEAType.HDT)
                        control.SetHeadingNMEA(true);
                    else
                        control.SetNMEAMsg(1, type.ToString(), true);
                }
            }
        }

        /// <summary>
        /// nmeaMsgs only gains a type when a sentence of that type arrives, so the check passes
        /// once every subscribed type has been received and no other typed message is stored.
        /// </summary>
        private void checkNMEA(object sender, EventArgs ea)
        {
            List<NMEAType> msgTypes = new List<NMEAType>();
            List<NMEAType> subTypes = new List<NMEAType>();

            foreach (NMEAMessage nmeaMsg in nmeaMsgs)
            {
                // Sentences of no known type (None) are no subscriber's, and do not count.
                if (nmeaMsg.Type != NMEAType.None)
                    msgTypes.Add(nmeaMsg.Type);
            }

            // Union of both subscribers' types without duplicates, e.g. A = [GGA, ZDA] and B =
            // [ZDA] gives [GGA, ZDA].
            foreach (NMEAType type in subscribers[0].types)
            {
                subTypes.Add(type);
            }

            foreach (NMEAType type in subscribers[1].types)
            {
                if (!subTypes.Contains(type))
                    subTypes.Add(type);
            }

            // GPM-2025 : If an inconsistency is detected, repeat the entire method for future checks
            // Closes the gap between dialog appearing and pressing Apply
            if(!NMEAFilterUtility.NMEATypesAreEqual<NMEAType>(subTypes, msgTypes))  
            {
                // Running reconciliation again schedules another check five seconds later, so
                // checks repeat until the sets match.
                subscriber_typesChanged(this, null);
                return;
            }

            // Always save, original design purpose to catch any GPS Works NMEA strings that were not added at startup
            control.SaveConfig();
                
        }
    }
}
