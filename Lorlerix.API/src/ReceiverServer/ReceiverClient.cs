/*
 * Runs the client side of a telegram exchange with a receiver server. A timer-driven state machine
 * requests almanac, then ephemeris, then time, then GLONASS ephemeris, and each decoder moves the
 * state on when the awaited telegram arrives. Incoming telegrams from the attached TelegramDevice
 * are stamped with their arrival time and dispatched by type to decoders that update a private
 * Observation. The IObservation members and events all delegate to that Observation. Requests go
 * out through the attached device, so one must be set before the first InitStep fires from the
 * AddWait(2000) armed at construction.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.ReceiverServer
{
	/// <summary>
	/// A class which subscribes to a TelegramDevice (implicitly a receiver
	/// server instance) and does all the Telegram protocol.
	/// </summary>
	public class ReceiverClient : IObservation
	{
		#region Construction and Initialisation

		/// <summary>
		/// States current state of initialisation and ongoing implicit
		/// client/server state
		/// </summary>
		enum State
		{
			NotStarted,				// must ask for alamanc
			WaitingForAlmanac,		// haven't received it yet
			ReceivedAlmanac,		// now ask for ephemeris
			WaitingForEphemeris,	// havent received them yet
			ReceivedEphemeris,		// now ask for time synch
			WaitingForTime,			// haven't received it yet
			ReceivedTime,			// now ask for Glonass ephemeris
            WaitingForGloEphem,     // haven't received them yet
            ReceivedGloEphem,       // now ready
			Ready					//

		}

		Timer timer;
		State state;
		TelegramDevice teleDevice;
		/// <summary>
		/// Set by a full-position telegram and cleared by the next plain position telegram, which
		/// is not published while it is set.
		/// </summary>
		Position fullPosition;
		Observation observation;
		/// <summary>
		/// Timer.AgeMS at the last time-synch request; it stays 0 until that request is sent.
		/// </summary>
		double msRequest;
		/// <summary>
		/// Timer.AgeMS at the arrival of the latest telegram of any type, taken before decoding so
		/// DecodeTimeSynch can measure the round trip.
		/// </summary>
		double msReceived;
		PRN waitPRN;

		/// <summary>
		/// Initialises a new instance of the <see cref="ReceiverClient"/> class.
		/// This sets up periodic tasks for configuration/synch using the UI
		/// thread
		/// </summary>
		public ReceiverClient()
		{
			Init(null);
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="ReceiverClient"/> class.
		/// This sets up periodic tasks for configuration/synch using thread 
		/// as defined
		/// </summary>
		/// <param name="_timer">The _timer.</param>
		public ReceiverClient(Timer _timer)
		{
			Init(_timer);
		}

		void Init(Timer _timer)
		{
			timer = _timer;
			// With no timer given, the UI timer runs the initialisation steps and therefore sends
			// the requests.
			if (timer == null) timer = Timer.UI;
			teleDevice = null;
			observation = new Observation();
			msRequest = 0;
			state = State.NotStarted;
			waitPRN = PRN.Null;
			// initialisation delay
			timer.AddWait(2000, InitStep);
		}

		public TelegramDevice TelegramDevice
		{
			get {
				return teleDevice;
			}
			set {
				SetTeleDevice(value);
			}
		}

		/// <summary>
		/// The previous device is unhooked before the new one is hooked, so telegrams are not
		/// handled twice. Setting the same device does nothing, and null only detaches.
		/// </summary>
		void SetTeleDevice(TelegramDevice _teleDevice)
		{
			if (teleDevice == _teleDevice) return;
			if (teleDevice != null)
			{
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTeleDeviceTelegramReceived);
			}
			teleDevice = _teleDevice;
			if (teleDevice == null) return;
			teleDevice.TelegramReceived += new TelegramHandler(HandleTeleDeviceTelegramReceived);
		}

        void HandleTeleDeviceTelegramReceived(IXMETRA.IO.Telegram telegram)
        {
            msReceived = Timer.AgeMS;
            OnTelegram(telegram);
        }

		public bool IsInitialised
		{
			get {
				return (state == State.Ready);
			}
		}

		/// <summary>
		/// Each call acts once on the current state and re-arms itself, so the sequence advances at
		/// most one step per tick. For example, after the almanac arrives (ReceivedAlmanac), the
		/// next tick sends the ephemeris request and sets WaitingForEphemeris. ReceivedGloEphem
		/// becomes Ready on the following tick, and Ready returns without re-arming, which ends the
		/// ticks.
		/// </summary>
		public void InitStep(object sender, EventArgs args)
		{
			System.Diagnostics.Trace.WriteLine("RxCli: initialising. State: " + state);
			switch (state)
			{
				case State.NotStarted:
				case State.WaitingForAlmanac:
					// send request
					SendAlmanacRequest(this, EventArgs.Empty);
					state = State.WaitingForAlmanac;
					break;
				case State.ReceivedAlmanac:
				case State.WaitingForEphemeris:
					// send request
					SendEphemerisRequest(this, EventArgs.Empty);
					state = State.WaitingForEphemeris;
					break;
                case State.ReceivedEphemeris:
                case State.WaitingForTime:
                    // send request
					SendTimeSynchRequest(this, EventArgs.Empty);
					state = State.WaitingForTime;
					break;
                case State.ReceivedTime:
                case State.WaitingForGloEphem:
					// send request
					SendGlonassEphemerisRequest(this, EventArgs.Empty);
					state = State.WaitingForGloEphem;
					break;
				case State.ReceivedGloEphem:
					state = State.Ready;
					break;
                case State.Ready:
					// all done
					return;
			}
			// reset for next step
			timer.AddWait(2000, InitStep);
		}

		#endregion Construction and Initialisation	

		#region Decode Messages

		/// <summary>
		/// The full-position header check comes first and every match returns, so each telegram
		/// goes to at most one decoder: the first in this order whose CanDecode accepts it.
		/// </summary>
		void OnTelegram(Telegram telegram)
		{
			if (telegram.Head.three == ReceiverServer.FullPosition)
			{
				DecodeFullPosition(telegram);
				return;
			}
			if (EphemerisMessage.CanDecode(telegram))
			{
				DecodeEphemeris(telegram);
				return;
			}
			if (AlmanacMessage.CanDecode(telegram))
			{
				DecodeAlmanac(telegram);
				return;
			}
			if (IonoUTCMessage.CanDecode(telegram))
			{
				DecodeIonoUTC(telegram);
				return;
			}
			if (GPSMeasMessage.CanDecode(telegram))
			{
				DecodeMeas(telegram);
				return;
			}
			if (PositionMessage.CanDecode(telegram))
			{
				DecodePosition(telegram);
				return;
			}
			if (TimeSynchMessage.CanDecode(telegram))
			{
				DecodeTimeSynch(telegram);
				return;
			}
			if (GlonassEphemerisMessage.CanDecode(telegram))
			{
				DecodeGlonassEphemeris(telegram);
				return;
			}
			if (GlonassAlmanacMessage.CanDecode(telegram))
			{
				DecodeGlonassAlmanac(telegram);
				return;
			}
			if (GlonassMeasMessage.CanDecode(telegram))
			{
				DecodeGlonassMeas(telegram);
				return;
			}
		}

		/// <summary>
		/// Any decoded GPS ephemeris telegram, not only one that answers the request, completes the
		/// ephemeris step.
		/// </summary>
		void DecodeEphemeris(Telegram telegram)
		{
            EphemerisMessage msg = EphemerisMessage.Decode(telegram);
            if (msg != null)
            {
                observation.UpdateEphemeris(msg.Ephemeride);
                if (state == State.WaitingForEphemeris)
                    state = State.ReceivedEphemeris;
            }
		}

		void DecodeGlonassEphemeris(Telegram telegram)
		{
			GlonassEphemerisMessage msg = GlonassEphemerisMessage.Decode(telegram);
            if (msg != null)
            {
                observation.UpdateGlonassEphemeris(msg.Ephemeride);
                if (state == State.WaitingForGloEphem)
                    state = State.ReceivedGloEphem;
			}
		}

		void DecodeAlmanac(Telegram telegram)
		{
			IAlmanacGPSSV almSV = AlmanacMessage.Decode(telegram);
			observation.UpdateAlmanac(almSV);
			if (state == State.WaitingForAlmanac)
				state = State.ReceivedAlmanac;
		}

		/// <summary>
		/// A GLONASS almanac telegram also completes the almanac step, although initialisation only
		/// sends the GPS almanac request.
		/// </summary>
		void DecodeGlonassAlmanac(Telegram telegram)
		{
			IAlmanacGlonassSV almSV = GlonassAlmanacMessage.Decode(telegram);
			observation.UpdateAlmanac(almSV);
			if (state == State.WaitingForAlmanac)
				state = State.ReceivedAlmanac;
		}
			
		void DecodeIonoUTC(Telegram telegram)
		{
			GPSIono iono;
			UTC utc;
			IonoUTCMessage.Decode(telegram, out iono, out utc);
		}
	
		/// <summary>
		/// Builds a fresh set from the new GPS measurements and copies in the current GLONASS part,
		/// so publishing it replaces the GPS data while keeping the last GLONASS data.
		/// </summary>
		void DecodeMeas(Telegram telegram)
		{
            IGPSMeasSet gpsMeas = GPSMeasMessage.Decode(telegram);
            GNSSMeasSet temp = new GNSSMeasSet();
            temp.Update(gpsMeas);
            temp.Glonass.Copy(observation.Meas.Glonass);
			observation.UpdateGNSSMeas(temp);
        }

		/// <summary>
		/// Same merge the other way round: the new GLONASS data is kept with the previous GPS data.
		/// </summary>
		void DecodeGlonassMeas(Telegram telegram)
		{
            IGlonassMeasSet gloMeas = GlonassMeasMessage.Decode(telegram);
            GNSSMeasSet temp = new GNSSMeasSet();
            temp.Update(gloMeas);
            temp.GPS.Copy(observation.Meas.GPS);
			observation.UpdateGNSSMeas(temp);
		}

		/// <summary>
		/// Each full-position telegram builds a new Position with UKOOAFeature, DOPFeature and
		/// DiffInfoFeature before decoding the body. It leaves fullPosition set so the next plain
		/// position telegram is not published.
		/// </summary>
		void DecodeFullPosition(Telegram telegram)
		{
			fullPosition = new Position();
			fullPosition.AddFeature(new UKOOAFeature());
			fullPosition.AddFeature(new DOPFeature());
			fullPosition.AddFeature(new DiffInfoFeature());
			fullPosition.Decode(telegram.Body);
			observation.UpdatePosition(fullPosition);
		}

		/// <summary>
		/// A plain position is published only when no full position arrived since the last plain
		/// one. For example, full then plain publishes only the full position, while plain then
		/// plain publishes both. Clearing fullPosition afterwards re-enables publishing for the
		/// next plain position.
		/// </summary>
		void DecodePosition(Telegram telegram)
		{
			PositionMessage msg = PositionMessage.Decode(telegram);
			// When the state never reaches the time step, msRequest stays 0.
			// A body that does not decode (null) is not published.
			if (fullPosition == null && msg != null)
				observation.UpdatePosition(msg.Position);			
			fullPosition = null;
		}
		
		/// <summary>
		/// The round trip is msReceived minus msRequest. When it lies strictly between 0 and 1500,
		/// the request time is passed along with the GPS time; otherwise only the GPS time is
		/// passed. For example, a request at 10000 and arrival at 10400 give 400, which is in
		/// range. With no request sent, msRequest is 0, so the difference equals the arrival age
		/// and falls outside the range once that age reaches 1500.
		/// </summary>
		void DecodeTimeSynch(Telegram telegram)
		{				
			TimeSynchMessage msg = TimeSynchMessage.Decode(telegram);
			// A body that does not decode (null) is dropped; a later time telegram is used.
			if (msg == null)
				return;
			double msFetch = msReceived - msRequest;
            if (msFetch < 1500 && msFetch > 0)
                observation.TimeSynchUpdate(new TimeSynchInfo(msg.GPSTime, msRequest));
            else
                observation.TimeSynchUpdate(new TimeSynchInfo(msg.GPSTime));
			if (state == State.WaitingForTime)
				state = State.ReceivedTime;
		}
		#endregion
	
		#region Test Methods

		/// <summary>
		/// Each request builds a telegram from three header values and sends it through teleDevice,
		/// so a device must be attached first.
		/// </summary>
		public void SendEphemerisRequest(object sender, EventArgs args)
		{
			Telegram tx = new Telegram(99, 8, 102);
			teleDevice.SendTelegram(tx);
		}

		public void SendGlonassEphemerisRequest(object sender, EventArgs args)
		{
			Telegram tx = new Telegram(99, 8, 112);
			teleDevice.SendTelegram(tx);
		}

		public void SendAlmanacRequest(object sender, EventArgs args)
		{
			Telegram tx = new Telegram(99, 8, 103);
			teleDevice.SendTelegram(tx);
		}

		public void SendGlonassAlmanacRequest(object sender, EventArgs args)
		{
			Telegram tx = new Telegram(99, 8, 113);
			teleDevice.SendTelegram(tx);
		}

		public void SendIonoUTCRequest(object sender, EventArgs args)
		{
			Telegram tx = new Telegram(99, 8, 104);
			teleDevice.SendTelegram(tx);
		}
		public void SendTimeSynchRequest(object sender, EventArgs args)
		{
            Telegram tx = new Telegram(99, 8, 106);
            // This recorded time is the start of the round trip that DecodeTimeSynch measures.
            msRequest = Timer.AgeMS;
			teleDevice.SendTelegram(tx);
		}
		/// <summary>
		/// Uses the same header as SendEphemerisRequest but adds the PRN value as a two-byte body
		/// in ByteOrder.PC order; the cast to short keeps only its low 16 bits.
		/// </summary>
		public void RequestEphemeride(PRN prn)
		{
			Telegram tx = new Telegram(99, 8, 102);
			byte[] bb = new byte[2];
			ByteOrder.PC.SetShort(bb, (short)prn.Value);
			tx.Add(bb);
			teleDevice.SendTelegram(tx);
		}
		public void OnSaveAlmanac(object sender, EventArgs args)
		{
		}
		public void OnLoadAlmanac(object sender, EventArgs args)
		{
		}
		public void OnLoadDefaultAlmanac(object sender, EventArgs args)
		{
			observation.LoadDefaultAlmanac();
		}
		public void OnReset(object sender, EventArgs args)
		{
			observation.ResetAlmanac();
		}

        #endregion

        #region IObservation Members

        public IGPSEphemeris GPSEphemeris
        {
            get { return observation.GPSEphemeris; }
        }

        public IGlonassEphemeris GlonassEphemeris
        {
            get { return observation.GlonassEphemeris; }
        }

        public IAlmanac Almanac
        {
            get { return observation.Almanac; }
        }

        public IPosition Position
        {
            get { return observation.Position; }
        }

        /// <summary>
        /// Returns the GPS part of the measurement set as the constellation status.
        /// </summary>
        public IConstellation Status
        {
            get { return observation.Meas.GPS; }
        }

        public IGPSTimer GPSTimer
        {
            get { return observation.GPSTimer; }
        }

        public IGNSSMeasSet Meas
        {
            get { return observation.Meas; }
        }

		/// <summary>
		/// The event accessors forward subscriptions straight to the inner Observation, so its
		/// updates raise these handlers.
		/// </summary>
		public event EventHandler GPSEphemerisChanged
		{
			add
			{
				observation.GPSEphemerisChanged += value;
			}
			remove
			{
				observation.GPSEphemerisChanged -= value;
			}
		}
		public event EventHandler GlonassEphemerisChanged
		{
			add
			{
				observation.GlonassEphemerisChanged += value;
			}
			remove
			{
				observation.GlonassEphemerisChanged -= value;
			}
		}
		public event EventHandler AlmanacChanged
		{
			add
			{
				observation.AlmanacChanged += value;
			}
			remove
			{
				observation.AlmanacChanged -= value;
			}
		}
		public event PositionHandler PositionReceived
		{
			add
			{
				observation.PositionReceived += value;
			}
			remove
			{
				observation.PositionReceived -= value;
			}
		}
		public event EventHandler StatusChanged
		{
			add
			{
				observation.StatusChanged += value;
			}
			remove
			{
				observation.StatusChanged -= value;
			}
		}		
		public event GNSSMeasSetHandler MeasChanged
		{
			add
			{
				observation.MeasChanged += value;
			}
			remove
			{
				observation.MeasChanged -= value;
			}
		}
        #endregion
	}
}
