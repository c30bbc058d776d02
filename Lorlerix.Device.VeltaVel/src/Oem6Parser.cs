using System;
using System.Runtime.CompilerServices;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Parser to process incoming Oem6 GNSS device messages and interact with
	/// the Welterex Decoder
	/// </summary>
	public class Oem6Parser : IXMETRA.IO.Parser, IMessageParser 
    {
        /// <summary>
        /// These three fields are static, so every Oem6Parser instance shares one acknowledgement
        /// state; a second parser would see and reset the first one's partial ack.
        /// </summary>
        static IXMETRA.IO.Bytes parsedBytes = new IXMETRA.IO.Bytes();
        static bool cmdComplete = false;
        static string ack = "";
		public delegate void AckCommandHandler(string cmd);
		string parserName;
		GPSInfoHandler gpsInfoHandler;
		AckCommandHandler ackCommandHandler;
		MessageHandler onMessage;
		Decoder decoder;
		IXMETRA.IO.Bytes messageBytes;

        /// <summary>
        /// The full acknowledgement marker; sPartial is the same text without the leading CR LF, so
        /// a block holding only the tail of an ack is still accumulated.
        /// </summary>
        const string sACK = "\r\n\r\n<OK\r\n[COM3]";
        const string sPartial = "\r\n<OK\r\n[COM3]";
        const string sCR = "\r\n";

		/// <summary>
		/// Create a new Oem6Parser as a named device
		/// </summary>
		/// <param name="parserName">the name of the device</param>
		public Oem6Parser(string parserName)
		{
			this.parserName = parserName;
			decoder = new Decoder();
			messageBytes = new IXMETRA.IO.Bytes();
			messageBytes.Capacity = Decoder.MaxMessageSize + 1;

			DecodeNBF = true;
			DecodeReplies = true;
		}

		/// <summary>
		/// Set to true to decode and handle NBF data messages;  
		/// defaults to true
		/// </summary>
		public bool DecodeNBF { get; set; }

		/// <summary>
		/// Set to true to decode and handle NBF reply to command messages;
		/// defaults to true
		/// </summary>
		public bool DecodeReplies { get; set; }

        /// <summary>
        /// This function may be called even when the decoder is in 
        /// an error state, because another message byte or two may re-sync
        /// the decoder and take it out of the error state. 
        /// </summary>
		public override void Parse(Bytes bytes)
		{
            // Ack detection works on the text of the whole block before the byte-by-byte decode
            // below, so ackCommand is ready when the decoder reports the matching acknowledge
            // message in this same block.
            string s = bytes.DirectString();
            string ackCommand = "";
            if (!cmdComplete && s.Contains(sACK))
            {
                // complete ack found in block
                parsedBytes = new IXMETRA.IO.Bytes(s.Remove(s.IndexOf(sACK), sACK.Length));
                cmdComplete = true;
                // The acknowledged command is the text before the marker; the block may go on
                // with the binary log and further replies, whose "[COM3]" is no part of it.
                ackCommand = s.Substring(0, s.IndexOf(sACK));
            }
            else if (!cmdComplete && (s.Equals(sPartial) || s.EndsWith(sCR)))
            {
                // add bytes until ACK string received
                ack += s;
                // Pieces ending in CR LF are joined until the joined text holds the full marker;
                // nothing here limits how long ack can grow if the marker never arrives.
                if (ack.Contains(sACK))
                {
                    parsedBytes = new IXMETRA.IO.Bytes(ack.Remove(ack.IndexOf(sACK), sACK.Length));
                    cmdComplete = true;
                    ackCommand = ack.Substring(0, ack.IndexOf(sACK));
                    ack = "";
                }
            }

			try
			{
                for (int i = 0, count = bytes.Length; i < count; i++)
				{
					byte b = bytes[i];
					// AddChar returns the decoder state after this byte; messageBytes mirrors the
					// bytes of the message being built and is emptied whenever the decoder starts
					// over or fails.
					switch ( decoder.AddChar((sbyte)b) )
					{
					case GPSRxDecoder.Status.Searching:
						messageBytes.Add(b);
						AddUnknown(b);
						break;
					case GPSRxDecoder.Status.Empty:
						messageBytes.Empty();
						AddSearching(b);
						break;
					case GPSRxDecoder.Status.Error:
						messageBytes.Empty();
						AddBad(b);
						break;
					case GPSRxDecoder.Status.Complete:
						messageBytes.Add(b);

						GPSMessage m1 = decoder.GetMessage();
                        SendMessage(m1);

						// get message size
						byte[] messageSize = new byte[2];
						// Bytes 4 and 5 of the collected message hold the length in the PC byte
						// order; masking with 0x1fff keeps the low 13 bits, so 0xE01A gives 26.
						messageSize[0] = messageBytes[4];
						messageSize[1] = messageBytes[5];
						int messageLength = ByteOrder.PC.GetUShort(messageSize);
						messageLength &= 0x1fff;

						string type = m1.GetType();

						// The ack handler fires for any acknowledged command without "LOG", and
						// for LOG commands only when they also contain "COM".
						if (type == Oem6Acknowledge.Type)
						{
                            // if command is to receiver, invoke onAckCmd event.
                            if (!ackCommand.Contains("LOG"))
                            {
								// Handler fields are copied to a local before the null check so a
								// concurrent unsubscribe cannot null them between the check and
								// the call.
								AckCommandHandler h1 = ackCommandHandler;
								if (h1 != null)
								{
									h1(ackCommand);
								}
                            }
                            else if (ackCommand.Contains("COM"))
                            {
								AckCommandHandler h1 = ackCommandHandler;
								if (h1 != null)
								{
									h1(ackCommand);
								}
                            }
						}

						AddMessage(b, type);
						
						GPSInfo g1 = null;
						if (DecodeReplies || DecodeNBF)
						{
							g1 = decoder.DecodeMessage(m1);
						} 
						if (g1 != null)
						{
							GPSInfoHandler h1 = gpsInfoHandler;
							if (h1 != null)
							{
								h1(g1);
							}
						}

						MessageHandler m = onMessage;
                        // The ack message is passed on only once per completed ack; clearing
                        // cmdComplete and ack afterwards lets the next command be detected.
                        if (cmdComplete && type == Oem6Acknowledge.Type)
                        {
							parsedBytes.DirectString();
							StdMessage p = new StdMessage(type, parsedBytes);
							if (m != null) m(p);
                            cmdComplete = false;
                            ack = "";
                        }

						messageBytes.Empty();
						break;
					}
				}
			}

			catch (Exception)  
			{
				// Any exception ends the current block; bytes after the failing one are not
				// decoded, and the decoder command count is reset.
				decoder.CmdCount = 0;
			}

			// Flush runs whether or not decoding threw.
			Flush();
		}

		/// <summary>
		/// The VeltaVel decoder.
		/// </summary>
		public Decoder Decoder
		{
			get
			{
				return decoder;
			}
		}

		public event MessageHandler OnMessage
        {
            add
            {
                onMessage += value;
            }
            remove
            {
                onMessage -= value;
            }
        }

		public event GPSInfoHandler OnGPSInfo 
		{ 
			// Only the GPS info and ack events lock on add and remove; OnMessage does not.
			[MethodImpl(MethodImplOptions.Synchronized)] add { gpsInfoHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { gpsInfoHandler -= value; }
		}

		public event AckCommandHandler onAckCmd 
		{ 
			[MethodImpl(MethodImplOptions.Synchronized)] add { ackCommandHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { ackCommandHandler -= value; }
		}
	}
}
