/*
 * Publishes module information as telegrams on a TelegramDevice, addressed through a filter built
 * from the two IDs. A data telegram holding a change counter and the module's version, name and
 * serial fields is sent when one of four module events fires or when a matching Request telegram
 * arrives. Cycle, called periodically by the owner, sends a stay-alive telegram holding the
 * counter, spaced at least StayAliveInterval apart. Device and module can be swapped through the
 * properties; each setter unhooks the old object before hooking the new one, so a replaced object
 * no longer drives this stub.
 */
namespace Lorlerix.API.Device {
	using System;
	using IXMETRA;
	using IXMETRA.IO;

	/// <summary>
	/// Declares a device server server data provider.
	/// </summary>
	public class ModuleStub {
		/// <summary>
		/// Milliseconds, compared against differences of Timer.AgeMS.
		/// </summary>
		public const int StayAliveInterval = 4000;

		public const int OneID = 66;
		public const int TwoID = 77;

		private double lastStayAliveTimeMS;
		/// <summary>
		/// Counts module change events since Init and is written first in both telegram kinds.
		/// </summary>
		private int counter;
		private TelegramDevice device;
		private IModuleInformation module;
		private TelegramFilter filter;

		/// <summary>
		/// Constructs a new, uninitialised, instance of this class.
		/// </summary>
		public ModuleStub() {
			Init();
		}

		/// <summary>
		/// Constructs a new instance of this class with the specifed members.
		/// </summary>
		/// <param name="_device">The telegram device to send information.</param>
		/// <param name="_module">the module containing device information.</param>
		public ModuleStub(TelegramDevice _device, IModuleInformation _module) {
			Init();
			SetDevice(_device);
			SetModule(_module);
		}

		private void Init() {
			filter = default(TelegramFilter);
			filter.Set(ModuleStub.OneID, ModuleStub.TwoID);
			lastStayAliveTimeMS = 0;
			counter = 0;
		}

		/// <summary>
		/// Returns or set the inforamtion module to be durveyed.
		/// </summary>
		public IModuleInformation Module {
			get { return module; }
			set { SetModule(value); }
		}

		/// <summary>
		/// Initialises the module.
		/// </summary>
		/// <param name="_module"></param>
		private void SetModule(IModuleInformation _module) {
			// Returning on the same instance stops the handlers being attached a second time.
			if (module == _module) return;

			if (module != null) {
				module.BootloaderVersionChanged -= new DataUpdateHandler(this.HandleModuleInfoChanged);
				module.DisplayNameChanged -= new DataUpdateHandler(this.HandleModuleInfoChanged);
				module.FirmwareVersionChanged -= new DataUpdateHandler(this.HandleModuleInfoChanged);
				module.SerialNumberChanged -= new DataUpdateHandler(this.HandleModuleInfoChanged);
			}

			module = _module;

			if (module == null) return;

			module.BootloaderVersionChanged += new DataUpdateHandler(this.HandleModuleInfoChanged);
			module.DisplayNameChanged += new DataUpdateHandler(this.HandleModuleInfoChanged);
			module.FirmwareVersionChanged += new DataUpdateHandler(this.HandleModuleInfoChanged);
			module.SerialNumberChanged += new DataUpdateHandler(this.HandleModuleInfoChanged);
		}

		private void HandleModuleInfoChanged(object sender, EventArgs e) {
			counter++;
			SendDataMessage();
		}

		private void HandleModuleInfoChanged() {
			counter++;
			SendDataMessage();
		}

		public TelegramDevice TelegramDevice {
			get { return device; }
			set { SetDevice(value); }
		}

		private void SetDevice(TelegramDevice _device) {
			if (device == _device) return;

			if (device != null) {
				device.TelegramReceived -= new TelegramHandler(this.HandleDeviceTelegramReceived);
			}

			device = _device;

			if (device != null) {
				device.TelegramReceived += new TelegramHandler(this.HandleDeviceTelegramReceived);
			}
		}

		private void HandleDeviceTelegramReceived(Telegram telegram) {
			if (!filter.Matches(telegram)) return;

			// The third head field holds the message type; only Request is answered, and other
			// matching types are ignored.
			switch ((ModuleMessageType)telegram.Head.three) {
				case ModuleMessageType.Request:
					SendDataMessage();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Call this periodically to enable stay-alive messaging.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Cycle(object sender, EventArgs args) {
			SendStayAliveMessage();
		}

		private void SendDataMessage() {
			// With no module nothing is built; with no device the telegram is built and then
			// dropped.
			if (module == null) return;

			Telegram telegram = filter.Create((int)ModuleMessageType.Data);

			Bytes data = new Bytes();
			data.Capacity = 1024;
			BytesWriter writer = new BytesWriter(data);
			// Fields go out in Telegram.Order byte order and in this fixed sequence, which a
			// reader must follow.
			OrderedBinaryWriter b = new OrderedBinaryWriter(writer, Telegram.Order);
			b.Write(counter);
			b.Write(module.BootloaderVersion);
			b.Write(module.DecoderVersion);
			b.Write(module.DisplayName);
			b.Write(module.FirmwareVersion);
			b.Write(module.SerialNumber);
			b.Close();
			telegram.Add(data);

			if (device == null) return;
			device.SendTelegram(telegram);
		}

		private void SendStayAliveMessage() {
			double elapsed = Timer.AgeMS - lastStayAliveTimeMS;
			// Example: last sent at 10000 ms, then AgeMS 12000 gives 2000 and returns, while AgeMS
			// 14000 gives 4000 and sends; a zero or negative difference also sends.
			if ((elapsed < ModuleStub.StayAliveInterval) && (0 < elapsed)) return;

			Telegram telegram = filter.Create((int)ModuleMessageType.StayAlive);

			Bytes data = new Bytes();
			BytesWriter writer = new BytesWriter(data);
			OrderedBinaryWriter b = new OrderedBinaryWriter(writer);
			b.Write(counter);
			b.Close();
			telegram.Add(data);

			if (device == null) return;
			device.SendTelegram(telegram);
			// The time is stored only after a real send, so while there is no device each Cycle
			// builds the telegram again.
			lastStayAliveTimeMS = Timer.AgeMS;
		}
	}
}
