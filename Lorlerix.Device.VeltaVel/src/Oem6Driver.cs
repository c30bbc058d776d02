/*
 * Wraps one Oem6 application object behind the extended GNSS controller interface and, in local
 * modes, republishes its data over server sockets. The constructor picks the application class
 * from Settings.Mode. Direct and Threaded also open a GNSS telegram output on RemotePort, a
 * position telegram output on PositionOutPort, and a watchdog stub that shares the GNSS telegram
 * device; Remote opens none of these. Positions raised by the application's observation are
 * repacked and sent as telegrams, and the timer's cycle callback drives the stub and both devices.
 * Requests, BlockOut and every property forward straight to the application.
 */
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{

	public class Oem6Driver : 
		IExtendedGNSSDeviceController
	{
		/// <summary>
		/// Every request, event and property of this class forwards to this object, which the
		/// constructor creates in each of the three modes.
		/// </summary>
		IOem6App app;
		WatchDogStub watchDogStub;
		GNSSDeviceStub gnssOut;
		TelegramDevice gnssTele;
		StandardDevice gnssDevice;
		TelegramDevice positionTele;
		StandardDevice positionDevice;

		public Oem6Driver(IXMETRA.Timer timer, Settings settings)
		{
			switch ( settings.Mode )
			{
			case RunMode.Direct:
				app = new Oem6App(timer, settings);
				InitGNSSOut(settings.RemotePort);
				InitPositionOut(settings.PositionOutPort);
				// Must follow InitGNSSOut, because the watchdog stub takes gnssTele, which is
				// still null before that call.
				InitWatchDogStub();
				break;
			case RunMode.Threaded:
				app = new ThreadedOem6App(timer, settings);
				InitGNSSOut(settings.RemotePort);
				InitPositionOut(settings.PositionOutPort);
				InitWatchDogStub();
				break;
			// Remote leaves gnssOut, positionTele and positionDevice null, so Cycle and the
			// position handler return at once in this mode.
			case RunMode.Remote:
				app = new RemoteOem6App(timer, settings.RemoteName, settings.RemotePort);
				break;
			}
			app.Observation.PositionReceived += HandleObservationPositionReceived;
			timer.AddCycle(new System.EventHandler(Cycle));
		}

		public event ParserBlockHandler BlockOut
		{
			add { app.BlockOut += value; }
			remove { app.BlockOut -= value; }
		}

		void HandleObservationPositionReceived(IPosition position)
		{
			// Null in Remote mode, so positions are dropped there instead of being sent.
			if ( positionTele == null )
			{
				return;
			}

			Position p = new Position();
            p.AddFeature(new UKOOAFeature());
			p.AddFeature(new DOPFeature());
			p.Copy(position);

			Telegram t = new Telegram(4, 4, 1);

			PositionSet ps = new PositionSet();
			ps.AddPosition(p);

			// The writer is sized from BytesRequired of the one-position set before the set writes
			// itself into the telegram.
			OrderedBinaryWriter w = (OrderedBinaryWriter)t.GetWriter(ps.BytesRequired);
			ps.WriteTo(w);
			positionTele.SendTelegram(t);
		}

		/// <summary>
        /// Distribute a cycle message to all components
		/// </summary>
		public void Cycle(object sender, System.EventArgs args)
		{
			// can be called before services have started.
			if ( gnssOut == null )
			{
				return;
			}
            // The stub is cycled first, then the GNSS device; the position device gets its own
            // null check.
            gnssOut.Cycle(sender, args);
			gnssDevice.Cycle();
			if ( positionDevice != null )
			{
				positionDevice.Cycle();
			}
		}

		public void RequestEphemeris()
		{
			app.RequestEphemeris();
		}

		public void RequestAlmanac()
		{
			app.RequestAlmanac();
		}

		public void RequestVersion()
		{
			app.RequestVersion();
		}

		/// <summary>
		/// Chains a server socket device, a telegram device and the GNSS stub, and hands the stub
		/// the app; gnssTele is reused later by the watchdog stub.
		/// </summary>
		void InitGNSSOut(int port)
		{
			gnssDevice = new StandardDevice();
			gnssDevice.SetServerSocket(port);

			gnssTele = new TelegramDevice();
			gnssTele.Device = gnssDevice;
			gnssOut = new GNSSDeviceStub();
			gnssOut.TelegramDevice = gnssTele;
			gnssOut.GNSS = app;
		}

		void InitPositionOut(int port) 
		{
			positionDevice = new StandardDevice();
			positionDevice.SetServerSocket(port);

			positionTele = new TelegramDevice();
			positionTele.Device = positionDevice;
		}

		void InitWatchDogStub()
		{
			watchDogStub = new WatchDogStub();
			watchDogStub.TelegramDevice = gnssTele;
			watchDogStub.WatchDog = app.WatchDog;
		}

		public Lorlerix.API.Device.IDeviceDirect Device
		{
			get { return app.DeviceDirect; }
		}
		public IObservation Observation
		{
			get { return app.Observation; }
		}
		public IControl Control
		{
			get { return app.Control; }
		}
		public Lorlerix.API.Device.IOemSixModuleInformation Module
		{
            get { return app.Module; }
		}
		public IWatchDog WatchDog
		{
			get { return app.WatchDog; }
		}

		IControlViewer IGNSSDevice.Control
		{
			get { return app.Control; }
		}

		public IPosition Position
		{
			get { return app.Position; }
		}

	}

}
