namespace Lorlerix.API.Device {
	using System;

	using IXMETRA;
	using IXMETRA.IO;


    /// <summary>
    /// A stub that implements <see cref="IDeviceDirect">device direct</see> functionality.
    /// This sends all messages received from the <see cref="Device"/> to the <see cref="TelegramDevice"/> and all messages received from the <see cref="TelegramDevice"/> to the <see cref="Device"/>. 
    /// Use this in the receiving <see cref="Lorlerix.Compact.API.IDevice">module device</see>, and use <see cref="DeviceDirectProxy"/> on the sending side.
    /// </summary>
	public class DeviceDirectStub {
        /// <summary>
        /// The default telegram head one id of the filter.
        /// </summary>
		public const int OneID = 66;

        /// <summary>
        /// The default telegram head two id of the filter.
        /// </summary>
		public const int TwoID = 81;

        /// <summary>
        /// The default time out for the connection.
        /// </summary>
		public const int TimeOut = 10000;


        /// <summary>
        /// The device to link to.
        /// </summary>
		private IDeviceDirect device;

        /// <summary>
        /// The telegram device to link to.
        /// </summary>
		private TelegramDevice teleDevice;

        /// <summary>
        /// The telegram filter to use.
        /// </summary>
		private TelegramFilter filter;

		/// <summary>
		/// Relaying happens only while the proxy reports that send or receive messages are wanted.
		/// It is cleared after TimeOut without a state telegram.
		/// </summary>
		private bool sendReceive;
		private double lastOnMessageTime;


		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceDirectStub() {
			// The proxy uses these same ids by default. Both ends must match or no telegrams pass.
			filter = new TelegramFilter(OneID, TwoID);
			lastOnMessageTime = 0;
		}


		/// <summary>
		/// Set the telegram filter to use.
		/// </summary>
		/// <param name="oneID">The <see cref="Telegram.Head">telegram head</see> one id to filter on.</param>
		/// <param name="twoID">The <see cref="Telegram.Head">telegram head</see> two id to filter on.</param>
		public void SetFilter(int oneID, int twoID) {
			filter.Set(oneID, twoID);
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		public void Cycle() {
			// Acts as a watchdog. The proxy resends its state every 2000 ms, so 10000 ms of
			// silence means it is gone. Example: last state at 3000 ms and now 13500 ms gives
			// 10500, which is over the limit.
			if (Timer.AgeMS - lastOnMessageTime > TimeOut) {
				sendReceive = false;
			}
		}


		/// <summary>
        /// The device to link to.
        /// </summary>
		public IDeviceDirect Device {
			get { return device; }
			set { SetDevice(value); }
		}

		/// <summary>
		/// Re-subscribes both message events to the new device. A null device leaves nothing
		/// attached.
		/// </summary>
		private void SetDevice(IDeviceDirect _device) {
			if (device == _device) return;

			if (device != null) {
				device.MessageReceived -= new MessageHandler(HandleDeviceMessageReceived);
				device.MessageSent -= new MessageHandler(HandleDeviceMessageSent);
			}

			device = _device;

			if (device == null) return;

			device.MessageReceived += new MessageHandler(HandleDeviceMessageReceived);
			device.MessageSent += new MessageHandler(HandleDeviceMessageSent);
		}


		private void HandleDeviceMessageReceived(IMessage message) {
			// Check we are actually connected in with a telegram device.
			if (teleDevice != null) SendMessageReceivedTelegram(message);
		}

		private void HandleDeviceMessageSent(IMessage message) {
			// Check we are actually connected in with a telegram device.
			if (teleDevice != null) SendMessageSentTelegram(message);
		}


		/// <summary>
		/// Serializes the message into the telegram body with StdMessage. The proxy decodes the
		/// Received type with the same format.
		/// </summary>
		private void SendMessageReceivedTelegram(IMessage message) {
			if (!sendReceive) return;

			Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.Received);

			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);

			StdMessage.WriteTo(writer, message);

			writer.Close();

			telegram.Add(bytes);

			teleDevice.SendTelegram(telegram);
		}


		/// <summary>
		/// Same as the received path but tagged Sent, so the proxy raises its MessageSent event.
		/// </summary>
		private void SendMessageSentTelegram(IMessage message) {
			if (!sendReceive) return;

			Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.Sent);

			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);

			StdMessage.WriteTo(writer, message);

			writer.Close();

			telegram.Add(bytes);

			teleDevice.SendTelegram(telegram);
		}


		/// <summary>
        /// The telegram device to link to.
        /// </summary>
		public TelegramDevice TelegramDevice {
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}

		private void SetTeleDevice(TelegramDevice _teleDevice) {
			if (teleDevice == _teleDevice) return;

			if (teleDevice != null) {
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram);
			}

			teleDevice = _teleDevice;

			if (teleDevice != null) {
				teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
			}
		}


		private void HandleTelegram(Telegram telegram) {
			if (!filter.Matches(telegram)) return;

			switch ((RemoteDeviceDirectMessageType)telegram.Head.three) {
				case RemoteDeviceDirectMessageType.SendMessage: {
					HandleSendMessage(telegram);
					break;
				}
				case RemoteDeviceDirectMessageType.State: {
					HandleStateUpdate(telegram);
					break;
				}
			}
		}


		/// <summary>
		/// A message that fails to decode is dropped without notice.
		/// </summary>
		private void HandleSendMessage(Telegram telegram) {
			if (device == null) return;

			OrderedBinaryReader reader = telegram.Reader;

			StdMessage stdMessage = new StdMessage();

			if (!stdMessage.ReadFrom(reader)) return;

			// Send the message received via the telegram to the device attached in the class.
			device.SendMessage(stdMessage);
		}


		private void HandleStateUpdate(Telegram telegram) {
			OrderedBinaryReader reader = telegram.Reader;

			try {
				bool newSendMessages = reader.ReadBoolean();
				bool newReceiveMessages = reader.ReadBoolean();

				// A single flag covers both directions. If either is wanted, both the received and
				// the sent messages are relayed.
				sendReceive = newSendMessages || newReceiveMessages;
			}
			catch (Exception) {}

			// Updated even when the read failed, so a malformed state telegram still keeps the
			// link alive.
			lastOnMessageTime = Timer.AgeMS;
		}
	}
}
