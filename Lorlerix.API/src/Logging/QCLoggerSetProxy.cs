using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

using System.Collections.Generic;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// Proxy for a remote set of QC loggers, reached via a telegram device.
	/// </summary>
	public class QCLoggerSetProxy : ILoggerSet
	{
		#region Data

		/// <summary>
		/// This is the minimum gap, in Timer.AgeMS milliseconds, between init requests while the
		/// set is not initialised.
		/// </summary>
		public const int InitRequestInterval = 2000; // ms
		/// <summary>
		/// The same ID is used to build the filter that accepts incoming telegrams and to create
		/// the outgoing init request.
		/// </summary>
		public const int ControlID = 0;

		public event System.EventHandler DefinitionChanged;

		/// <summary>
		/// Starting at 0 delays the first request. At AgeMS 1500 the gap is 1500 - 0 &lt; 2000, so
		/// Cycle returns; at AgeMS 2100 it sends.
		/// </summary>
		private double lastInitRequestSentTime;
		private bool isInitialised;

		private List<FullLoggerProxy> loggers;
		private TelegramDevice teleDevice;
		private TelegramFilter filter;

		#endregion
		

		#region Construction

		/// <summary>
		/// Create a remote logger set that receives the set of loggers the
		/// first time it receives a telegram. Subsequently it will relay state
		/// messages.
		/// </summary>
		public QCLoggerSetProxy(Timer _timer)
		{
			_timer.AddCycle(new System.EventHandler(Cycle));
			filter = new TelegramFilter(52, ControlID);	
			loggers = new List<FullLoggerProxy>(); 
			isInitialised = false;
			lastInitRequestSentTime = 0;
			// teleDevice is still null here, so the proxies start without a device until
			// TelegramDevice is set. DefinitionChanged has no subscribers yet inside the
			// constructor.
			Initialise();

		}
		#endregion

		#region Cycle
		/// <summary>
		/// Request init data until it has been received.
		/// </summary>
		public void Cycle(object sender, System.EventArgs args)
		{
			if (isInitialised == false)
			{
				if ((Timer.AgeMS - lastInitRequestSentTime) < InitRequestInterval)
					return;

				SendInitRequest();
			}
		}
		#endregion

		#region RequestInit
		/// <summary>
		/// Broadcast that we need init data.
		/// </summary>
		void SendInitRequest()
		{
			// Without a device the timestamp is still updated, so the next attempt waits a full
			// interval instead of retrying on every cycle.
			if (teleDevice == null)
			{
				lastInitRequestSentTime = Timer.AgeMS;
				return;
			}
			Telegram telex = filter.Create(ControlID);

			teleDevice.SendTelegram(telex);
			telex = null;
			lastInitRequestSentTime = Timer.AgeMS;
		}
		#endregion


		#region IArray

		public int Count
		{
			get { return loggers.Count; }
		}

		public ILogger this[int index]
		{
			get { return loggers[index]; }
		}

		public System.Collections.Generic.IEnumerator<ILogger> GetEnumerator()
		{
			foreach (FullLoggerProxy logger in loggers)
			{
				yield return logger;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion


		#region TelegramDevice
		/// <summary>
		/// Gets or sets the device on which to send telegrams.
		/// </summary>
		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}

		void SetTeleDevice(TelegramDevice _teleDevice)
		{
			// This check avoids subscribing the same handler twice to one device.
			if (teleDevice == _teleDevice) return;

			// The handler is detached from the old device first, so only the current device feeds
			// this proxy.
			if (teleDevice != null)
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);
			
			teleDevice = _teleDevice;
			if (teleDevice != null)
				teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);

			// Each logger gets the new device, including null, so all loggers stay on the same
			// link.
			foreach (FullLoggerProxy flp in loggers)
			{
				flp.TelegramDevice = _teleDevice;
			}
		}

		void HandleTelegramReceived(Telegram telegram)
		{
			if (!filter.Matches(telegram)) return;

			// The message type is carried in the third head field; types other than StayAlive and
			// InitData are ignored.
			RemoteLoggerSetMessageType msgType = (RemoteLoggerSetMessageType)telegram.Head.three;

			switch (msgType)
			{
				case RemoteLoggerSetMessageType.StayAlive:
					HandleStayAlive(telegram.Body);
					break;

				case RemoteLoggerSetMessageType.InitData:
					HandleInitData(telegram.Body);
					break;
				default:
					break;
			}
		}

		#endregion


		#region Message handlers

		void HandleStayAlive(Bytes bytes)
		{
			BytesReader br = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(br);

			try
			{
				// The body is an Int16 count followed by one Int16 offset per logger. If the count
				// exceeds the number of loggers, the indexer throws and the catch stops
				// processing, but offsets already applied are kept.
				short totalLoggerCount = r.ReadInt16();
				for (int i = 0; i < totalLoggerCount; i++)
				{
					short currentOffset = r.ReadInt16();
					loggers[i].ReceiveStayAlive(currentOffset);
				}
			}
			catch (System.Exception ) { }
		}
		void HandleInitData(Bytes bytes)
		{
			// The body is not read. Receiving this message is enough to request static data and to
			// set the flag that stops Cycle from sending requests.
			for (int i = 0; i < loggers.Count; i++)
			{
				loggers[i].SendRequestStaticData();
			}
			isInitialised = true;
		}

		#endregion
		

		#region Initialise

		void Initialise()
		{
			FullLoggerProxy flp = new FullLoggerProxy();
			flp.IsStandAlone = false;
			flp.TelegramDevice = teleDevice;
			flp.Channel = 1;
			flp.SetDefinition(ALFStream.GPSNavDataType, ALFStream.GPSNavDeviceType);
			loggers.Add(flp);

			FullLoggerProxy flpGlonass = new FullLoggerProxy();
			flpGlonass.IsStandAlone = false;
			flpGlonass.TelegramDevice = teleDevice;
			flpGlonass.Channel = 2;
			flpGlonass.SetDefinition(ALFStream.GloNavDataType, ALFStream.GloNavDeviceType);
			loggers.Add(flpGlonass);

			FullLoggerProxy flpAlmanac = new FullLoggerProxy();
			flpAlmanac.IsStandAlone = false;
			flpAlmanac.TelegramDevice = teleDevice;
			flpAlmanac.Channel = 3;
			flpAlmanac.SetDefinition(ALFStream.AlmanacDataType, ALFStream.AlmanacDeviceType);
			loggers.Add(flpAlmanac);

			FullLoggerProxy io = new FullLoggerProxy();
			io.IsStandAlone = false;
			io.TelegramDevice = teleDevice;
			io.Channel = 4;
			io.SetDefinition(ALFStream.IODataType, ALFStream.IODeviceType);
			loggers.Add(io);

			if (DefinitionChanged != null)
				DefinitionChanged(this, System.EventArgs.Empty);
		}
		#endregion
		
		#region GetStaticDataMethod
		/// <summary>
		/// Return a static data method.
		/// </summary>
		public ALFStaticData GetStaticDataMethod(int index)
		{
			// The result is a delegate bound to that logger's GetStaticData, and the index must be
			// in range.
			return loggers[index].GetStaticData;
		}
		#endregion

		#region IsDefined
		/// <summary>
		/// This is always true, because the four loggers are built in the constructor.
		/// </summary>
		public bool IsDefined
		{
			get { return true; }
		}


		#endregion
	}
}
