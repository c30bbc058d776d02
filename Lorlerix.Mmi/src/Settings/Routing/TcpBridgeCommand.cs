/*
 * Routes a router COM port to its ComPort.ModuleSocket with SetTcpBridge, passing outputOnly
 * through, and saves the router config. It then polls through the timer until the port's module
 * socket reads back as requested. A match sets Success, and OnComplete then removes the command
 * from CommandManager and from the timer.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Settings.Routing
{
	public class TcpBridgeCommand : Lorlerix.Mmi.BaseClasses.Command
	{
		#region members

		public new const int Ident = 402;

		/// <summary>
		/// This is the target port; ComMenu passes the ComPort entry it has just updated.
		/// </summary>
		private ComPort comPortConfig;
		private bool outputOnly;

		#endregion

		#region construction

		public TcpBridgeCommand( IXMETRA.Timer _timer, ComPort _comPortConfig, bool _outputOnly )
			: base( Ident, _timer )
		{
			this.comPortConfig = _comPortConfig;
			this.outputOnly = _outputOnly;
		}

		#endregion

		#region Lorlerix.Mmi.BaseClasses.Command methods

		protected override void CheckState()
		{
			ComPort comPort = new ComPort();
			comPort.Number = this.comPortConfig.Number;

			bool bSuccess = true;

			// Neither read result is checked, so success rests only on the socket comparison
			// below.
			RouterProxy.Instance.GetCom( comPort );
			RouterProxy.Instance.GetModuleSocket( comPort );

			// The comparison ignores case, and "none" for an unrouted port is compared like any
			// other socket string.
			if ( System.String.Compare( comPort.ModuleSocket, this.comPortConfig.ModuleSocket, true ) != 0 )
			{
				bSuccess = false;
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

			// The bridge request and the config save both happen before the first check.
			RouterProxy.Instance.SetTcpBridge( this.comPortConfig, this.outputOnly );

			RouterProxy.Instance.SaveConfig();

			this.timer.AddRepeat( 1000, 1000, new System.EventHandler( this.HandleCheckRepeater ) );
		}

		private void HandleCheckRepeater( object sender, System.EventArgs args )
		{
			this.CheckState();
		}

		/// <summary>
		/// Completion runs the base first, then removes the command from CommandManager and stops
		/// the repeated check.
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
