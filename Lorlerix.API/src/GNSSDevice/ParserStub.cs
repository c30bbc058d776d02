/*
 * Runs on the side that produces parser blocks and sends each one as a DataBlock telegram only
 * while a ParserProxy has reported, through a State telegram, that it wants them.
 * HandleStateUpdate stores the received flag and the time it arrived. Cycle clears the flag when
 * no state telegram has arrived within TimeOut ms, so blocks stop once the proxy goes quiet.
 */
using System;


using IXMETRA;
using IXMETRA.IO;
using System.IO;

namespace Lorlerix.API.GNSSDevice
{
	public class ParserStub
	{
		public const int OneID = 66, TwoID = 80, TimeOut = 10000;

		private double lastOnMessageTime = 0.0;
		private bool sendParser = false;

		private TelegramDevice teleDevice;
		private TelegramFilter filter;

		public ParserStub()
		{
			filter = new TelegramFilter();
			filter.Set(OneID, TwoID);
			sendParser = false;
			SendBlocks = true;
		}

		public void Cycle(Object sender, EventArgs args)
		{
			double age = Timer.AgeMS - lastOnMessageTime;
			// With TimeOut 10000 and the proxy repeating its state every 2000 ms, about five
			// missed keep-alives end the sending. A negative age after a clock reset also ends it.
			if (age > TimeOut || age < 0.0)
			{
				sendParser = false;
			}
		}

		public void HandleBlockOut(ParserBlock block)
		{
			if (SendBlocks)
			{
				SendDataBlock(block);
			}
		}

		private void SendDataBlock(ParserBlock block)
		{
			if (!sendParser) return;

			Telegram tele = filter.Create((int)RemoteParserMessageType.DataBlock);
			OrderedBinaryWriter w = tele.CreateWriter(block.BytesRequired);
			block.WriteTo(w);
			teleDevice.SendTelegram(tele);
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
				case RemoteParserMessageType.State: HandleStateUpdate(telegram.Body); break;
			}
		}

		private void HandleStateUpdate(Bytes bytes)
		{
			BytesReader reader = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(reader, Telegram.Order);
			try
			{
				// The proxy's id comes before the flag. A short or malformed body leaves
				// sendParser unchanged, but the receive time below is still refreshed.
				int id = r.ReadInt16();
				sendParser = r.ReadBoolean();
			}
			catch (Exception) { }

			lastOnMessageTime = Timer.AgeMS;
		}

		public bool SendBlocks {get;set;}
	}
}
