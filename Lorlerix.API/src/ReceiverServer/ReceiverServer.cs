#define TRACE

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.ReceiverServer
{
	/// <summary>
	/// Takes data from a receiver object and forwards it via a telegram stream.
	/// </summary>
	public class ReceiverServer
	{
		#region Constants

		/// <summary>
		/// Rx ID for full position telegram
		/// </summary>
		public const int FullPosition = 8;
		#endregion

		#region Data

		IObservation obs;
		Lorlerix.API.Device.IModuleInformation module;
		TelegramDevice teleDevice;

		//this is the DF receiver ID and is used to segregate multiple receivers on the TectonicA comms link
		int rxID = FullPosition;
		/// <summary>
		/// To allow us to synch up the time once every 5 seconds
		/// </summary>
		double msTimeOut;
		#endregion

		#region Constructor

		/// <summary>
		/// Create an empty receiver server. 
		/// </summary>
		public ReceiverServer()
		{
			obs = null;
			teleDevice = null;
			rxID = FullPosition;
			
		}
		#endregion

		#region Module

		/// <summary>
		/// Gets or sets module information, which will be sent on request.
		/// </summary>
		public Lorlerix.API.Device.IModuleInformation Module
		{
			get { return module; }
			set { module = value; }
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
			// Re-assigning the same device must return here, or the handler would be removed and
			// added again for no gain.
			if (teleDevice == _teleDevice) return;

			// Unhook the old device first so a replaced device no longer drives replies from this
			// server.
			if (teleDevice != null)
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTeleDeviceTelegramReceived);
			
			teleDevice = _teleDevice;

			if (teleDevice == null) return;

			teleDevice.TelegramReceived += new TelegramHandler(HandleTeleDeviceTelegramReceived);
		}

		/// <summary>
		/// Respond to telegrams.
		/// </summary>
		void HandleTeleDeviceTelegramReceived(Telegram telegram)
		{
			OnTelegram(telegram);
		}
		
		void OnTelegram(Telegram telegram)
		{
			int r;

			// Requests are tested in this order and the first match wins, so a telegram answered
			// here is never checked against the later message types.
			if (RxDetailsMessage.IsRequest(telegram, out r)) 
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: RxDetails request");
				SendRxDetails();
				return;
			}

			PRN svReq;

			if (EphemerisMessage.IsRequest(telegram, out r, out svReq)) 
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: Ephemeris request");
				SendEphemeris(svReq);
				return;
			}

			Slot sloReq;

			if (GlonassEphemerisMessage.IsRequest(telegram, out r, out sloReq))
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: GlonassEphemeris request");
				SendEphemeris(sloReq);
				return;
			}

			// A GLONASS almanac request leaves svReq as set by the failed GPS test, so it is
			// answered through the GPS path below.
			if (AlmanacMessage.IsRequest(telegram, out r, out svReq) 
				|| GlonassAlmanacMessage.IsRequest(telegram, out r, out sloReq))
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: Almanac request");
				SendAlmanac(svReq);
				return;
			}

			// A measurement or position telegram arriving from the client is answered by sending
			// the current data back, not decoded.
			if (GPSMeasMessage.CanDecode(telegram))
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: GPSMeas request??!!!??");
				SendMeasurements();
				return;
			}

			if (PositionMessage.CanDecode(telegram))
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: Position request ??!!!??");
				SendPosition();
				return;
			}
			
		}
		/// <summary>
		/// Sends a time synch message every 5 seconds if necessary
		/// </summary>
		public void CheckForTimeSynch()
		{
			// dt goes negative if Timer.AgeMS falls below the stored time; the stored time is then
			// reset so the 5000 ms wait starts again from now.
			double dt = Timer.AgeMS - msTimeOut;

			if (dt > 5000) 
				SendTimeSynch();
			else if (dt < 0) 
				msTimeOut = Timer.AgeMS;
		}
		#endregion


		#region Observation
		/// <summary>
		/// Gets or sets an instantaneous observation record via which the measurements 
		/// have come and via which ephemerides can be queried.
		/// </summary>
		public IObservation Observation
		{
			get { return obs; }
			set { SetObs(value); }
		}

		/// <summary>
		/// Sets the instantaneous observation record via which the measurements 
		/// have come and via which ephemerides can be queried.
		/// </summary>
		public void SetObs(IObservation _obs)
		{
			// Handlers are removed from the old record before replacing it, so events from it stop
			// reaching this server.
			if (obs != null)
			{
				obs.MeasChanged -= new GNSSMeasSetHandler(OnMeasurementsReceived);
				obs.GPSEphemerisChanged -= new System.EventHandler(OnEphemerisChanged);
				obs.AlmanacChanged -= new System.EventHandler(OnAlmanacChanged);
				obs.PositionReceived -= new PositionHandler(OnPositionReceived);
				obs.GlonassEphemerisChanged -= new System.EventHandler(OnGlonassEphemerisChanged);
			}

			obs = _obs;

			if (obs != null)
			{
				obs.MeasChanged += new GNSSMeasSetHandler(OnMeasurementsReceived);
				obs.GPSEphemerisChanged += new System.EventHandler(OnEphemerisChanged);
				obs.AlmanacChanged += new System.EventHandler(OnAlmanacChanged);
				obs.PositionReceived += new PositionHandler(OnPositionReceived);
				obs.GlonassEphemerisChanged += new System.EventHandler(OnGlonassEphemerisChanged);
			}
		}

		void OnAlmanacChanged(object sender, System.EventArgs args)
		{
			SendAlmanac();
		}
		void OnEphemerisChanged(object sender, System.EventArgs args)
		{
			// With no PRN in the args, prn stays Null and SendEphemeris sends every current GPS
			// ephemeris.
			IXMETRA.GNSS.PRN prnFound = IXMETRA.GNSS.PRN.Null;
			ValueArgs<PRN> prnValueArgs = args as ValueArgs<PRN>;
			if (prnValueArgs != null)
			{
				prnFound = prnValueArgs.Value;
			}
			// Both GPS and GLONASS sends run for every GPS ephemeris event; whichever args type is
			// absent is sent as Null, meaning all of that system.
			SendEphemeris(prnFound);

			IXMETRA.GNSS.Slot slotFound = IXMETRA.GNSS.Slot.Null;
			ValueArgs<Slot> slotValueArgs = args as ValueArgs<Slot>;
			if (slotValueArgs != null)
			{
				slotFound = slotValueArgs.Value;
			}
			SendEphemeris(slotFound);
		}
		void OnGlonassEphemerisChanged(object sender, System.EventArgs args)
		{
			IXMETRA.GNSS.Slot slotFound = IXMETRA.GNSS.Slot.Null;
			ValueArgs<Slot> slotValueArgs = args as ValueArgs<Slot>;
			if (slotValueArgs != null)
			{
				slotFound = slotValueArgs.Value;
			}
			SendEphemeris(slotFound);
		}

		void OnMeasurementsReceived(IGNSSMeasSet meas)
		{
			SendMeasurements();
		}

		void OnPositionReceived(IPosition position)
		{
			SendPosition();
		}
		#endregion

		#region SendMeasurements
		/// <summary>
		/// Sends a set of measurements.
		/// </summary>
		public void SendMeasurements()
		{
			// Needs obs and teleDevice set; GLONASS measurements are always sent before GPS ones.
			IGNSSMeasSet set = obs.Meas;
			GlonassMeasMessage glomsg = new GlonassMeasMessage(set.Glonass);
			Telegram telex = glomsg.Encode(rxID);
			teleDevice.SendTelegram(telex);
		
			GPSMeasMessage gpsmsg = new GPSMeasMessage(set.GPS);
			Telegram telex1 = gpsmsg.Encode(rxID);
			teleDevice.SendTelegram(telex1);
		}
		#endregion

		#region SendRxDetails
		/// <summary>
		/// Sends receiver details.
		/// </summary>
		public void SendRxDetails()
		{
			// Without module information there is nothing to report, so the request gets no reply.
			if (module == null) return;

			RxDetailsMessage dtMsg = new RxDetailsMessage();
			// Tab is set before the entries are added.
			dtMsg.Tab = 20;
			dtMsg.Add("Receiver Name", module.DisplayName);
			dtMsg.Add("Serial Number", module.SerialNumber);
			dtMsg.Add("Firmware Version", module.FirmwareVersion);
			dtMsg.Add("Bootloader Version", module.BootloaderVersion);

			Telegram tele = dtMsg.Encode(rxID);
			teleDevice.SendTelegram(tele);
		}
		#endregion

		#region SendEphemeris
		/// <summary>
		/// Sends the ephemerides for the given prn if possible,
		/// or all ephemerides if the prn is null.
		///
		/// If more than one ephemeris is available for a given 
		/// prn, then all are sent, including the 'current' one.
		///
		/// </summary>
		public void SendEphemeris(IXMETRA.GNSS.PRN prn)
		{
			if (prn.IsNull)
			{
				// For a null PRN only the current ephemeris of each satellite is sent, and
				// satellites without one are skipped.
				foreach(IGPSEphemerisSV sv in obs.GPSEphemeris)
				{
					if (!sv.HasEphemeris) continue;
					IGPSEphemeride _eph = sv.Current;

					EphemerisMessage ephMsg = new EphemerisMessage(_eph);
					Telegram tephem = ephMsg.Encode(rxID);
					teleDevice.SendTelegram(tephem);
				}
			}
			else
			{
				IGPSEphemerisSV sv = obs.GPSEphemeris.Find(prn);

				if (sv != null)
				{
					// For a single PRN every stored ephemeris is sent, not only the current one.
					foreach(IGPSEphemeride eph in sv)
					{
						EphemerisMessage ephMsg = new EphemerisMessage(eph);
						Telegram tephem = ephMsg.Encode(rxID);
						teleDevice.SendTelegram(tephem);
					}

				}
			}
		}

		/// <summary>
		/// Sends the ephemerides for the given Slot if possible,
		/// or all ephemerides if the slot is null.
		///
		/// If more than one ephemeris is available for a given 
		/// Slot, then all are sent, including the 'current' one.
		///
		/// </summary>
		public void SendEphemeris(IXMETRA.GNSS.Slot slot)
		{
			if (slot.IsNull())
			{
				foreach(IGlonassEphemerisSV sv in obs.GlonassEphemeris)
				{
					if (!sv.HasEphemeris) continue;
					IGlonassEphemeride _eph = sv.Current;

					GlonassEphemerisMessage ephMsg = new GlonassEphemerisMessage(_eph);
					Telegram tephem = ephMsg.Encode(rxID);
					teleDevice.SendTelegram(tephem);
				}
			}
			else
			{
				IGlonassEphemerisSV sv = obs.GlonassEphemeris.Find(slot);

				if (sv != null)
				{
					foreach(IGlonassEphemeride eph in sv)
					{
						GlonassEphemerisMessage ephMsg = new GlonassEphemerisMessage(eph);
						Telegram tephem = ephMsg.Encode(rxID);
						teleDevice.SendTelegram(tephem);
					}

				}
			}
		}
		#endregion

		#region SendAlmanac
		/// <summary>
		/// Sends the almanac.
		/// </summary>
		public void SendAlmanac()
		{
			// Any failure while reading or sending the almanac is only traced, so the caller never
			// sees an exception from here.
			try 
			{
				IAlmanac alm = obs.Almanac; // Almanac can return a null ref exception , dont use as no message can be sent.  
				int sent = 0,sentGlo=0;
				
				foreach(IAlmanacGPSSV sv in obs.Almanac.SV)
				{
					AlmanacMessage amsg = new AlmanacMessage(sv);
					Telegram tex = amsg.Encode(rxID);
					teleDevice.SendTelegram(tex);
					sent++;
				}

				foreach(IAlmanacGlonassSV sv in obs.Almanac.GloSV)
				{
					GlonassAlmanacMessage amsg = new GlonassAlmanacMessage(sv);
					Telegram tex = amsg.Encode(rxID);
					teleDevice.SendTelegram(tex);
					sentGlo++;
				}

				// Iono/UTC follows the satellite almanacs inside the try, so it is skipped if any
				// almanac send throws.
				SendIonoUTC();
			}
			catch(System.Exception ex) 
			{
				System.Diagnostics.Trace.WriteLine("RxSrv: error sending almanac - " + ex.Message);
			}
		}
		
		/// <summary>
		/// Sends the almanac for the given prn if poss.
		/// Otherwise it sends the entire almanac.
		/// </summary>
		public void SendAlmanac(IXMETRA.GNSS.PRN prn)
		{
			if (prn.IsNull) 
			{
				SendAlmanac();
				return;
			}

			// Unlike SendAlmanac(), this path has no try, so a failing Almanac lookup throws to
			// the caller.
			IAlmanacGPSSV sv = obs.Almanac.FindGPSSV(prn);
			if (sv == null) 
				return;

			AlmanacMessage amsg = new AlmanacMessage(sv);
			Telegram tex = amsg.Encode(rxID);
			teleDevice.SendTelegram(tex);
		}

		/// <summary>
		/// Sends the current almanac Iono/UTC params.
		/// </summary>
		public void SendIonoUTC()
		{
			IonoUTCMessage msg = new IonoUTCMessage();

			msg.SetFrom(obs.Almanac.Iono, obs.Almanac.UTC);
			Telegram telex = msg.Encode(rxID);
			teleDevice.SendTelegram(telex);
		}
		#endregion

		#region SendPosition
		/// <summary>
		/// Send a position message to the terminal server. The format is
		/// internal, so can only really be use for debugging. Use the public
		/// function referenced by the interface in order to get the standard
		/// format.
		/// </summary>
		public void SendPosition()
		{
			// The features are added before Copy so the copied position can fill UKOOA, DOP,
			// differential and Cartesian data.
			Position position = new Position();

			position.AddFeature(new UKOOAFeature());
			position.AddFeature(new DOPFeature());
			position.AddFeature(new DiffInfoFeature());
			position.AddFeature(new CartesianPositionFeature());

			position.Copy(obs.Position);

			// The raw position goes out first with head value 99 and FullPosition as the third
			// head field, then the encoded PositionMessage.
			Telegram telex = new Telegram(99, rxID, FullPosition);
			telex.SetBody(position);
			teleDevice.SendTelegram(telex);

			PositionMessage posMsg = new PositionMessage();
			posMsg.Update(position);
			Telegram posTele = posMsg.Encode(rxID);
			teleDevice.SendTelegram(posTele);

		}
		#endregion

		#region SendTimeSynch
		/// <summary>
		/// Sends a time synch message to the receiver client. The message contains
		/// the current age, a GPS time and a UTC time.
		/// </summary>
		public void SendTimeSynch()
		{
			double age = Timer.AgeMS;
			GPSTime gt = obs.GPSTimer.Now;
			System.DateTime utc = gt.UTC;

			TimeSynchMessage msg = new TimeSynchMessage(age, gt, utc);
			Telegram telex = msg.Encode(rxID);
			teleDevice.SendTelegram(telex);

			// Recorded after sending, so CheckForTimeSynch waits another 5000 ms from this point.
			msTimeOut = Timer.AgeMS;
		}
		#endregion
	}

}
