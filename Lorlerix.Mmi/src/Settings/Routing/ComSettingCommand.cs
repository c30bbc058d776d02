/*
 * Writes one router COM port's settings, for either an external port or a port on the GNSS side.
 * It saves the router config and then polls through the timer until the port reads back with
 * matching settings. OnStart sends the settings and saves the config, and it registers
 * HandleCheckRepeater with the timer. That handler calls CheckState, which sets Success and calls
 * OnComplete on a match. OnComplete then removes the command from CommandManager and from the
 * timer.
 */
using System;
using Lorlerix.API.Logging;
using IXMETRA;
using Lorlerix.LD5.Common;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Settings.Routing
{
	public class ComSettingCommand : Lorlerix.Mmi.BaseClasses.Command
	{
		#region members

		public new const int ExternalIdent = 401;
		public const int InternalCom11Ident = 409;
		public const int InternalCom12Ident = 410;

		/// <summary>
		/// The target settings; its Number picks the port that is read back.
		/// </summary>
		private ComPort comPortConfig;
		/// <summary>
		/// This flag picks SetInternalCom or SetExternalCom in OnStart and the "gnss" read-back in
		/// CheckState.
		/// </summary>
		private bool internalComPort;

		#endregion

		#region construction

		public ComSettingCommand( IXMETRA.Timer _timer, ComPort _comPortConfig, bool _internalComPort )
			: base( ExternalIdent, _timer )
		{
			this.comPortConfig = _comPortConfig;
			this.internalComPort = _internalComPort;
		}

		#endregion

		#region Lorlerix.Mmi.BaseClasses.Command methods

		protected override void CheckState()
		{
			// This guard stops a timer tick that arrives after success from completing the command
			// a second time.
			if ( this.State == CommandState.Success )
			{
				return;
			}

			ComPort comPort = new ComPort();
			comPort.Number = this.comPortConfig.Number;

			bool bSuccess = true;


			// If the read fails, the command keeps polling and no failure state is set here. An
			// internal port is read as the GNSS card's, as OnStart set it.
			if ( RouterProxy.Instance.GetCom( comPort, this.internalComPort ? "gnss" : null ) == false )
			{
				bSuccess = false;
			}

			if ( bSuccess == true )
			{
				// The comparisons ignore case and stop at the first field that differs;
				// String.Compare treats two nulls as equal.
				if ( System.String.Compare( comPort.Baudrate, this.comPortConfig.Baudrate, true ) != 0 )
				{
					bSuccess = false;
				}
				else if ( System.String.Compare( comPort.Databits, this.comPortConfig.Databits, true ) != 0 )
				{
					bSuccess = false;
				}
				else if ( System.String.Compare( comPort.Stopbits, this.comPortConfig.Stopbits, true ) != 0 )
				{
					bSuccess = false;
				}
				else if ( System.String.Compare( comPort.Parity, this.comPortConfig.Parity, true ) != 0 )
				{
					bSuccess = false;
				}
				else if ( System.String.Compare( comPort.Protocol, this.comPortConfig.Protocol, true ) != 0 )
				{
					bSuccess = false;
				}
			}

			if ( bSuccess == true )
			{
				SetState( CommandState.Success );
				OnComplete();
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			if ( this.internalComPort )
			{
				RouterProxy.Instance.SetInternalCom( this.comPortConfig );
			}
			else
			{
				RouterProxy.Instance.SetExternalCom( this.comPortConfig );
			}

			// The config is saved right after the write and before any read-back check.
			RouterProxy.Instance.SaveConfig();

			// The repeated check runs until OnComplete removes this handler from the timer.
			this.timer.AddRepeat( 1000, 1000, new System.EventHandler( this.HandleCheckRepeater ) );
		}


		private void HandleCheckRepeater( object sender, System.EventArgs args )
		{
			this.CheckState();
		}


		/// <summary>
		/// Completion runs the base first, then removes the command from CommandManager and from
		/// the timer.
		/// </summary>
		protected override void OnComplete()
		{
			base.OnComplete();

			// Stop trying to check the state...
			Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Remove( this );
			this.timer.Remove( new System.EventHandler( this.HandleCheckRepeater ) );
		}

		#endregion

	}
}
