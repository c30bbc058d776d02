/*
 * Turns the parser's current text into an NMEA telegram and then into a message object, raising an
 * event after each step. The first builder that accepts the telegram type builds the message,
 * checked in the order GGA, GSV, VTG, HDT, ADQ; any unrecognized type becomes a generic Message.
 * The last result is kept in a field for GetMessage and GetMessageDesc.
 */
using System;

namespace IXMETRA.IO.NMEA
{
	public class NMEAParser : TextParser
	{
		public event TelegramCallback TelegramDecoded;
		public event MessageCallback MessageDecoded;

		private IMessage message;
		private GGAMessage.Builder gga;
		private GSVMessage.Builder gsv;
		private VTGMessage.Builder vtg;
		private HDTMessage.Builder hdt;
		private ADQMessage.Builder adq;

		public NMEAParser() : base()
		{
			gga = new GGAMessage.Builder();
			gsv = new GSVMessage.Builder();
			vtg = new VTGMessage.Builder();
			hdt = new HDTMessage.Builder();
			adq = new ADQMessage.Builder();
		}

		public override string GetMessageDesc()
		{
			return "NMEA " + message.Type + " Telegram";
		}

		public override object GetMessage()
		{
			return message;
		}

		public override bool ValidateText()
		{
			string s = Text;

			Telegram telegram = Telegram.CreateFromString(s);
			if (telegram == null)
				return false;
			// Raised before message building, so listeners get the telegram even when the builder
			// then fails.
			OnTelegramDecoded(telegram);

			if (gga.Accepts(telegram.Type))
				message = gga.Construct(telegram);
			else if (gsv.Accepts(telegram.Type))
				message = gsv.Construct(telegram);
			else if (vtg.Accepts(telegram.Type))
				message = vtg.Construct(telegram);
			else if (hdt.Accepts(telegram.Type))
				message = hdt.Construct(telegram);
			else if (adq.Accepts(telegram.Type))
				message = adq.Construct(telegram);
			else
				message = new Message(telegram);

			// A builder may return null; the field then holds null and no MessageDecoded event is
			// raised.
			if (message == null) return false;

			OnMessageDecoded(message);
			return true;
		}

		public virtual void OnTelegramDecoded(Telegram telegram)
		{
			// Copying the delegate first means that an unsubscribe on another thread, between the
			// check and the call, can't cause a call through null.
			TelegramCallback callbk = TelegramDecoded;
			if (callbk == null) return;
			callbk(telegram);
		}

		public virtual void OnMessageDecoded(IMessage message)
		{
			MessageCallback callbk = MessageDecoded;
			if (callbk == null) return;
			callbk(message);
		}
	}
}
