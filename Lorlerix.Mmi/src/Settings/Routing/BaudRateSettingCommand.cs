/*
 * Asks the GNSS receiver, through the options-message control, to change the baud rate of its COM1
 * port, its COM2 port or both, and finishes once the driver reports the requested rates. The
 * constructors record a target per port, where null means that port is left alone, and subscribe
 * to the driver's ValueChanged for the ports. OnStart sends the set requests. Each ValueChanged
 * reruns CheckState, which marks Success and completes once every requested port matches.
 * OnComplete removes the command from CommandManager, unhooks the requested ports and logs a
 * status event for each requested port if the state is Fail.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Logging;
using Lorlerix.API.GNSSDevice;
using IXMETRA;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Settings.Routing
{
	public class BaudRateSettingCommand : Lorlerix.Mmi.BaseClasses.Command
	{
		#region members

		/// <summary>
		/// ComMenu passes this value to CommandManager.Find to pick up a command that is still
		/// registered.
		/// </summary>
		public new const int Ident = 408;

		private Lorlerix.Mmi.Proxies.Oem6OptionsMessageControl control;
		/// <summary>
		/// Target rates in the form "baud" plus the number (for example "baud9600"), or null for a
		/// port that must not be changed; every branch in CheckState, OnStart and OnComplete tests
		/// these for null.
		/// </summary>
		private string baudrate1;
		private string baudrate2;

		#endregion

		#region construction
		/// <summary>
		/// isCom1 picks which port gets _baudrate, and the other target stays null; only the chosen
		/// port's ValueChanged is hooked.
		/// </summary>
		public BaudRateSettingCommand( IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, bool isCom1, string _baudrate )
			: base( Ident, _timer )
		{
			this.control = _control;
			if ( isCom1 )
			{
				( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM1BaudRate.ValueChanged += new System.EventHandler( this.ValueChanged );
				this.baudrate1 = _baudrate;
				this.baudrate2 = null;
			}
			else
			{
				( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM2BaudRate.ValueChanged += new System.EventHandler( this.ValueChanged );
				this.baudrate1 = null;
				this.baudrate2 = _baudrate;
			}
		}

		/// <summary>
		/// Either rate may be null, and that port is then skipped in CheckState and OnStart; both
		/// ports' ValueChanged events are hooked in any case.
		/// </summary>
		public BaudRateSettingCommand( IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, string _baudrate1, string _baudrate2 )
			: base( Ident, _timer )
		{
			this.control = _control;
			this.baudrate1 = _baudrate1;
			this.baudrate2 = _baudrate2;
			( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM1BaudRate.ValueChanged += new System.EventHandler( this.ValueChanged );
			( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM2BaudRate.ValueChanged += new System.EventHandler( this.ValueChanged );
		}
		#endregion

		#region properties

		public string Baudrate1
		{
			get { return this.baudrate1; }
		}

		public string Baudrate2
		{
			get { return this.baudrate2; }
		}

		#endregion

		#region Lorlerix.Mmi.BaseClasses.Command methods

		/// <summary>
		/// Runs on each driver value change and does nothing until every requested port matches.
		/// For example, if baud9600 is requested while the driver still reports 38400, then
		/// "baud38400" differs and the command keeps waiting.
		/// </summary>
		protected override void CheckState()
		{
			string b1 = null;
			string b2 = null;
			if ( this.baudrate1 != null )
			{
				// A port whose rate was not requested is never read, so its null value compares
				// equal to the null target. The driver holds the bare number (115200), the request
				// its name (baud115200).
				b1 = "baud" + ( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM1BaudRate.Value;
			}
			if ( this.baudrate2 != null )
			{
				b2 = "baud" + ( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM2BaudRate.Value;
			}

			if ( b1 == this.baudrate1
			&&   b2 == this.baudrate2 )
			{
				SetState( CommandState.Success );
				OnComplete();
			}
		}

		/// <summary>
		/// The set requests only send the change, and the outcome is seen later through
		/// ValueChanged and CheckState.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			if ( this.baudrate1 != null )
			{
				this.control.SetCom1BaudRate( this.baudrate1 );
			}
			if ( this.baudrate2 != null )
			{
				this.control.SetCom2BaudRate( this.baudrate2 );
			}
		}

		/// <summary>
		/// Removal from CommandManager comes first, so the command stops being checked before its
		/// handlers are unhooked.
		/// </summary>
		protected override void OnComplete()
		{
			// Stop trying to check the state...
			Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Remove( this );
			if ( this.baudrate1 != null )
			{
				( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM1BaudRate.ValueChanged -= new System.EventHandler( this.ValueChanged );
			}
			if ( this.baudrate2 != null )
			{
				( ( Lorlerix.API.GNSSDevice.IControlViewer ) ( ( Lorlerix.API.GNSSDevice.IGNSSDeviceController ) Lorlerix.Mmi.Proxies.GnssDriver.Instance.GNSSDevice ).Control ).COM2BaudRate.ValueChanged -= new System.EventHandler( this.ValueChanged );
			}

			base.OnComplete();
			// This test runs after base.OnComplete, so it sees the state that the base left.
			if ( this.State == CommandState.Fail )
			{
				if ( this.baudrate1 != null )
				{
					Lorlerix.API.Logging.EventLogger.TheEventLog.ReportEvent( "System", "Cannot set COM1 baud rate", this.baudrate1, EventType.Status );
				}
				if ( this.baudrate2 != null )
				{
					Lorlerix.API.Logging.EventLogger.TheEventLog.ReportEvent( "System", "Cannot set COM2 baud rate", this.baudrate2, EventType.Status );
				}
			}
		}



		/// <summary>
		/// One handler serves both port subscriptions, because CheckState compares both ports on
		/// each call.
		/// </summary>
		private void ValueChanged( object sender, System.EventArgs e )
		{
			CheckState();
		}
		#endregion
	}
}
