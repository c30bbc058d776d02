/*
 * Reassembles telegrams from a byte stream one byte at a time. Bytes are ignored until the first
 * marker, the fixed-length header is collected and checksum-checked, and then each body chunk is
 * checked when its checksum arrives and appended to one reused Telegram. Completion raises
 * TelegramReceived and resets the state, while any marker or checksum failure resets and empties
 * the telegram.
 */
using System;

namespace IXMETRA.IO
{
	public class TelegramDecoder
	{
		public enum Status { Searching, TestHeader, GoodHeader, FailedHeader,
			 TestBody, GoodBody, FailedBody, CompleteTelegram };
		private Int32 index;

		public TelegramDecoder()
		{
			header = new Bytes();
			body = new Bytes();
			telegram = new Telegram();

			header.Reserve(Telegram.HeaderLen);
			body.Reserve(Telegram.CRCInterval + Telegram.CRCExtra + 2);

			Reset();
		}

		public void Reset()
		{
			SuccessReset();
			telegram.Empty();
		}

		public void AddBytes(Bytes bytes)
		{
			foreach (byte b in bytes) {
				AddByte(b);
			}
		}

		public Status AddByte(byte ch)
		{
			if (inBody) return AddBodyByte(ch);

			Status status = AddHeaderByte(ch);
			if (status == Status.GoodHeader) {
				if (length == 0)
				{
					OnTelegramReceived();
					SuccessReset();
					return Status.CompleteTelegram;
				}
				inBody = true;
				index = 0;
			}

			return status;
		}

		public Telegram Telegram { get { return telegram; } }

		public event TelegramHandler TelegramReceived;

		protected void OnTelegramReceived()
		{
			OnTelegramReceived(telegram);
		}

		public void OnTelegramReceived(Telegram teleOut)
		{
			TelegramHandler d = TelegramReceived;
			if (d != null)
				d(teleOut);
		}

		private void SuccessReset()
		{
			index = 0;
			inBody = false;
			length = 0;
			nInterval = 0;
			nextCRC = 0;

			header.Empty();
			body.Empty();
		}

		private Bytes header;
		private bool inBody;

		private Bytes body;
		private Int32 length;
		private Int32 nInterval;
		private Int32 nextCRC;

		private Telegram telegram;

		private Status AddHeaderByte(byte ch)
		{
			switch (index)
			{
				case 0:
					if (ch != Telegram.First) return Status.Searching;

					telegram.Empty();
					index++;
					header.Add(ch);
					return Status.TestHeader;

				case 1:
					// The failing byte is consumed here, not retried as a new first marker.
					if (ch != Telegram.Second) {
						Reset();
						return Status.FailedHeader;
					}
					index++;
					header.Add(ch);
					return Status.TestHeader;

				default:
					index++;
					header.Add(ch);
					if (index != Telegram.HeaderLen) return Status.TestHeader;

					if (!Telegram.Checksum.Assert(header)) {
						Reset();
						return Status.FailedHeader;
					}

					using (BytesReader s = new BytesReader(header))
					using (OrderedBinaryReader r = new OrderedBinaryReader(s, Telegram.Order)) {
						byte one, two, three;
						try {
							r.ReadByte();
							r.ReadByte();
							one = r.ReadByte();
							two = r.ReadByte();
							three = r.ReadByte();
							length = r.ReadIntAsShort();
						}
						catch (Exception) {
							Reset();
							return Status.FailedHeader;
						}

						telegram.SetHeader(one, two, three);
						telegram.Reserve(length);

						// nInterval counts the intermediate checksums still expected. nextCRC is
						// the data offset where the next chunk ends, for example 100 for a
						// 221-byte body, or the whole length when there is a single chunk.
						nInterval = Telegram.NmrCRC(length) - 1;
						nextCRC = (nInterval > 0) ? Telegram.CRCInterval : length;
					}

					return Status.GoodHeader;
			}
		}

		private Status AddBodyByte(byte ch)
		{
			index++;
			body.Add(ch);

			// index counts data bytes so far plus the current chunk's checksum bytes. For a length
			// of 121, the first chunk is checked at index 102, its 100 bytes are added and index
			// drops to 100. nextCRC then becomes 200, which exceeds 1*100, so nInterval is 0 and
			// the rest ends at index 123.
			bool crc = (nInterval > 0) && (index == (nextCRC + 2));
			if (!crc && index < (length + 2)) return Status.TestBody;

			if (!Telegram.Checksum.Assert(body)) {
				Reset();
				return Status.FailedBody;
			}

			telegram.Add(body.Data, 0, body.Length - 2);
			if (crc) {
				body.Reset();
				index -= 2;
				nextCRC += Telegram.CRCInterval;
				if (nextCRC > (nInterval * Telegram.CRCInterval)) nInterval = 0;

				return Status.GoodBody;
			}

			// Handlers receive the shared Telegram instance, which is emptied when the next
			// telegram starts, so they must copy whatever they keep.
			OnTelegramReceived();
			SuccessReset();
			return Status.CompleteTelegram;
		}
	}
}
