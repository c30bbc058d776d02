using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using Telegram = IXMETRA.IO.NMEA.Telegram;

namespace IXMETRA.AppDefn {
	namespace IO {
		
		/// <summary>
		/// The NMEAComponent class is a Simple Component node which converts bytes of NMEA telegram into telegrams.
		/// </summary>
		public class NMEAComponent: Component {
			
			/// <summary>
			/// Node which accepts further NMEA telegram bytes
			/// </summary>
			private Node<Bytes> _bytesIO;
			
			/// <summary>
			/// Node which outputs parser blocks in sequence as they are completed
			/// </summary>
			private Node<ParserBlock> _scrollOut;
			
			/// <summary>
			/// Node which outputs decoded telegrams
			/// </summary>
			private Node<Telegram> _nmeaTelegramOut;
			
			/// <summary>
			/// Node which outputs decoded messages
			/// </summary>
			private Node<IMessage> _nmeaMessageOut;
			
			private NMEAParser parser;
			
			/// <summary>
			/// Create the NMEAComponent
			/// </summary>
			/// <param name="threadID">The BufferedThreaded controlling this Component</param>
			public NMEAComponent(int threadID): base(threadID) {
				// The parser must exist before its events are hooked below.
				parser = new NMEAParser();
				
				// In passive buffering mode, incoming bytes are handed to OnNodeBytesIn rather
				// than processed in Cycle.
				_bytesIO = base.AddNode<Bytes>(NodeMode.BufferPassive);
				_bytesIO.SetReceiveAction(OnNodeBytesIn);
				
				_scrollOut = base.AddOutputNode<ParserBlock>();
				_nmeaTelegramOut = base.AddOutputNode<Telegram>();
				_nmeaMessageOut = base.AddOutputNode<IMessage>();
				
				((Parser)parser).BlockOut += _scrollOut.Send;
				// Decoded telegrams and messages go straight to their output nodes from within
				// Parse.
				parser.TelegramDecoded += _nmeaTelegramOut.Send;
				parser.MessageDecoded += _nmeaMessageOut.Send;
			}
			
			/// <summary>
			/// Do main execution cycle
			/// </summary>
			public override void Cycle() {
			}
			
			/// <summary>
			/// Obtain reference to the input node of the Component
			/// </summary>
			public Node<Bytes> BytesIO {
				get {
					return _bytesIO;
				}
			}
			
			/// <summary>
			/// Obtain reference to the scrolling output node of the Component
			/// </summary>
			public Node<ParserBlock> ScrollOut {
				get {
					return _scrollOut;
				}
			}
			
			/// <summary>
			/// Obtain reference to the telegram output node of the Component
			/// </summary>
			/// The referenced output node is connected to the TelegramDecoded event.
			public Node<Telegram> TelegramOut {
				get {
					return _nmeaTelegramOut;
				}
			}

			/// <summary>
			/// Obtain reference to the message output node of the Component
			/// </summary>
			/// The referenced output node is connected to the MessageDecoded event.
			public Node<IMessage> MessageOut {
				get {
					return _nmeaMessageOut;
				}
			}

			/// <summary>
			/// Send bytes into the input node of the Component
			/// </summary>
			/// <param name="bytes">Bytes for forwarding into BytesIO node</param>
			public void SendBytes(Bytes bytes) {
				_bytesIO.Send(bytes);
			}
			
			/// <summary>
			/// Attempts to decode byte stream into full NMEA telegrams. It passes non-empty blocks of bytes to the parser, which sends the stream out in ParserBlocks and raises the decoded telegrams and messages.
			/// </summary>
			/// <param name="bytes">Bytes from the incoming BytesIO node.</param>
			private void OnNodeBytesIn(Bytes bytes) {
				// Empty blocks are dropped before they reach the parser.
				if (bytes.Length > 0) {
					parser.Parse(bytes);
				}
			}
		}
	}
}
