/*
 * Listens for telegrams from a telegram device, keeps those the filter matches, and turns each
 * recognised message type into a request on the attached observation control. The TelegramDevice
 * setter moves the handler subscription from the old device to the new one. The control can be
 * swapped at any time, and requests are dropped while it is null. Requests that carry a body first
 * decode a slot or PRN from it and forward the request only when that decoding succeeds.
 */
using IXMETRA.GNSS;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
	/// <summary>
	/// Handles observation telegrams.
	/// </summary>
	public class ObsControlStub
	{
		public const int	OneID = 0x42;
		public const int	TwoID = 0x52;

		/// <summary>
		/// Constructor for the ObsControlStub class.
		/// Initialises the telegram filter.
		/// </summary>
		public ObsControlStub()
		{
			// The default filter uses the two class constants; SetFilter can change them later.
			filter = new TelegramFilter( OneID, TwoID );
		}

		public void SetFilter( int oneID, int twoID )
		{
			// Changes the IDs on the existing filter in place, so the device subscription is left
			// untouched.
			filter.Set( oneID, twoID );
		}

		public IObsControl ObsControl
		{
			get { return control; }
			set { SetObsControl(value); }
		}
	
		private void SetObsControl( IObsControl _control )
		{
			if ( control == _control )
				return;

			control = _control;
		}

	//	Telegram device property  *//
	//-----------------------------------*/
		public TelegramDevice TelegramDevice
		{
			get	{ return teleDevice; }
			set { SetTeleDevice(value); }
		}
	
		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			if (teleDevice == _teleDevice)
				return;

			// Unsubscribing from the previous device first stops it from still delivering
			// telegrams here after a swap.
			if (teleDevice != null)
				teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);
			
			teleDevice = _teleDevice;
			
			if (teleDevice == null)
				return;
			
			teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);
		}

		private void HandleTelegramReceived( Telegram telegram )
		{
			if ( !filter.Matches( telegram ) )
				return;

			// The third header field selects the request; values not listed fall through and are
			// ignored.
			switch ( (ObsControlMessageType)telegram.Head.three )
			{
				case ObsControlMessageType.RequestAlm:
					RequestAlm();
					break;
				case ObsControlMessageType.RequestGlonassEphem:
					RequestGlonassEphem( telegram.Body );
					break;
				case ObsControlMessageType.RequestGPSEphem:
					RequestGPSEphem( telegram.Body );
					break;
				case ObsControlMessageType.RequestEphemerides:
					RequestEphemerides();
					break;
			}
		}

		private void RequestAlm()
		{
			if ( null == control ) return;

			control.RequestAlmanac();
		}
		
		private void RequestGlonassEphem( IXMETRA.IO.Bytes bytes )
		{
			if ( null == control ) return;

			BytesReader
				byteReader = new BytesReader( bytes );
			OrderedBinaryReader
				reader = new OrderedBinaryReader( byteReader );
			Slot
				slot = new Slot();

			// If the slot cannot be read from the body, no request is sent.
			if ( slot.ReadFrom( reader ) )
				control.RequestGlonassEphemeris( slot );
		}

		private void RequestGPSEphem( IXMETRA.IO.Bytes bytes )
		{
			if ( null == control ) return;

			BytesReader
				byteReader = new BytesReader( bytes );
			OrderedBinaryReader
				reader = new OrderedBinaryReader( byteReader );
			PRN
				prn = new PRN();

			if ( prn.ReadFrom( reader ) )
				control.RequestGPSEphemeris( prn );
		}

		private void RequestEphemerides()
		{
			if ( null == control ) return;

			control.RequestEphemerides();
		}

		/// <summary>
		/// Null until assigned through ObsControl; every request method checks it before calling.
		/// </summary>
		private IObsControl
			control;
		private	TelegramDevice
			teleDevice;
		private TelegramFilter
			filter;
	}
}
