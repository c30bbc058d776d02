namespace Lorlerix.API.Device {
	using System;

	using IXMETRA;
	using IXMETRA.IO;


    /// <summary>
    /// An <see cref="ModuleInformation"/> implementation that gets its information from a telegram device.
    /// </summary>
	public class ModuleProxy : ModuleInformation {
        /// <summary>
        /// The stay alive reuest interval in ms.
        /// </summary>
		public const int RequestInterval = 2000;


		///<summary>
		/// The triggered event when a new module information is initialised.
		///</summary>
		public event EventHandler Initialised;


		/// <summary>
		/// Timer.AgeMS reading taken when the last request went out, used to space requests at
		/// least RequestInterval apart.
		/// </summary>
		private double lastRequestTimeMS;
		/// <summary>
		/// Latest counter announced by the module in a stay alive telegram. A value above counter
		/// means the module holds newer information than this proxy.
		/// </summary>
		private int counterReceived;
		/// <summary>
		/// Counter of the information applied last. It starts at -1, so any received counter of 0
		/// or more counts as new.
		/// </summary>
		private int counter;
		private bool initialised;

		private TelegramDevice device;
		private TelegramFilter filter;


		/// <summary>
		/// Default constructor.
		/// </summary>
		public ModuleProxy() {
			filter = new TelegramFilter();
			// Only telegrams whose head carries these one and two ids are handled, and requests
			// are created with them too.
			filter.Set(ModuleStub.OneID, ModuleStub.TwoID);

			counter = -1;
		}


		/// <summary>
		/// Is the proxy initialised/connected to a verified source.
		/// </summary>
		public bool IsInit {
			get { return initialised; }
		}


		/// <summary>
		/// The telegram device the proxy should use as its connection.
		/// </summary>
		public TelegramDevice TelegramDevice {
			get { return device; }
			set { SetDevice(value); }
		}

		/// <summary>
		/// Moves the telegram handler from the old device to the new one, so the proxy never
		/// listens to two devices at once. Setting the same device again is a no-op, which avoids a
		/// double subscription.
		/// </summary>
		private void SetDevice(TelegramDevice _device) {
			if (device == _device) return;

			if (device != null) {
				device.TelegramReceived -= new TelegramHandler(HandleDeviceTelegramReceived);
			}

			device = _device;

			if (device != null) {
				device.TelegramReceived += new TelegramHandler(HandleDeviceTelegramReceived);
			}
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="args">Additional arguments.</param>
		public void Cycle(object sender, EventArgs args) {
			// A request goes out only while the module announces a counter newer than the one
			// applied. SendRequest throttles it, so calling this every cycle is fine.
			if (counterReceived > counter) SendRequest();

            // Something is stuffed up! Send request to module we missed at some
            // Point of MODULE Information and no longer periodically received it.
			if (String.IsNullOrEmpty(DisplayName)) SendRequest();
		}


		private void HandleDeviceTelegramReceived(Telegram telegram) {
			if (!filter.Matches(telegram)) return;

			// Head.three holds the message type. Types other than Data and StayAlive are ignored.
			switch ((ModuleMessageType)telegram.Head.three) {
				case ModuleMessageType.Data: {
																			HandleModuleUpdateBytes(telegram);
					break;
				}
				case ModuleMessageType.StayAlive: {
																	HandleStayAliveBytes(telegram);
					break;
				}
			}
		}


		private void HandleStayAliveBytes(Telegram telegram) {
			OrderedBinaryReader reader = telegram.Reader;
			
			try {
                // A short or bad payload leaves counterReceived unchanged, and the exception is
                // swallowed.
                counterReceived = reader.ReadInt32();
			}
			catch (Exception) {}
		}


		/// <summary>
		/// Applies a module information update. The payload is the counter followed by five
		/// strings, and they must be read in this fixed order.
		/// </summary>
		private void HandleModuleUpdateBytes(Telegram telegram) {
			OrderedBinaryReader reader = telegram.Reader;

			try {
				int newCounter = reader.ReadInt32();

				//Has been updated 
				if (newCounter == counter) return;

				String newBootloaderVersion = reader.ReadString();
				String newDecoderVersion = reader.ReadString();
				String newDisplayName = reader.ReadString();
				String newFirmwareVersion = reader.ReadString();
				String newSerialNumber = reader.ReadString();

				// Each property is assigned only when its value differs, so setters run only for
				// real changes.
				if (BootloaderVersion != newBootloaderVersion) BootloaderVersion = newBootloaderVersion;
				if (DecoderVersion != newDecoderVersion) DecoderVersion = newDecoderVersion;
				if (DisplayName != newDisplayName) DisplayName = newDisplayName;
				if (FirmwareVersion != newFirmwareVersion) FirmwareVersion = newFirmwareVersion;
				if (SerialNumber != newSerialNumber) SerialNumber = newSerialNumber;

				// Set last, so a read failure partway through leaves the old counter. A later stay
				// alive then triggers a new request.
				counter = newCounter;
			}
			catch (Exception) {}

			// Reached even when reading failed or the counter was unchanged. The first matching
			// Data telegram therefore always raises Initialised, once only.
			if (!initialised) {
				initialised = true;
				Initialised?.Invoke(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Requests are throttled to one per RequestInterval. Example: last sent at 5000 ms and now
		/// 6500 ms gives a delta of 1500, which is skipped. At 7000 ms it is sent. A delta of 0 or
		/// less also sends, so the first call always goes out.
		/// </summary>
		private void SendRequest() {
			double deltaMS = Timer.AgeMS - lastRequestTimeMS;

			if (deltaMS < RequestInterval && deltaMS > 0) return;

			Telegram telegram = filter.Create((int)ModuleMessageType.Request);

			// Without a device there is nothing to send on yet.
			if (device == null) return;
			device.SendTelegram(telegram);

			lastRequestTimeMS = Timer.AgeMS;
		}
	}
}
