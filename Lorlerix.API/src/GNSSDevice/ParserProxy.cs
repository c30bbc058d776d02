/*
 * Receives parser blocks from a remote ParserStub over a TelegramDevice and raises them through
 * the ParserOutput event, and tells the stub whether anyone is listening. Each subscriber change
 * recomputes sendParser. While sendParser is true, state telegrams carrying proxyID and the flag
 * go out at most once per StateInterval, and Cycle repeats them as a keep-alive. Incoming
 * telegrams must pass the shared OneID/TwoID filter, and only DataBlock messages are decoded and
 * forwarded. Once sendParser is false, no state is sent, so the stub stops after its own TimeOut.
 */
using System;

using IXMETRA.IO;
using System.IO;
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
	public class ParserProxy
	{
		public const int StateInterval = 2000;

		private int proxyID;
		private double lastStateMessageTimeMS = 0.0;

		private bool sendParser = false;

		private ParserBlockHandler parserOutput;

		private TelegramDevice teleDevice = null;
		private TelegramFilter filter;

		public ParserProxy()
		{
			proxyID = Number.RandomInt(0, 1000);

			filter = new TelegramFilter();
			filter.Set(ParserStub.OneID, ParserStub.TwoID);

			sendParser = false;
		}

		#region IModule Members

		public void Cycle(Object sender, EventArgs args)
		{
			SendParserState();
		}

		#endregion

		public event ParserBlockHandler ParserOutput
		{
			add 
			{ 
				parserOutput += value;
				// A change in subscribers may flip sendParser. The resulting state telegram can
				// still be held back by the StateInterval throttle, and then Cycle sends it on a
				// later call.
				CheckParser(); 
			}
			remove 
			{ 
				parserOutput -= value; 
				CheckParser(); 
			}
		}

		public void SendParserBlock(ParserBlock block)
		{
			ParserBlockHandler handler = parserOutput;
			if (handler != null)
				handler(block);
		}

		private void CheckParser()
		{
			bool send = (parserOutput != null);
			if (sendParser != send)
			{
				sendParser = send;
				SendParserState();
			}
		}

		private void SendParserState()
		{
			if (teleDevice == null) return;

			// With StateInterval 2000, a call 1500 ms after the last send returns early and a call
			// 2500 ms after it sends. A zero or negative age, such as after a clock reset, lets
			// the send through.
			double age = Timer.AgeMS - lastStateMessageTimeMS;

			if (age < StateInterval && age > 0.0)
			{
				return;
			}

			if (!sendParser) return;

			Telegram tele = filter.Create((int)RemoteParserMessageType.State);
			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, Telegram.Order);
			// The stub reads these fields in the same order: an Int16 id, then a boolean.
			writer.WriteIntAsShort(proxyID);
			writer.Write(sendParser);
			writer.Close();
			tele.Add(bytes);
			teleDevice.SendTelegram(tele);
			lastStateMessageTimeMS = Timer.AgeMS;
		}

		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}

		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			if (teleDevice == _teleDevice) return;

			if (teleDevice != null) teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram);
			teleDevice = _teleDevice;
			if (teleDevice != null) teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
		}

		private void HandleTelegram(Telegram telegram)
		{
			if (!filter.Matches(telegram)) return;

			switch ((RemoteParserMessageType)telegram.Head.three)
			{
				case RemoteParserMessageType.DataBlock: HandleDataBlockMessage(telegram.Body); break;
			}
		}

		private void HandleDataBlockMessage(Bytes bytes)
		{
			BytesReader reader = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(reader, Telegram.Order);
			ParserBlock block = new ParserBlock("");
			// A block is raised only when ReadFrom reports that the body decoded.
			if (block.ReadFrom(r))
			{
				SendParserBlock(block);
			}
		}

	}
}
