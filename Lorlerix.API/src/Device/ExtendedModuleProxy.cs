namespace Lorlerix.API.Device {
	using System;

	using IXMETRA;
	using IXMETRA.IO;


    /// <summary>
    /// An <see cref="OemSixModuleInformation"/> implementation that gets its information from a telegram device.
    /// </summary>
	public class ExtendedModuleProxy : OemSixModuleInformation {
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
		/// Latest counter announced in a stay alive telegram. It is compared with counter to decide
		/// whether to request again.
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
		public ExtendedModuleProxy() {
			filter = new TelegramFilter();
			// Same head ids as ModuleProxy, so both kinds of proxy talk to the same source
			// messages.
			filter.Set(ExtendedModuleStub.OneID, ExtendedModuleStub.TwoID);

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
		/// Moves the telegram handler from the old device to the new one. Setting the same device
		/// again is a no-op, which avoids a double subscription.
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
			// Requests only while the module announces newer information. SendRequest throttles
			// the rate.
			if (counterReceived > counter) SendRequest();

            // Something is stuffed up! Send request to module we missed at some
            // Point of MODULE Information and no longer periodically received it.
			if (String.IsNullOrEmpty(DisplayName)) SendRequest();
		}


		private void HandleDeviceTelegramReceived(Telegram telegram) {
			if (!filter.Matches(telegram)) return;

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
                counterReceived = reader.ReadInt32();
			}
			catch (Exception) {}
		}


		/// <summary>
		/// The payload is the counter followed by six strings in a fixed order. Compared with
		/// ModuleProxy, it adds the model as the last field.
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
				String newModel = reader.ReadString();
				int validModelCount = reader.ReadInt32();
				System.Collections.Generic.List<string> newValidModels = new System.Collections.Generic.List<string>();
				for (int i = 0; i < validModelCount; i++) newValidModels.Add(reader.ReadString());

				if (BootloaderVersion != newBootloaderVersion) BootloaderVersion = newBootloaderVersion;
				if (DecoderVersion != newDecoderVersion) DecoderVersion = newDecoderVersion;
				if (DisplayName != newDisplayName) DisplayName = newDisplayName;
				if (FirmwareVersion != newFirmwareVersion) FirmwareVersion = newFirmwareVersion;
				if (SerialNumber != newSerialNumber) SerialNumber = newSerialNumber;
				if (Model != newModel) Model = newModel;
				ValidModels = newValidModels;

				// Set only after every field was read, so a partial read is retried on a later
				// stay alive.
				counter = newCounter;
			}
			catch (Exception) {}

			// Reached even after a failed read or an unchanged counter, so the first matching Data
			// telegram always raises Initialised, once only.
			if (!initialised) {
				initialised = true;
				Initialised?.Invoke(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Sends at most one request per RequestInterval. A delta of 0 or less, as on the first
		/// call, always sends.
		/// </summary>
		private void SendRequest() {
			if (device == null) return;

			double deltaMS = Timer.AgeMS - lastRequestTimeMS;

			if (deltaMS < RequestInterval && deltaMS > 0) return;

			Telegram telegram = filter.Create((int)ModuleMessageType.Request);

			// device is known to be set here, because it was checked above.
			device.SendTelegram(telegram);

			lastRequestTimeMS = Timer.AgeMS;
		}
	}
}
