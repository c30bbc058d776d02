/*
 * Decodes the receiver's list of active logs into LL entries and exposes their count and contents.
 * SetFrom clears the list and rejects query messages and messages not typed "LogList". It then
 * reads a count followed by that many fixed-layout records from Message.Data. The nested enums
 * give the numeric codes for ports, message ids, triggers and hold modes. The mask enums split the
 * packed message-type byte into a format and a response flag. If any read throws, the list is
 * reset and false is returned.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	public class LogList : GPSInfo, IWelterexInfo
	{
		/// <summary>
		/// Masks for the packed message-type byte: 0x60 selects bits 5 and 6 for the format, 0x80
		/// selects bit 7 for the response flag.
		/// </summary>
		public enum eTypeMasks : byte {
			format = 0x60,
			responseBit = 0x80,
		};
		
		[FlagsAttribute]
		public enum eFormatType : byte {
			binary  = 0x00,
			ascii   = 0x20,
			NMEA    = 0x40,
			rsrvd   = 0x60,
		};
		
		[FlagsAttribute]
		public enum eRspType : byte {
			originalMsg = 0x00,
			responseMsg = 0x80,
		};
		
		public enum eTrigger : int	{
			ONNEW     = 0,  // output message when the message is generated
			ONCHANGED = 1,  // output message when a new value is generated
			ONTIME    = 2,  // output message at output interval
			ONNEXT    = 3,  // output message on next epoch after command execution
			ONCE      = 4,  // output message once
			ONMARK    = 5,  // output message when an input MARK event occurs
		};

		public enum eHold : int {
			NOHOLD    = 0,
			HOLD      = 1,        
		};

		public enum eMsgId : int {
			GPALM         = 217,
			GPGGA         = 218,
			GPGGALONG     = 521,
			GPGLL         = 219,
			GPGRS         = 220,
			GPGSA         = 221,
			GPGST         = 222,
			GPGSV         = 223,
			GPRMC         = 225,
			GPVTG         = 226,
			GPZDA         = 227,
			RXSTATUSEVENT = 94,
			BESTPOS       = 42,
			BESTXYZ       = 241,
			RANGE         = 43,
			PSRDOP2       = 1163,
			TIME          = 101,
		};

		public enum ePort : int {
			NO_PORTS     = 0,
			COM1_ALL     = 1,
			COM2_ALL     = 2,
			COM3_ALL     = 3,
			THISPORT_ALL = 6,
			FILE_ALL     = 7,
			ALL_PORTS    = 8,
			XCOM1_ALL    = 9,
			XCOM2_ALL    = 10,
			USB1_ALL     = 13,
			USB2_ALL     = 14,
			USB3_ALL     = 15,
			AUX_ALL      = 16,
			XCOM3_ALL    = 17,
			COM4_ALL     = 19,
			ETH1_ALL     = 20,
			IMU_ALL      = 21,
			ICOM1_ALL    = 23,
			ICOM2_ALL    = 24,
			ICOM3_ALL    = 25,
			NCOM1_ALL    = 26,
			NCOM2_ALL    = 27,
			NCOM3_ALL    = 28,
			WCOM1_ALL    = 28,
			COM1         = 32,
			COM2         = 64,
			COM3         = 96,
			USB1         = 1440,
			USB2         = 1696,
			USB3         = 1952,
			ICOM1        = 4000,
			ICOM2        = 4256,
			ICOM3        = 4512,
			USB2_30      = 1726,
		};

		public static String Type = "LogList";
		static public int Ident = 5;  

		private uint numLogs;
		private List<LL> logs;
		
		/// <summary>
		/// Format and response flag split out of one byte; the default value is binary with
		/// originalMsg.
		/// </summary>
		public struct sMsgType {
			public eFormatType format;
			public eRspType    rsp;
		};
		
		public struct LL {
			public ePort 		port;
			public eMsgId 		id;
			public sMsgType 	type;
			public byte 		rsrvd;
			public eTrigger		trigger;
			public TypeHolder<double> period;
			public TypeHolder<double> offset;
			public eHold		hold;
			/// <summary>
			/// Sets starting values for a record before decoding; rsrvd is not touched here.
			/// </summary>
			public void reset() {
				port = ePort.ALL_PORTS;
				id = 0;
				type = new sMsgType();
				trigger = eTrigger.ONCE;
				period = 0.0;
				offset = 0.0;
				hold = eHold.NOHOLD;
			}
		};

		public  LogList()
			: base(Ident, Type, Type)
        {
            Zero(); 
        }
		
        public void Zero()
        {
			numLogs = 0;
			// A new list is allocated rather than cleared, so a list obtained earlier through Logs
			// keeps its old entries.
			logs = new List<LL>();
		}

		public virtual bool SetFrom(Message message)
		{
			Zero();
			
			if (message.IsQuery)
			{ 
				return false;
			}
			
			if (message.GetType() != Type)
			{
				return false;
			}

			bool success = true;

			try
			{
				// data here!
				Bytes bytes = message.Data;
				BytesReader reader = new BytesReader(bytes);
				OrderedBinaryReader b = new OrderedBinaryReader(reader, 
				                                                ByteOrder.PC);
				When = message.When;
				
				// LL is a struct, so the single reused l is copied on each Add; every field is
				// overwritten per record, so nothing carries over between entries.
				LL l = new LL();
				l.reset();
				
				numLogs = b.ReadUInt32 ();
				// The count comes straight from the data; if it exceeds the records present, a
				// read throws and the catch discards everything.
				for (int k=0; k<numLogs; k++) {
					l.port = (ePort)   b.ReadUInt32 ();
					l.id = (eMsgId)    b.ReadUInt16 ();
					sMsgType t = new sMsgType();
					uint temp      =   b.ReadByte ();
					// For example, a type byte of 0xA0 masks to format 0x20 (ascii) and response
					// 0x80 (responseMsg).
					t.format = (eFormatType)(byte)(temp & (uint)eTypeMasks.format);
					t.rsp = (eRspType) (byte)(temp  & (uint)eTypeMasks.responseBit);
					l.type = t;
					l.rsrvd        =   b.ReadByte ();
					l.trigger      = (eTrigger) b.ReadULong ();
					l.period       =   b.ReadDouble ();
					l.offset       =   b.ReadDouble ();
					l.hold         = (eHold) b.ReadULong ();

					logs.Add(l);
				}
			}
			catch(Exception e)
			{
				Zero();
				return false;
			}
			
			return success;
		}

        public uint NumLogs
        {
            get { return numLogs; }
        }
        public List<LL> Logs
        {
            get { return logs; }
        }
        

	}
}
