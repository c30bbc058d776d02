/*
 * Client-side IObsControl that turns almanac and ephemeris requests into telegrams on a shared
 * TelegramDevice. Each request creates a telegram through the filter with its message type, adds a
 * serialized PRN or Slot where the request needs one, and sends it. Without a device, every
 * request returns without sending anything.
 */
using System.IO;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.API.GNSSDevice
{
	public class ObsControlProxy : IObsControl
	{
		private TelegramDevice teleDevice = null;
		private TelegramFilter filter;

		public ObsControlProxy()
		{
			// Starts with the same IDs as ObsControlStub; SetFilter can change them later.
			this.filter = new TelegramFilter(ObsControlStub.OneID, ObsControlStub.TwoID);
		}

		public void SetFilter(int oneID, int twoID) { filter.Set(oneID, twoID); }

		public void InitForQC() { }

		public void RequestAlmanac()
		{
			if(teleDevice == null) return;
			Telegram teleSV = filter.Create((int)ObsControlMessageType.RequestAlm);
			teleDevice.SendTelegram(teleSV);
		}

		public void RequestEphemerides()
		{
			if (teleDevice == null) return;
			Telegram teleSV = filter.Create((int)ObsControlMessageType.RequestEphemerides);
			teleDevice.SendTelegram(teleSV);
		}

		public void RequestGPSEphemeris(PRN prn)
		{
			if (teleDevice == null) return;
			Telegram teleSV = filter.Create((int)ObsControlMessageType.RequestGPSEphem);
			// The PRN is written into a separate buffer, and the writer is closed before the bytes
			// are added to the telegram.
			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);
			prn.WriteTo(writer);
			writer.Close();
			teleSV.Add(bytes);
			teleDevice.SendTelegram(teleSV);
		}

		public void RequestGlonassEphemeris(Slot slot)
		{
			if (teleDevice == null) return;
			Telegram teleSV = filter.Create((int)ObsControlMessageType.RequestGlonassEphem);
			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);
			slot.WriteTo(writer);
			writer.Close();
			teleSV.Add(bytes);
			teleDevice.SendTelegram(teleSV);
		}

		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}

		/// <summary>
		/// Assigning the same device again is skipped, so the receive handler is attached only once
		/// per distinct device.
		/// </summary>
		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			if (teleDevice == _teleDevice) return;
			teleDevice = _teleDevice;
			if (teleDevice == null) return;
			teleDevice.TelegramReceived += new TelegramHandler(this.HandleTelegramReceived);
		}

		private void HandleTelegramReceived(Telegram telegram)
		{
		}
	}
}
