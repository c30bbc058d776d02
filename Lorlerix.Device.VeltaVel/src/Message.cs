/*
 * Carries one receiver message: a type string, a query flag, the raw payload bytes and timestamps.
 * Encode builds the text command that requests a message of its type, choosing the static DataPort
 * or ControlPort. Reader wraps Data in a fresh reader for decoders.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// For reporting and requesting VeltaVel messages and information which is not supported in IXMETRA.IO
    /// </summary>
	public class Message : GPSMessage
	{
		/// <summary>
		/// Shared by every instance; PortKnown reports whether ControlPort is set.
		/// </summary>
		static public string ControlPort;
		static public string DataPort;

		public bool IsQuery
        {
            get { return isQuery; }
        }

		// Generic message parts - required by basic connectivity 
		public Bytes Data;
		public DateTime When;
		public ushort wnc;
		public uint tow;
		bool forDataPort;
		bool isQuery;
		string type;

		public static bool PortKnown
		{ 
			get {return !string.IsNullOrEmpty(ControlPort);} 
		}

		public Message()
			: this(string.Empty, true, true)
		{
		}

		public Message(string type, bool isQuery)
			: this(type, isQuery, true)
		{
		}

		public Message(string _type, bool _isQuery, bool _forDataPort)
		{
			type = _type;
			Data = null;
			isQuery = _isQuery;
			forDataPort = _forDataPort;
		}
		
		/// <summary>
		/// Returns the type string, not the runtime type; decoders compare it with their own Type
		/// field.
		/// </summary>
		public string GetType()
		{
			return this.type;
		}
		
		/// <summary>
		/// Clears type, query flag and Data but leaves forDataPort, wnc, tow and When unchanged.
		/// </summary>
		public void Reset()
		{
			type    = string.Empty;
			isQuery = true;
			Data    = null;
		}
		
		public void SetType(string _type, bool _isQuery)
		{
			type    = _type;
			isQuery =  _isQuery;
		}
		
		/// <summary>
		/// Setting a type this way always marks the message as not a query.
		/// </summary>
		public void SetType(string type)
		{
			SetType(type, false);
		}

		public void setWnc(ushort _wnc)
		{
			wnc = _wnc;
		}
		public void setWnc(int wnc)
		{
			setWnc((ushort)wnc);
		}
		public void setTow(uint _tow)
		{
			tow = _tow;
		}
		public void setTow(int tow)
		{
			setTow((uint)tow);
		}
		uint version;
		public uint Version
		{
			get { return version; }
			set { version = value; }
		}
		
		public void SetFreeform(Bytes buffer)
		{
			Data = buffer;
			SetType(FreeFormat.Type);
		}

		
		public void SetReply(Bytes buffer)
		{
			Data = buffer;
			SetType(Reply.Type);
		}
		public void SetCommand(Bytes buffer)
		{
			Data = buffer;
			SetType(Oem6Acknowledge.Type);
		}
		
		/// <summary>
		/// Builds "exeSBFOnce,&lt;port&gt;,&lt;type&gt;\r\n"; with ControlPort "COM1", DataPort
		/// "USB1" and a data-port message of type GPSEphem it yields
		/// "exeSBFOnce,USB1,GPSEphem\r\n".
		/// </summary>
		public Bytes Encode()
		{
			Bytes cmds = new Bytes();
			cmds.Reserve (300);
			cmds.Add ("exeSBFOnce");
			cmds.Add(",");			
			string port = ControlPort;
			if ((forDataPort == true) && !string.IsNullOrEmpty(DataPort)) {
				port = DataPort;
			}
			cmds.Add(port);
			cmds.Add(",");			
			cmds.Add(type);
			cmds.Add("\r\n");			
			return(cmds);
		}

        public OrderedBinaryReader Reader
        {
            get { return CreateReader(); }
        }
		

        /// <summary>
        /// Each call makes a new reader positioned at the start of Data, so separate uses of Reader
        /// do not share a read position; returns null when Data is null.
        /// </summary>
        private OrderedBinaryReader CreateReader()
		{
			if (Data == null)
			{
				return null;
			}
			
			BytesReader reader = new BytesReader(Data);
			return new OrderedBinaryReader(reader, ByteOrder.PC);
		}
	}

}
