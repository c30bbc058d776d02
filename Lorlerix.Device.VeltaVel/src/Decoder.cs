/*
 * Reassembles receiver output one byte at a time. AddChar runs a state machine that matches either
 * a binary frame (three sync bytes, a 28-byte header, a body and a 4-byte CRC) or a text
 * acknowledgement ending in a port prompt, and returns MessageComplete when one is whole. A single
 * message object is filled in place as header fields arrive, and GetMessage hands out that same
 * object, so a caller must use it before feeding more bytes. DecodeMessage then turns a completed
 * message into a typed info object by its type name and lets that object parse the body.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for Decoder.
	/// </summary>
	public class Decoder : GPSRxDecoder
	{
        //---------------------------------------------------------------------
		private const int   OEM6_HEADER_LEN = 28;       // bytes

		/// <summary>
		/// Maps numeric message ids to names; the MsgID state looks the id up here to set the
		/// message type.
		/// </summary>
		public static MessageTypeList Type = new MessageTypeList();

        /// <summary>
        /// Largest buffer length tolerated. AddChar resets once the buffer already holds more than
        /// this, so only a frame of at most BUFSIZE + 1 bytes completes. With 28 header bytes and 4
        /// CRC bytes, a body length of 4507 still fits (4539 bytes), while 4508 is dropped.
        /// </summary>
        static int BUFSIZE =  4538;
        static IXMETRA.ByteOrder PC = IXMETRA.ByteOrder.PC;
  
        /// <summary>
        /// The states from HdrLen to ReceiverSWV follow the binary header fields in wire order,
        /// each consuming the bytes of one field.
        /// </summary>
        public enum State
        {
            FreeForm,
            CommandSynch,
            Acknowledge,
            NoSynch,
            HdrLen,
            MsgID,
            MsgType,
            PortAddress,
            MsgLen,
            Sequence,
            IdleTime,
            TimeStatus,
            Week,
            ms,
            ReceiverStatus,
            Reserved,
            ReceiverSWV,
            Body,
            CRC
        } ;

        // the synchronising data is the first 2 bytes. This byte is then the FF header length 
        // (since the first 6 bytes allways appear in the message).
        static byte[] Synch            = {0xAA, 0x44, 0x12};
        static byte[] commandSynch     = {0x4C, 0x4F, 0x47};
        static byte[] SaveCfg          = {0x53, 0x41, 0x56, 0x45, 0x43, 0x4F, 0x4E, 0x46, 0x49, 0x47};
        /// <summary>
        /// Matched one byte at a time against incoming text while no binary sync is in progress;
        /// cmdCount is the index of the next expected byte.
        /// </summary>
        static byte[] responseSynch         = { 0x0D, // '\r'
                                               0x0A, // '\n'
                                               0x3c,  // '<'
                                               0x4f,  // 'O'
                                               0x4b,  // 'K'
                                               0x0D, // '\r'
                                               0x0A, // '\n'
                                               0x5b, //'['
                                               0x43,  // 'C'
                                               0x4f,  // 'O'
                                               0x4d,  // 'M'
                                               0x33,  // '3'
                                               0x5d}; //']'
        static byte[] errorSynch       = { 0x0D, // '\r'
                                           0x0A, // '\n'
                                           0x3c,  // '<'
                                           0x45,  // 'E'
                                           0x52,  // 'R'
                                           0x52,  // 'R'
                                           0x4f,  // 'O'
                                           0x52,  // 'R'
                                           0x3a,  // ':'
                                           0x52, //'R'
                                           0x65,  // 'e'
                                           0x71,  // 'q'
                                           0x75,  // 'u'
                                           0x65, //'e'
                                           0x73,  // 's'
                                           0x74,  // 't'
                                           0x65,  // 'e'
                                           0x64,  // 'd'
                                           0x20,  // ' '
                                           0x6c,  // 'l'
                                           0x6f,  // 'o'
                                           0x67,  // 'g'
                                           0x20,  // ' '
                                           0x64,  // 'd'
                                           0x6f,  // 'o'
                                           0x65,  // 'e'
                                           0x73,  // 's'
                                           0x20,  // ' '
                                           0x6e,  // 'n'
                                           0x6f,  // 'o'
                                           0x74,  // 't'
                                           0x20,  // ' '
                                           0x65,  // 'e'
                                           0x78,  // 'x'
                                           0x69,  // 'i'
                                           0x73,  // 's'
                                           0x74,  // 't'
                                           0x0D, // '\r'
                                           0x0A, // '\n'
                                           0x5b, //'['
                                           0x43,  // 'C'
                                           0x4f,  // 'O'
                                           0x4d,  // 'M'
                                           0x33,  // '3'
                                           0x5d}; //']'

        //------------------------------------------------------------
        static Regex rePromptMatch = null;
        //------------------------------------------------------------
        private State           state;
        /// <summary>
        /// Count of consecutive binary sync bytes matched; it is reset to 0 on a mismatch or once
        /// all three have been seen.
        /// </summary>
        private byte            synchCount;
        /// <summary>
        /// Position in responseSynch of the next expected text byte; it wraps to 0 after the last
        /// entry.
        /// </summary>
        private byte            cmdCount;
        /// <summary>
        /// Holds the whole frame while it is being collected; after completion it is trimmed to the
        /// body and assigned to message.Data.
        /// </summary>
        private Bytes           buffer;
        private Message         message; // mesage in the making

        //----- OEM4 & OEMV -----
        private uint            crc;
        /// <summary>
        /// Bytes still expected for the current multi-byte field; in Body it counts the body bytes
        /// plus the CRC bytes.
        /// </summary>
        private ushort          toCome;
        private int             id;
        /// <summary>
        /// Briefly holds the header-length byte, then the body length read from bytes 8-9, which
        /// sets the count for Body.
        /// </summary>
        private ushort          length;
        //------------------------------------------------------------
		static Decoder()
        {
            // Matches a port prompt such as 'COM3]' inside the tail of a reply; FindPrompt applies
            // it for both command and reply detection.
            rePromptMatch = new Regex("(COM|DSK|USB)\\d{1}]");
            // These assignments set the per-type sentinels that TypeHolder.IsValid compares
            // against; until this constructor runs, Invalid is default(T), so zero would count as
            // invalid.
            TypeHolder<short>.Invalid = short.MinValue;
            TypeHolder<int>.Invalid = int.MinValue;
            TypeHolder<float>.Invalid = -2e10f;
            TypeHolder<double>.Invalid = -2e10;
        }
        //------------------------------------------------------------
        public static int MaxMessageSize
        {
            get {return BUFSIZE;}
        }
        //------------------------------------------------------------
        public byte CmdCount
        {
            get { return cmdCount; }
            // Assigning any value clears the text-match position; the assigned value itself is not
            // stored.
            set { cmdCount = 0; }
        }
        //------------------------------------------------------------
        public Decoder()
        {
            message = new Message();

            buffer = new Bytes();
            // A capacity of BUFSIZE + 1 matches the largest frame that can complete before the
            // overflow check in AddChar resets.
            buffer.Capacity = BUFSIZE + 1;

            Reset();
        }
		//------------------------------------------------------------
		public void Reset()
		{
			// Puts the decoder back to hunting for sync and clears the partial frame, the counters
			// and the message. It is called on overflow, on a rejected header length and on a
			// failed CRC.
			message.Reset();
			buffer.Empty();
				
			state   = State.NoSynch;
			synchCount = 0;
            cmdCount = 0;
			crc = 0;
			toCome = 0;
			id = 0;
			length = 0;
		}
        //------------------------------------------------------------
        override public void Initialise()
        {
        }
        //------------------------------------------------------------
        override public void Cycle()
        {
        }
        //------------------------------------------------------------
        public override GPSInfo DecodeMessage(GPSMessage _message)
        {
            // Every comparison runs, since this is not an else-if chain, so if two classes shared
            // a type name the later one would win; an unmatched name returns null.
            GPSInfo received = null;
            string msgName = _message.GetType();

            // a small shortcut, saves 60%
            if(msgName == BestXYZ.Type)
                received = new BestXYZ();
            if(msgName == ChanConfigList.Type)
                received = new ChanConfigList();
            if(msgName == DOP.Type)
                received = new DOP();
            if(msgName == ElevationCutoff.Type)
                received = new ElevationCutoff();
            if(msgName == FreeFormat.Type)
                received = new FreeFormat();
            if(msgName == GGAQuality.Type)
                received = new GGAQuality();
            if(msgName == GloRawAlmanac.Type)
                received = new GloRawAlmanac();
            if(msgName == GloRawEphem.Type)
                received = new GloRawEphem();
            if(msgName == GPSAlm.Type)
                received = new GPSAlm();
            if(msgName == GPSRawEphem.Type)
                received = new GPSRawEphem();
            if(msgName == GPSUtc.Type)
                received = new GPSUtc();
            if(msgName == Heading.Type)
                received = new Heading();
            if(msgName == HeadingOffset.Type)
                received = new HeadingOffset();
            if(msgName == IonUtc.Type)
                received = new IonUtc();
            if(msgName == LogList.Type)
                received = new LogList();
            if(msgName == NMEAFORMAT.Type)
                received = new NMEAFORMAT();
            if(msgName == Oem6Acknowledge.Type)
                received = new Oem6Acknowledge();
            if(msgName == PPPControl.Type)
                received = new PPPControl();
            if(msgName == PPPELEVMASK.Type)
                received = new PPPELEVMASK();
            if(msgName == PPSControl.Type)
                received = new PPSControl();
            if(msgName == PSRELEVMASK.Type)
                received = new PSRELEVMASK();
            if(msgName == Reply.Type)
                received = new Reply();
            if(msgName == RxVersion.Type)
                received = new RxVersion();
            if(msgName == RxTime.Type)
                received = new RxTime();
            // RangeCmp and TrackStat are matched by literal names instead of a Type field, and
            // TrackStat is chosen for the name 'Raw'.
            if (msgName == "RangeCmp")
                received = new RangeCmp();
            if(msgName == RawAlm.Type)
                received = new RawAlm();
            if(msgName == SBASControl.Type)
                received = new SBASControl();
            if(msgName == SERIALCFG.Type)
                received = new SERIALCFG();
            if(msgName == "Raw")
                received = new TrackStat();
            if(msgName == Unknown.Type)
                received = new Unknown();
            if(msgName == ValidModel.Type)
                received = new ValidModel();
            if(msgName == LorlerixBestSolution.Type)
                received = new LorlerixBestSolution();
            if(msgName == LorlerixSolutions.Type)
                received = new LorlerixSolutions();
            if(msgName == LorlerixTrackStat.Type)
                received = new LorlerixTrackStat();

			// Parsing happens only when the incoming message is this project's Message and the
			// info object implements IWelterexInfo; otherwise the object is returned unparsed. A
			// SetFrom that returns false discards the object and yields null.
			if(received != null)
			{
				Message msg = _message as Message;
				IWelterexInfo nvl = received as IWelterexInfo;
				if(msg != null && nvl != null)
				{
					if(!nvl.SetFrom(msg))
						return null;
				}
			}

            return received;
        }
        //------------------------------------------------------------
        override public GPSRxDecoder.Status AddChar(sbyte _ch)
        {
            // The cast keeps byte values 0-127 as they are. Bytes with the high bit set become
            // chars from U+FF80 up, and (byte)ch recovers the original byte.
            char ch = (char)_ch;

            // Checked before the byte is stored, so the frame is dropped once it already exceeds
            // BUFSIZE; see BUFSIZE for the resulting size limit.
            if(buffer.Length > BUFSIZE)
				Reset();
            
            switch(state)
            {
                case State.NoSynch:
                    { 
                        // A byte that does not continue the binary sync is tried against the text
                        // acknowledgement instead.
                        if((byte)ch != Synch[synchCount])
                        {
                            if(ch == responseSynch[cmdCount])
                            {
                                // A new buffer object is allocated when a text match starts, which
                                // leaves untouched whatever object message.Data already refers to.
                                if(cmdCount == 0)
                                {
                                    buffer = new Bytes();
                                    buffer.Capacity = BUFSIZE + 1;
                                }
                                buffer.Add(ch);
                                // Completes only when the last byte is ']' and the last ten bytes
                                // contain a port prompt. The result is reported with the
                                // acknowledgement id and the collected text as the command.
                                if(IsCommandComplete())
                                {
                                    state = State.NoSynch;
                                    cmdCount = 0;
                                    id = Oem6Acknowledge.Ident;
                                    message.SetCommand(buffer);
                                    return Status.MessageComplete;
                                }
                                else
                                {
                                    // After the last entry without a completed prompt, matching
                                    // starts over from index 0.
                                    if(cmdCount < responseSynch.Length - 1)
                                        cmdCount++;
                                    else
                                        cmdCount = 0;
                                    return Status.NoStatus;
                                }
                            }
                            else
                            {
                                // Only the binary sync count is cleared here; cmdCount keeps its
                                // position.
                                synchCount = 0;
                                return Status.NoStatus;
                            }
                        }

                        // The first sync byte starts a new frame: the buffer is emptied and the
                        // receive time is stamped on the message.
                        if(++synchCount == 1)
                        {
                            buffer.Empty();
                            message.When = DateTime.Now;
                        }
                        buffer.Add(ch);

                        if (synchCount < 3)
                            return Status.Collecting;

                        // All three sync bytes have been seen, so the next byte is the header
                        // length.
                        state = State.HdrLen;
                        toCome = 1;
                        length = 0;
                        synchCount = 0;
                        return Status.Collecting;
                    }
                    
                case State.HdrLen:
                    buffer.Add(ch);
                    // This byte is the header length. It is range checked here, and length is
                    // later overwritten by the body length in MsgLen.
                    length = (byte)ch;

                    if((length < 0) || (length > BUFSIZE))
                    {
                        Reset();
                        return Status.Failed;
                    }

                    state = State.MsgID;
                    toCome = 2;
                    return Status.Collecting;

                case State.MsgID:
                    if(toCome==2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // The message id is a little-endian 16-bit value at bytes 4-5; for
                        // example, bytes 0xF1 0x00 give 241.
                        byte[] dt = {buffer[4], buffer[5]};
                        id = PC.GetUShort(dt);
                        state = State.MsgType;

                        // The id is looked up in the static type list, and that entry's name
                        // becomes the message type that DecodeMessage later dispatches on.
                        int idx = Type.Find(id);
                        message.SetType(Type[idx].Name);

                        toCome = 1;
                    }
                    return Status.Collecting;

                case State.MsgType:
                    buffer.Add(ch);
                    state = State.PortAddress;
                    return Status.Collecting;

                case State.PortAddress:
                    buffer.Add(ch);
                    toCome = 2;
                    state = State.MsgLen;
                    return Status.Collecting;
                
                case State.MsgLen:
                    if(toCome==2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // Body length at bytes 8-9, little-endian, excluding the header and the
                        // CRC.
                        byte[] dt = {buffer[8], buffer[9]};
                        length = PC.GetUShort(dt);
                        state = State.Sequence;
                        toCome=2;
                    }
                    return Status.Collecting;
                
                case State.Sequence:
                    if(toCome==2)
                    {
                        buffer.Add(ch);
                        toCome--;		
                    }
                    else
                    {
                        buffer.Add(ch);
                        state = State.IdleTime;
                        toCome = 1;
                    }
                return Status.Collecting;
                
                case State.IdleTime:
                    buffer.Add(ch);
                    toCome = 1;
                    state = State.TimeStatus;
                    return Status.Collecting;

                case State.TimeStatus:
                    buffer.Add(ch);
                    toCome = 2;
                    state = State.Week;
                    return Status.Collecting;
                    
                case State.Week:
                    if(toCome==2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // header time week and tow
                        {
                        // GPS week number at bytes 14-15, stored on the message.
                        byte[] dt = {buffer[14], buffer[15]};
                        ushort wnc = PC.GetUShort(dt);
                        message.setWnc(wnc);
                        }
                        toCome = 4;
                        state = State.ms;
                    }
                return Status.Collecting;
                
                case State.ms:
                    if(toCome>1)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // Time of week at bytes 16-19 as a raw 32-bit count, kept unscaled; info
                        // classes apply their own TowScaleFactor.
                        byte[] dt = {buffer[16], buffer[17], buffer[18], buffer[19]}; //-- now in the header
                        uint tow = PC.GetULong(dt);
                        message.setTow(tow);

                        // Receiver status occupies bytes 20-23; it is kept in the buffer but not
                        // decoded.
                        toCome = 4;
                        state = State.ReceiverStatus;
                    }
                return Status.Collecting;

                case State.ReceiverStatus:
                    if(toCome>1)
                    {
                        buffer.Add(ch);
                        toCome--;	
                    }
                    else
                    {
                        buffer.Add(ch);
                        toCome = 2;
                        state = State.Reserved;
                    }
                return Status.Collecting;
                
                case State.Reserved:
                    if(toCome==2)
                    {
                       buffer.Add(ch);
                        toCome--;	
                    }
                    else
                    {
                        buffer.Add(ch);
                        toCome=2;
                        state=State.ReceiverSWV;
                    }
                return Status.Collecting;
                
                case State.ReceiverSWV: 
                    if(toCome==2)
                    {
                        buffer.Add(ch);
                        toCome--;
                    }
                    else
                    {
                        buffer.Add(ch);
                        // After the software-version bytes 26-27 the header is complete, so Body
                        // must consume the body length plus 4 CRC bytes. For example, a body of
                        // 112 bytes needs 116 more characters.
                        toCome = length;
                        toCome += 4;
                        state = State.Body;
                    }
                return Status.Collecting;
                
                case State.Body:
                    buffer.Add(ch);
                    toCome--;
                    if(toCome == 0)
                    {
                        // The CRC is checked over the whole frame, sync and header included,
                        // before anything is trimmed.
                        if(!IsValid())
                        {
                            Reset();
                            return Status.Failed;
                        }
   
                        // Trimming leaves only the body, which the info classes' SetFrom methods
                        // read from offset 0.
                        buffer.RemoveFront(OEM6_HEADER_LEN); // take off the FF header
                        buffer.ShortenBy(4); // remove the FF CRC
                        state = State.NoSynch;
                        
                        message.Data = buffer;
                        return Status.MessageComplete;
                    }
                return Status.Collecting;

                default:
                return Status.NoStatus;
           }
        } 
        static public Match FindPrompt(string text)
        {
            return rePromptMatch.Match(text);
        }
        //------------------------------------------------------------
        override public GPSMessage GetMessage()
        {
            // Returns the decoder's single reusable message, whose fields are consistent only
            // right after AddChar reports MessageComplete.
            return message;
        }

        //------- private methods ------------------------------------
        //------------------------------------------------------------
		private bool IsValid()
		{
			int nmrattributes = buffer.Length;

			if(nmrattributes == 0)
				return false;

			return ChecksumOK();
		}
		//------------------------------------------------------------
		private bool ChecksumOK()
		{
			// The bytes are copied out one at a time into a plain array for Crc32.Compute.
			byte[] data = new byte[buffer.Length];
			for(int i = 0; i < buffer.Length; i++)
				data[i] = buffer.GetByte(i);

			try
			{
				// The frame carries its own CRC at the end, and the check passes only when the
				// computation over all bytes, CRC included, yields zero; any exception counts as a
				// failure.
				if(Crc32.Compute(0xedb88320, 0x00000000, data) == 0x00000000)
					return true;
			}
			catch(Exception)
			{
			}
			return false;
		}
		//------------------------------------------------------------
		private bool IsReplyComplete()
		{
            if(buffer.Length > 5 && buffer[buffer.Length - 1] == '>')
            {
                string sub = Encoding.ASCII.GetString(buffer.Data, buffer.Length - 5, 5);
                return FindPrompt(sub).Success;
            }
            return false;
		}
		//------------------------------------------------------------
		private bool IsCommandComplete()
		{
            // The final byte is checked first, before the ten-byte tail is decoded; any exception
            // while slicing that tail counts as incomplete.
            if(buffer[buffer.Length - 1] != ']')
            {
                return false;
            }
            else
            {
                try
                {             
                    string sub = Encoding.ASCII.GetString(buffer.Data, buffer.Length - 10, 10);
                    // The prompt names the port the receiver answers on: that is the control port.
                    Match prompt = FindPrompt(sub);
                    // For example, a tail ending in '[COM3]' yields the match 'COM3]' and sets the
                    // shared ControlPort to 'COM3'.
                    if (prompt.Success) Message.ControlPort = prompt.Value.TrimEnd(']');
				    return prompt.Success;
                }
                catch(Exception)
                {
                    return false;
                }
            }
		}
		
	}
}
