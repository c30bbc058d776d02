using System;
using System.Text;

using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools
{
	/// <summary>
	/// A standard stream parser.
	/// </summary>
	public class StdStreamParser : IMessageParser
	{
		#region Instance variables
		/// <summary>
		/// Binary collects raw bytes until '$'. MessageBuild collects a sentence. TerminatorSeek
		/// matches the configured terminator after a sentence.
		/// </summary>
		private enum State 
		{
			Binary,
			MessageBuild,
			TerminatorSeek,
		}
		public delegate void BinaryDataHandler(Bytes binaryBytes);

		MessageHandler OnNMEA;
		BinaryDataHandler OnBinary;
		State state;
		int nextTerminatorCharIndex;
		StringBuilder nmeaBuilder;
		StringBuilder binaryBuilder;
		#endregion

		/// <summary>
		/// Event to receive extracted messages.
		/// </summary>
		public event MessageHandler OnMessage
		{
			add { OnNMEA += value; }
			remove { OnNMEA -= value; }
		}

		/// <summary>
		/// Event to receive extracted binary data.
		/// </summary>
		public event BinaryDataHandler BinaryDataReceived
		{
			add { OnBinary += value; }
			remove { OnBinary -= value; }
		}

		/// <summary>
		/// Initialise
		/// </summary>
		public StdStreamParser () 
		{
			terminator = "";
			MoveToBinaryState();
		}

		private string terminator = "";
		/// <summary>
		/// Binary data is forwarded in chunks of this many bytes, and sooner when a '$' arrives.
		/// </summary>
		private int binaryGranularity = 50;

		/// <summary>
		/// The character seqence that is used to indicate the end of a messag and
		/// the start of binary.
		/// </summary>
		public string Terminator
		{
			get { return terminator; }
			set { terminator = value; }
		}

		#region IMessageParser Members
		/// <summary>
		/// Start processing the stream
		/// </summary>
		/// <param name="bytes"></param>
		public void Parse(Bytes bytes)
		{
			try
			{
				// An exception abandons the rest of this chunk, but the state reached so far
				// carries into the next call.
				byte[] Buffer = bytes.SubBytes(0).Data;
				foreach(byte b in Buffer)
				{
					switch(state)
					{
						case State.Binary:
							FeedBinary((char)b);
							break;
						case State.TerminatorSeek:
							FeedTerminator((char)b);
							break;
						default:
							FeedBuild((char)b);
							break;
					}
				}
			}
			catch(Exception) {}
		}
		#endregion

		/// <summary>
		/// How much do we accumulate before we forward binary data.
		/// </summary>
		public int BinaryGranularity 
		{ 
			get { return binaryGranularity; }
			set { binaryGranularity = value; }
		}

		#region State transition logic
		private void FeedBinary(char c)
		{
			// The '$' itself is not stored, so sentences reach StdNMEAMessage without it.
			if(c == '$')
			{
				OutputBinary();
				MoveToBuildState();
				return;
			}	
			
			binaryBuilder.Append(c);
			// A fresh builder is made after each flush, so delivered data is never appended to
			// again.
			if(binaryBuilder.Length >= binaryGranularity)
			{
				OutputBinary();
				binaryBuilder = new StringBuilder();
			}
		}

		private void FeedTerminator(char c)
		{
			// On a mismatch, the partly matched terminator characters plus this one are put back
			// into the sentence.
			if(c != terminator[nextTerminatorCharIndex])
			{
				RestartBuildState(terminator.Substring(0,nextTerminatorCharIndex)+c);
				return;
			}

			// Character matches the next one in the terminator, so move on.
			nextTerminatorCharIndex++;
			if(nextTerminatorCharIndex >= terminator.Length)
			{
				OutputNMEA();
				MoveToBinaryState();
			}
		}

		private void FeedBuild(char c)
		{
			if(CheckForMoveToTerminatorState(c))
			{
				return;
			}
			else if(c == '\n' && nmeaBuilder[nmeaBuilder.Length-1] == '\r')
			{
				/// We hit the CR LF so the message is complete.
				OutputNMEA();

				// Do we want terminator processing?
				if(terminator.Length > 0)
					MoveToBuildState();
				else
					MoveToBinaryState();
			}
			else
			{
				nmeaBuilder.Append(c);
			}
		}

		private void OutputNMEA()
		{
			// The handler is copied first so an unsubscribe between the null check and the call
			// cannot leave it null.
			MessageHandler nmeaHandler = OnNMEA;
			if(nmeaBuilder.Length == 0 || nmeaHandler == null) 
				return;
		
			StdNMEAMessage message = new StdNMEAMessage(nmeaBuilder.ToString());
			nmeaHandler(message);
		}

		private void OutputBinary()
		{
			BinaryDataHandler binaryHandler = OnBinary;
			if(binaryBuilder.Length == 0 || binaryHandler == null) 
				return;
			
			Bytes binaryBytes = new Bytes();
			// Each byte was widened to a char on input, and the builder text is converted back to
			// Bytes here.
			binaryBytes.Add(binaryBuilder.ToString());
			binaryHandler(binaryBytes);
		}

		private void MoveToBinaryState()
		{
			state = State.Binary;
			binaryBuilder = new StringBuilder(binaryGranularity);
		}

		private void MoveToBuildState()
		{
			state = State.MessageBuild;
			nextTerminatorCharIndex = 0;
			nmeaBuilder = new StringBuilder(binaryGranularity);
		}

		private void RestartBuildState(string additionalInput)
		{
			state = State.MessageBuild;
			nextTerminatorCharIndex = 0;
			// Unlike MoveToBuildState, the sentence collected so far is kept and extended.
			nmeaBuilder.Append(additionalInput);
		}

		private bool CheckForMoveToTerminatorState(char c)
		{
			if(terminator.Length == 0)
				return false;

			//Terminator refers to the second mesasge in the pair - the one that can be filtered out.
			if(c != terminator[0])
				return false;

			MoveToTerminatorState();
			// The first terminator character is consumed here, so the match starts at index 1 on
			// the next byte.
			FeedTerminator(c);
			return true;
			}

		private void MoveToTerminatorState()
		{
			state = State.TerminatorSeek;
			nextTerminatorCharIndex = 0;
		}
		#endregion
	}
}
