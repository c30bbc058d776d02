/*
 * Represents one receiver message, either built for sending from a type and parameters or parsed
 * from a decoded line. A received line is split on commas. The first word is the type, matched
 * against the registered suffixes to get an ident, and the remaining words become trimmed
 * parameters. A type starting with "$@" instead triggers parsing of consecutive binary SBF blocks,
 * and XML text is loaded into an XmlDocument for path lookups. The ident is -1 for invalid, -2 for
 * a message-start line, 0 for an unknown type that may still be valid, or a registered ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using System.Text;

using IXMETRA.IO;
using IXMETRA.AppDefn;

using Lorlerix.API.Device;
using Lorlerix.API.Tools;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
	internal class Message : Lorlerix.API.CorrectionDevice.ILBandMessage, IMessage
	{
		/// <summary>
		/// Marks a type that contains "$L" and ends with a registered type. LBR1Component uses such
		/// lines only to carry ResponseInfo.
		/// </summary>
		private const int cMessageStart = -2;

		#region Description

		public string Description
		{
			get { return string.Format("Septentrio LBR1 '{0}' message", type); }
		}

		#endregion

		public static string XMLHeader;
		public static string SBFSynch;
		static Message()
		{
			XMLHeader = "<?xml";
			SBFSynch  = "$@";

			// Matching is by upper-case suffix, so for example both "lstLBandBeams" and
			// "setLBANDBEAMS" resolve to BeamTable.ID.
			Register(BeamTable.ID, "LBANDBEAMS");
			Register(CurrentBeam.ID, "LBANDSELECTMODE");
			Register(StationList.ID, "LORLERIXREFERENCESTATION");
			Register(StationAccess.ID, "LORLERIXREFERENCESTATIONS");
			Register(LorlerixAccess.SubscriptionID, "LORLERIXSUBSCRIPTION");
			Register(CopyConfig.ID, "COPYCONFIGFILE");
		}

		public class MessageIdent
		{
			private int ident;
			private string type;
			public MessageIdent(int _ident, string _type)
			{
				ident = _ident;
				type = _type;
			}
			public int Ident { get { return ident; } }
			public string Type { get { return type; } }
		}
		private static List<MessageIdent> MessageIdents = new List<MessageIdent>();

		private bool isQuery;
		private int ident;
		private string type;
		private List<string> param;
		private Bytes fullContent;

		private XmlDocument xml;
		private XmlDecoder xmlDecoder;

		public static void Register(int ident, string type)
		{
			MessageIdents.Add(new MessageIdent(ident, type.ToUpper()));
		}

		public Message()
		{
			param = new List<string>();
			Reset();
		}

		/// <summary>
		/// Used for outgoing messages: the type is kept exactly as given, and its ident is resolved
		/// the same way as for received lines.
		/// </summary>
		public Message(string _type, bool _isQuery)
		{
			type      = _type;
			param     = new List<string>();

			isQuery   = _isQuery;
			ident     = GetIdent(type);
			fullContent = new Bytes();
		}

		#region IMessage Members

		/// <summary>
		/// Determines if a received message is a query
		/// </summary>
		public bool IsQuery
		{
			get { return isQuery; }
		}

		/// <summary>
		/// The ident of this message which appears to match a specific Septentrio message format.
		/// </summary>
		public int Ident
		{
			get { return ident; }
		}

		public int Count
		{
			get { return param.Count; }
		}

		public string this[int i]
		{
			get { return param[i]; }
		}

		/// <summary>
		/// Puts the message back into the invalid state: ident -1, no XML, no SBF blocks, empty
		/// content and no parameters. ResponseInfo and TimeStamp are left as they were.
		/// </summary>
		public void Reset()
		{
			type = string.Empty;
			xml = null;
			xmlDecoder = null;
			sbf = new List<SBFBlock>();
			isQuery = false;
			ident = -1;
			fullContent = new Bytes();
			ResetParam();
		}

		/// <summary>
		/// Any load failure resets the message, so malformed XML gives an invalid message, which
		/// Decoder reports as Corrupt.
		/// </summary>
		public void SetFromXML(string msg)
		{
			Reset();

			if (string.IsNullOrEmpty(msg)) return;

			try
			{
				fullContent.Add(msg);

				xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.LoadXml(msg);
			}
			catch (Exception)
			{
				Reset();
			}
		}

		public void SetFromDecoder(string msg)
		{
			SetFromDecoder(new Bytes(msg));
		}

		public void SetFromDecoder(Bytes msg)
		{
			Reset();

			if (msg == null || msg.Length == 0) return;
			
			string text = msg.DirectString();
			string[] words = text.Split(',');
			int n = words.Length;

			SetType(words[0].Trim());
			if (!IsValid) return;

			// check for Septentrio binary format messages
			if (HasSBFSynch())
			{
				int synchByteIndex = words[0].IndexOf(SBFSynch);
				// The type is the trimmed first word and already starts with the sync, so a
				// positive index here means only leading whitespace comes before it. Those bytes
				// are cut so that the first block starts at '$'.
				if (synchByteIndex > 0)	// only embedded in front part of response (from Update Current Channel Params)
					msg = msg.SubBytes(synchByteIndex);

				SBFBlock block = null;
				// Blocks are parsed back to back, each advancing by its length, until one fails to
				// parse or its CRC does not match. That last block is discarded.
				do
				{
					block = new SBFBlock(msg);
					msg = msg.SubBytes(block.BytesConsumed);
					if (block != null && block.IsValid)
						sbf.Add(block);
				} while (block != null && block.IsValid);
			}
			else
			{
				fullContent.Add(text);

				// Whitespace and then surrounding quotes are stripped. For example, `LBandBeams,
				// "User1", 1545000000` gives the type "LBandBeams" and the parameters "User1" and
				// "1545000000".
				for (int i = 1; i < n; i++)
				{
					param.Add(words[i].Trim().Trim('"'));
				}
			}
		}

		public void SetType(string _type, bool _isQuery)
		{
			Reset();
			
			if (string.IsNullOrEmpty(_type)) return;

			type = _type;
			// ResponseInfo takes the type text, which LBR1Component keeps from message-start
			// lines.
			ResponseInfo = type;
			isQuery = _isQuery;
			ident = GetIdent(type);
		}

		/// <summary>
		/// Sets the type of a Septentrio LBR1 receiver message
		/// </summary>
		/// <param name="type">
		/// The message type. 
		/// </param>
		public void SetType(string type)
		{
			SetType(type, false);
		}

		/// <summary>
		/// Converts the numeric value of the param at the i'th position.
		/// </summary>
		/// <param name="i">The index into the param list/array.</param>
		/// <returns>A 32-bit signed integer that is equivalent to the param at index 'i' param.</returns>
		public int GetIntParam(int i)
		{
			int value = 0;
			string param = this.param[i];

			if (param.StartsWith("baud", StringComparison.OrdinalIgnoreCase))
				param = param.Remove(0, 4);
			
			if (!StringTo.Int(param, ref value))
				return GetEmbeddedInt(param);
			
			return value;
		}

		/// <summary>
		/// Converts the numeric value of the param at the i'th position.
		/// </summary>
		/// <param name="i">The index into the param list/array.</param>
		/// <returns>A 32-bit signed integer that is equivalent to the hex param at index 'i' param.</returns>
		public int GetHexParam(int i)
		{
			// Returns -1 on failure, which looks the same as a real value of -1.
			int value = 0;
			if (!StringTo.Int(this.param[i], System.Globalization.NumberStyles.HexNumber, null, ref value))
				return -1;

			return value;
		}

		public double GetDoubleParam(int i)
		{
			// Returns -1.0 on failure, which looks the same as a real value of -1.0.
			double value = 0;
			if (!StringTo.Double(this.param[i], ref value))
				return -1.0;

			return value;

		}

		public string GetXMLValue(string path)
		{
			// The decoder is created on the first lookup and reused for later lookups on the same
			// XML.
			if (xmlDecoder == null)
				xmlDecoder = new XmlDecoder(xml);

			return xmlDecoder.GetAttributeValue(path);
		}

		public void ResetParam()
		{
			param.Clear();
		}

		public void AddParam(string text)
		{
			param.Add(text);
		}

		/// <summary>
		/// For example, type "setLBANDSELECTMODE" with the parameters manual, Lorlerix and A1 gives
		/// "lbr:setLBANDSELECTMODE,manual,Lorlerix,A1\r\n". The same text is also stored as
		/// Content.
		/// </summary>
		public string Encode()
		{
			StringBuilder sb = new StringBuilder();
			sb.Capacity = 300;
			sb.Append("lbr:");
			sb.Append(type);

			int count = param.Count;
			for (int i = 0; i < count; i++)
			{
				sb.Append(",");
				sb.Append(param[i]);
			}
			sb.Append("\r\n");
			fullContent.Reset();
			fullContent.Add(sb.ToString());
			return sb.ToString();
		}
	
		public bool IsValid
		{
			// Unknown types have ident 0, so they also count as valid, as do SBF and message-start
			// lines.
			get { return ident > -1 || xml != null || IsSBF || IsMessageStart; }
		}

		public bool IsMessageStart
		{
			get { return ident == cMessageStart; }
		}
		#endregion

		private bool HasSBFSynch()
		{
			int synchLen = SBFSynch.Length;
			if (type.Length < synchLen) return false;
			return type.Substring(0, SBFSynch.Length) == SBFSynch;
		}

		public bool IsXML
		{
			get 
			{
				if (xml != null) return true;
				int len = XMLHeader.Length;
				if (type.Length < len) return false;
				return type.Substring(0, XMLHeader.Length) == XMLHeader; 
			}
		}

		public bool IsSBF
		{
			get 
			{
				if (sbf.Count > 0) return true;
				return HasSBFSynch();
			}
		}

		private List<SBFBlock> sbf = new List<SBFBlock>();
		public List<SBFBlock> SBF { get { return sbf; } }

		internal class SBFReader
		{
			private OrderedBinaryReader reader;
			public SBFReader(Bytes buffer)
			{
				reader = new OrderedBinaryReader(new BytesReader(buffer));
			}
			public SBFReader(SBFBlock sbf)
			{
				reader = new OrderedBinaryReader(new BytesReader(sbf.Data));
			}
			public byte ReadByte()      { return reader.ReadByte(); }
			public ushort ReadUShort()  { return reader.ReadUShort(); }
			public ushort ReadUInt16()  { return reader.ReadUInt16(); }
			public uint ReadULong()     { return reader.ReadULong(); }
			public float ReadFloat()    { return reader.ReadSingle(); }
			public short ReadShort()    { return reader.ReadInt16(); }
		}

		/// <summary>
		/// The header is read in this order: "$@", CRC, an ID word, the length, then two more
		/// fields. The low 13 bits of the ID word are the block number and the top 3 bits the
		/// revision, so 0x4FB5 gives block 4021, revision 2.
		/// </summary>
		internal class SBFBlock
		{
			private UInt16 crc;
			private int    blockNumber;
			private int    blockRevision;
			private int    length; // we don't support Length32 since we don't use those messages at all
			private UInt32 tow;
			private int    wnc;
			private Bytes  data;
			private bool   crcOK;
			private bool   isValid;

			public SBFBlock(Bytes buffer)
			{
				crcOK = false;
				isValid = false;
				try
				{
					BytesConsumed = 0;

					SBFReader reader = new SBFReader(buffer);

					if (reader.ReadByte() != '$') return;
					if (reader.ReadByte() != '@') return;

					crc = reader.ReadUShort();

					uint s32 = reader.ReadUInt16();
					blockNumber   =  ((int)s32 & 0x1fff);
					blockRevision = (((int)s32 & 0xe000) >> 13);

					length = reader.ReadUInt16();

					tow = reader.ReadULong();
					wnc = reader.ReadUShort();
					// Data is the whole block from its "$@" start, length bytes long, and
					// BytesConsumed takes that length so the next block starts right after it. An
					// exception leaves the block invalid with BytesConsumed at 0.
					data = buffer.SubBytes(0, length);
					BytesConsumed += length;

					crcOK = ChecksumOK();
				
					isValid = crcOK;
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine("LBR1 CTRL - error decoding SBF: " + e.Message);
				}
			}

			public int BlockNumber   { get { return blockNumber;   } }
			public int BlockRevision { get { return blockRevision; } }
			public Bytes Data        { get { return data;          } }
			public bool IsValid      { get { return isValid;       } }

			public int BytesConsumed { get; private set; }

			private bool ChecksumOK()
			{
				try
				{
					UInt16 calculated = CRC.StdCCITTNonReverse.Calculate(data, 4, length);
					return calculated == crc;
				}
				catch (Exception) { }

				return false;
			}
		}

		internal class XmlDecoder
		{
			XmlElement           xml;
			XmlNode              ns;
			XmlNamespaceManager  nsmgr;

			public XmlDecoder(XmlDocument _xml)
			{
				// If the root element has a default namespace, it is bound to the prefix "NS" so
				// that XPath paths can reach elements in it.
				xml = _xml.DocumentElement;

				nsmgr = new XmlNamespaceManager(_xml.NameTable);
				ns = xml.Attributes.GetNamedItem("xmlns");
				if (ns != null)
				{
					nsmgr.AddNamespace("NS", ns.InnerText);
				}
			}

			/// <summary>
			/// Gets the value of an Attribute in XML
			/// Example : GetAttributeValue("/BeamTable/BeamInfo/Name")
			/// </summary>
			public string GetAttributeValue(string path)
			{
				try
				{
					// The last path segment is the attribute name and the rest is the element
					// path. "/BeamTable/BeamInfo/Name" reads Name from the first
					// /BeamTable/BeamInfo node, which becomes "/NS:BeamTable/NS:BeamInfo" when a
					// namespace exists. A missing node or attribute returns an empty string.
					if (path[0] != '/')
						path = "/" + path;

					int slash = path.LastIndexOf('/');

					string attribute = path.Substring(0, slash);
					string param = path.Substring(slash + 1);

					if (ns != null)
					{
						attribute = attribute.Replace("/", "/NS:"); // prefixes the namespace
					}


					XmlNode node = xml.SelectSingleNode(attribute, nsmgr);
					XmlNode attr = node.Attributes.GetNamedItem(param);
					return attr.InnerText;
				}
				catch (Exception)
				{
				}
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Returns the first registered ident whose type the upper-cased type ends with, or
		/// cMessageStart if that type also contains "$L". Other types starting with "--", "$--" or
		/// "$L" followed by ';', ':' or '?' are invalid.
		/// </summary>
		private static int GetIdent(string type)
		{
			int    len  = MessageIdents.Count;
			string find = type.ToUpper();
			for (int i = 0; i < len; i++)
			{
				if (find.EndsWith(MessageIdents[i].Type))
				{
					if (find.Contains("$L")) return cMessageStart;
					return MessageIdents[i].Ident;
				}
			}
			
			Match m = reInvalid.Match(type);
			if (m.Success) return -1;
			
			return 0; // unknown but _may_ be valid
		}

		static Regex reInvalid = new Regex("^\\${0,1}--|^\\$L(;|:|\\?)");

		private static int GetEmbeddedInt(string value)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0, count = value.Length; i < count; i++)
			{
				char c = value[i];
				if (c >= '0' && c <= '9')
					sb.Append(c);
			}
			int param = -1;
			StringTo.Int(sb.ToString(), ref param);
			return param;
		}

		/// <summary>
		/// The raw content of the message.
		/// </summary>
		public Bytes Content { get { return fullContent; } set { fullContent = value.Clone(); } }

		/// <summary>
		/// SetType sets this value, and LBR1Component overwrites it on each decoded message from
		/// the last message-start line.
		/// </summary>
		public string ResponseInfo { get; set; }
		public System.DateTime TimeStamp { get; set; }
	}
}
