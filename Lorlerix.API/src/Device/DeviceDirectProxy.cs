namespace Lorlerix.API.Device {
	using IXMETRA;
	using IXMETRA.IO;


    /// <summary>
    /// A proxy that implements the device direct interface but sends all messages for sending to the telegram device to be handled by the implemented device on the other side of the telegram device
    /// (via the <see cref="DeviceDirectStub"/>) and a side channel to receive all messages from the implemented device.
    /// Use this in the sending <see cref="Lorlerix.Compact.API.IModule">module</see>, and use <see cref="DeviceDirectStub"/> on the receiving side.
    /// </summary>
	public class DeviceDirectProxy : IDeviceDirect {
        /// <summary>
        /// The delay between sending state messages in ms.
        /// </summary>
		public const int StateInterval = 2000;


        /// <summary>
        /// The telegram device to link to.
        /// </summary>
		private TelegramDevice teleDevice;

        /// <summary>
        /// The telegram filter to use.
        /// </summary>
		private TelegramFilter filter;

        /// <summary>
        /// The last time a state message was sent.
        /// </summary>
		private double lastStateMessageTimeMS;

        /// <summary>
        /// Are send messages turned on.
        /// </summary>
		private bool sendMessages;

        /// <summary>
        /// Are receive messages turned on.
        /// </summary>
		private bool receiveMessages;

		/// <summary>
		/// The backing delegates for the custom event accessors. Whether they are null tells what
		/// the remote side has to relay.
		/// </summary>
		private MessageHandler messageReceived;
		private MessageHandler messageSent;


		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceDirectProxy() {
			sendMessages = false;
			receiveMessages = false;

			// These ids have to match the Stub in order to talk with it.
			filter = new TelegramFilter(DeviceDirectStub.OneID, DeviceDirectStub.TwoID);
		}


		/// <summary>
		/// Set the telegram filter to use.
		/// </summary>
		/// <param name="oneID">The <see cref="Telegram.Head">telegram head</see> one id to filter on.</param>
		/// <param name="twoID">The <see cref="Telegram.Head">telegram head</see> two id to filter on.</param>
		public void SetFilter(int oneID, int twoID) {
			// Both flags are reset and then derived again from the current subscribers, so
			// state telegrams continue on the new filter.
			sendMessages = false;
			receiveMessages = false;
			filter.Set(oneID, twoID);
			CheckDevice();
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		public void Cycle() {
			SendState();
		}


		/// <summary>
		/// Derives the wanted directions from the current subscribers and pushes the state.
		/// SendState is still rate limited.
		/// </summary>
		private void CheckDevice() {  
			bool newSendMessages = messageSent != null;
			bool newReceiveMessages = messageReceived != null;

			if (sendMessages != newSendMessages) sendMessages = newSendMessages;
			if (receiveMessages != newReceiveMessages) receiveMessages = newReceiveMessages;

			SendState();
		}


		private void SendState() {
			// Check we are actually connected in with a telegram device.
			if (teleDevice == null) return;
			// Wait the controlled state interval before sending this again. We send it regardless of whether it changed or not, 
			// because this in combination with a watchdog allows for robust checking of this feature.
			if (Timer.AgeMS - lastStateMessageTimeMS < StateInterval) return;
			// No point sending this if it is the default state.
			if (!sendMessages && !receiveMessages) return;

			Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.State);

			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);

			// The stub reads these two booleans in this same order.
			writer.Write(sendMessages);
			writer.Write(receiveMessages);

			writer.Close();

			telegram.Add(bytes);

			teleDevice.SendTelegram(telegram);

			// Only stamped after an actual send, so a skipped call does not delay the next state.
			lastStateMessageTimeMS = Timer.AgeMS;
		}


		/// <summary>
		/// Send a message to the device on the other side of the telegram device.
		/// </summary>
		/// <param name="message">The message to send.</param>
		public void SendMessage(IMessage message) {
			// Check we are actually connected in with a telegram device.
			if (teleDevice == null) return;

			Telegram telegram = filter.Create((int)RemoteDeviceDirectMessageType.SendMessage);

			Bytes bytes = new Bytes();
			BytesWriter stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream);

			StdMessage.WriteTo(writer, message);

			writer.Close();

			telegram.Add(bytes);

			teleDevice.SendTelegram(telegram);
		}


		/// <summary>
		/// A new message has been received handler.
		/// </summary>
		public event MessageHandler MessageReceived {
			// Each change of subscriber re-evaluates the state, so the stub starts or stops
			// relaying.
			add {
				messageReceived += value;
				CheckDevice();
			}
			remove {
				messageReceived -= value;
				CheckDevice();
			}
		}

		private void OnMessageReceived(IMessage message) {
			messageReceived?.Invoke(message);
		}


		/// <summary>
		/// A message has been sent handler.
		/// </summary>
		public event MessageHandler MessageSent {
			// Same as MessageReceived, for the sent direction.
			add {
				messageSent += value;
				CheckDevice();
			}
			remove {
				messageSent -= value;
				CheckDevice();
			}
		}

		private void OnMessageSent(IMessage message) {
			messageSent?.Invoke(message);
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
				case RemoteDeviceDirectMessageType.Received: {
					HandleMessageReceived(telegram);
					break;
				}
				case RemoteDeviceDirectMessageType.Sent: {
					HandleMessageSent(telegram);
					break;
				}
			}
		}


		private StdMessage ReadMessage(Telegram telegram) {
			OrderedBinaryReader reader = telegram.Reader;

			StdMessage stdMessage = new StdMessage();

			// A decode failure yields null, and the callers drop the telegram.
			if (!stdMessage.ReadFrom(reader)) return null;

			return stdMessage;
		}


		private void HandleMessageReceived(Telegram telegram) {
			IMessage message = ReadMessage(telegram);
			if (message == null) return;

			OnMessageReceived(message);
		}


		private void HandleMessageSent(Telegram telegram) {
			IMessage message = ReadMessage(telegram);
			if (message == null) return;

			OnMessageSent(message);
		}
	}
}
