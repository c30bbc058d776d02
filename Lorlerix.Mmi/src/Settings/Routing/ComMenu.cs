/*
 * Edits how one entry of the comPorts array, chosen by currentComPort, is routed to a module data
 * stream, and sets that port's serial parameters over two pages. The DATASTREAM page offers the
 * streams that CanConfigureStream allows. Choosing anything other than "None" leads to the CONFIG
 * page, which has protocol, baud, data bits, parity and stop bits. ApplyChanges clears the port's
 * TCP bridge, writes the choices into the shared ComPort, and queues commands in order: receiver
 * baud rate, internal GNSS ports, TCP bridge, then the external port. HandleCommandCompleted
 * starts each queued command after the previous one and returns to the previous menu when the
 * queue is empty. While updating is true, keys are ignored and Apply shows "Updating".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Configuration;
using Lorlerix.Mmi.Configuration.GNSS;
using Lorlerix.Mmi.Configuration.Iala;
using Lorlerix.Mmi.Configuration.LBand;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.Settings.Routing;
using Lorlerix.API.Logging;
using Lorlerix.LD5.Common;
namespace Lorlerix.Mmi.Settings.Routing
{
	public class ComMenu : Lorlerix.Mmi.BaseClasses.DataMenu
	{
		#region members

		/// <summary>
		/// With the do-while in ApplyChanges, a value of 0 or 1 both give exactly one
		/// ClearTcpBridge call.
		/// </summary>
		private const int ClearTcpBridgeAttempts = 3;
		/// <summary>
		/// Each field holds the latest command of its kind. It is either found in CommandManager at
		/// construction or created by an Add method, and CloseMenu unhooks every one that is
		/// non-null.
		/// </summary>
		private BaudRateSettingCommand baudRateCommand;
		private TcpBridgeCommand comTcpCommand;
		private ComSettingCommand externalComSettingCommand;
		private ComSettingCommand internalCom11SettingCommand;
		private ComSettingCommand internalCom12SettingCommand;
		/// <summary>
		/// True while queued commands run; it disables Apply in OnPaint and blocks keys in
		/// MenuKeyDown.
		/// </summary>
		private bool updating;

		/// <summary>
		/// This is the caller's array. ApplyChanges writes the current entry in place, and
		/// CanConfigureStream and getLowestBaudRate read the entries of the other ports.
		/// </summary>
		private ComPort[] comPorts;
		private int currentComPort;

		/// <summary>
		/// This is a FIFO queue in which only the head runs. HandleCommandCompleted always removes
		/// index 0, so the order of the Add calls is the order in which the commands execute.
		/// </summary>
		private System.Collections.Generic.List<Lorlerix.Mmi.BaseClasses.Command> commands = new System.Collections.Generic.List<Lorlerix.Mmi.BaseClasses.Command>();
		/// <summary>
		/// Socket number as a string for the chosen stream, or "none"; it starts as the port's
		/// current ModuleSocket.
		/// </summary>
		private string selectedSocket;
		private RoutingConfig routingConfig;

		/// <summary>
		/// socketOptions and optionNames are parallel, so the same index holds a socket and its
		/// display label, with "none"/"None" at index 0.
		/// </summary>
		private Lorlerix.Mmi.BaseClasses.FieldOptions socketOptions;
		private Lorlerix.Mmi.BaseClasses.FieldOptions optionNames;
		private Lorlerix.Mmi.BaseClasses.FieldOptions protocolOptions;
		/// <summary>
		/// The CONFIG-page option lists stay null until SetConfigPage first runs, and ApplyChanges
		/// uses a null baudrateOptions to skip the serial fields.
		/// </summary>
		private Lorlerix.Mmi.BaseClasses.FieldOptions baudrateOptions;
		private Lorlerix.Mmi.BaseClasses.FieldOptions databitsOptions;
		private Lorlerix.Mmi.BaseClasses.FieldOptions parityOptions;
		private Lorlerix.Mmi.BaseClasses.FieldOptions stopbitsOptions;

		#endregion

		#region helper methods

		/// <summary>
		/// Create the two list of streams and options that are available.
		/// </summary>
		private void CreateStreamLists()
		{
			System.Collections.Generic.List<string> socketOptionsList = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> optionNamesList = new System.Collections.Generic.List<string>();
			var operationMode = Lorlerix.Mmi.Configuration.Settings.Instance.OperatingMode;

			// Putting "none" first makes index 0 stand for an unrouted port.
			socketOptionsList.Add( "none" );
			optionNamesList.Add( "None" );

			int socket = Lorlerix.Mmi.Configuration.LBand.Settings.App.RTCM1Port;
			if ( CanConfigureStream( socket ) )
			{
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			socket = Lorlerix.Mmi.Configuration.LBand.Settings.App.RTCM2Port;
			if ( CanConfigureStream( socket ) )
			{
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			socket = Convert.ToInt32( Lorlerix.Mmi.Configuration.LBand.Settings.App.ControlPort );
			if ( CanConfigureStream( socket ) )
			{
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			if ( HardwareVariant.GnssPresent )
			{
				socket = Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data1Port;
				if ( CanConfigureStream( socket ) )
				{
					socketOptionsList.Add( socket.ToString() );
					optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
				}
			}

			socket = Lorlerix.Mmi.Configuration.Iala.Settings.App.Data1Port;
			if ( CanConfigureStream( socket ) )
			{
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			// The two NMEA streams are offered whenever GNSS hardware is present, without a
			// CanConfigureStream check.
			if ( HardwareVariant.GnssPresent )
			{
				socket = Lorlerix.Mmi.Configuration.GNSS.Settings.App.NmeaaPort;
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );

				socket = Lorlerix.Mmi.Configuration.GNSS.Settings.App.NmeabPort;
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			socket = Convert.ToInt32( Configuration.Settings.Instance.ExternalRtcmPort );
			if ( CanConfigureStream( socket ) )
			{
				socketOptionsList.Add( socket.ToString() );
				optionNamesList.Add( ComPortNaming.GetPortLabel( socket ) );
			}

			// The lists are rebuilt on every SetDataStreamPage, so they reflect the current routes
			// of the other ports.
			this.socketOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( socketOptionsList.ToArray() );
			this.optionNames = new Lorlerix.Mmi.BaseClasses.FieldOptions( optionNamesList.ToArray() );
		}

		/// <summary>
		/// Checks if stream name is valid and best placed to be configurable.
		/// </summary>
		/// <param name="socket">socket of stream</param>
		/// <returns>true iff stream is available and/or not being handled through Com1 or Com2.</returns>
		private bool CanConfigureStream( int socket )
		{
			DataSourceIOConfig source;
			// A socket with no source in routingConfig is never offered.
			source = this.routingConfig.FindSource( socket );
			if ( source == null )
			{
				return false;
			}

			var operationMode = Configuration.Settings.Instance.OperatingMode;

			// A source that is not ConfigurableOnceLD5 can be offered on several ports at the same
			// time.
			if ( !source.ConfigurableOnceLD5 )
			{
				return true;
			}

			// Otherwise the stream is excluded when another of the ports 0 to 2 already carries
			// it. For example, with currentComPort 1 and port 0 routed to socket S, S is hidden;
			// if port 1 itself carries S, S stays selectable.
			if ( this.currentComPort != 0 && this.comPorts[0].ModuleSocket == socket.ToString() )
			{
				return false;
			}

			if ( this.currentComPort != 1 && this.comPorts[1].ModuleSocket == socket.ToString() )
			{
				return false;
			}

			if ( this.currentComPort != 2 && this.comPorts[2].ModuleSocket == socket.ToString() )
			{
				return false;
			}

			return true;
		}

		#endregion




		#region construction
		public ComMenu( Lorlerix.Mmi.BaseClasses.MmiMenu previousForm, ComPort[] comPorts, int currentComPort, RoutingConfig routingConfig )
			: base( previousForm )
		{
			this.Resource = new System.Resources.ResourceManager( "Lorlerix.MMI.Settings.Routing.Com.Strings", System.Reflection.Assembly.GetExecutingAssembly() );

			// The title uses a 1-based number, so index 0 shows as port 1.
			this.SetName( LocaleGetString( "Name" ) + (currentComPort + 1).ToString() );

			this.updating = false;
			this.DataWidget.ApplyButton.Enabled = false;

			// These commands may still be registered with CommandManager from an earlier apply;
			// CheckCommandWaiting re-attaches to those still Waiting.
			this.baudRateCommand = Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find( BaudRateSettingCommand.Ident ) as Lorlerix.Mmi.Settings.Routing.BaudRateSettingCommand;
			this.comTcpCommand = Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find( TcpBridgeCommand.Ident ) as Lorlerix.Mmi.Settings.Routing.TcpBridgeCommand;
			this.internalCom11SettingCommand = Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find( ComSettingCommand.InternalCom11Ident ) as Lorlerix.Mmi.Settings.Routing.ComSettingCommand;
			this.internalCom12SettingCommand = Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find( ComSettingCommand.InternalCom12Ident ) as Lorlerix.Mmi.Settings.Routing.ComSettingCommand;
			this.externalComSettingCommand = Lorlerix.Mmi.BaseClasses.CommandManager.Instance.Find( ComSettingCommand.ExternalIdent ) as Lorlerix.Mmi.Settings.Routing.ComSettingCommand;
			this.CheckCommandWaiting();

			this.comPorts = comPorts;

			this.currentComPort = currentComPort;
			// Starting from the current route lets SetDataStreamPage preselect it in the list.
			this.selectedSocket = comPorts[currentComPort].ModuleSocket;

			this.routingConfig = routingConfig;
			this.DataWidget.Modifiable = true;
			// SetDataStreamPage reads comPorts, currentComPort, routingConfig and selectedSocket,
			// so those must be assigned before this call.
			this.SetDataStreamPage();

			this.DataWidget.FieldSelected += new System.EventHandler( this.FieldSelected );

			// The popup is sized and placed over the data page so that option lists open over the
			// fields.
			this.PopupWidget.ParentSize = this.DataWidget.PageSize;
			this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;
		}


		/// <summary>
		/// Each found command still in the Waiting state is queued and hooked, in the order baud
		/// rate, COM11, COM12, TCP bridge, external. If any is waiting, the menu opens in updating
		/// mode.
		/// </summary>
		private void CheckCommandWaiting()
		{
			bool waiting = false;
			if ( this.baudRateCommand != null
			&&   this.baudRateCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				waiting = true;
				this.commands.Add( this.baudRateCommand );
				this.baudRateCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.internalCom11SettingCommand != null
			&&   this.internalCom11SettingCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				waiting = true;
				this.commands.Add( this.internalCom11SettingCommand );
				this.internalCom11SettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.internalCom12SettingCommand != null
			&&   this.internalCom12SettingCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				waiting = true;
				this.commands.Add( this.internalCom12SettingCommand );
				this.internalCom12SettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.comTcpCommand != null
			&&   this.comTcpCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				waiting = true;
				this.commands.Add( this.comTcpCommand );
				this.comTcpCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.externalComSettingCommand != null
			&&   this.externalComSettingCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				waiting = true;
				this.commands.Add( this.externalComSettingCommand );
				this.externalComSettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );
			}

			this.updating = waiting;
			this.Invalidate();
			return;
		}
		#endregion



		#region Lorlerix.Mmi.BaseClasses.Menu methods

		/// <summary>
		/// Commands are only unhooked here, not removed from CommandManager, so any running command
		/// carries on after the menu closes.
		/// </summary>
		public override void CloseMenu()
		{
			this.DataWidget.FieldSelected -= new EventHandler( this.FieldSelected );

			if ( this.baudRateCommand != null )
			{
				this.baudRateCommand.Completed -= new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.comTcpCommand != null )
			{
				this.comTcpCommand.Completed -= new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.internalCom11SettingCommand != null )
			{
				this.internalCom11SettingCommand.Completed -= new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.internalCom12SettingCommand != null )
			{
				this.internalCom12SettingCommand.Completed -= new System.EventHandler( this.HandleCommandCompleted );
			}

			if ( this.externalComSettingCommand != null )
			{
				this.externalComSettingCommand.Completed -= new System.EventHandler( this.HandleCommandCompleted );
			}

			base.CloseMenu();
		}
		
		/// <summary>
		/// greyed is always false, so fields are drawn active, and DataChanged always returns true,
		/// so Apply is enabled whenever no command is running.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			if ( this.updating )
			{
				this.DataWidget.ApplyButton.Enabled = false;
				this.DataWidget.ApplyButton.Text = "Updating";
			}
			else
			{
				// On the DATASTREAM page, Apply reads "Apply" for None, because that choice
				// applies at once, and "Next" otherwise, because it leads to the CONFIG page.
				bool greyed = false;
				if ( this.page == Page.DATASTREAM )
				{
					this.DataWidget.SetFieldValue( 0, optionNames.SelectedOption, !greyed );
					if ( optionNames.SelectedOption == "None" )
					{
						DataWidget.ApplyButton.Text = "Apply";
					}
					else
					{
						DataWidget.ApplyButton.Text = "Next";
					}
				}
				else
				{
					DataWidget.SetFieldValue( 0, protocolOptions.SelectedOption, true );
					DataWidget.SetFieldValue( 1, baudrateOptions.SelectedOption, !greyed );
					DataWidget.SetFieldValue( 2, databitsOptions.SelectedOption, !greyed );
					DataWidget.SetFieldValue( 3, parityOptions.SelectedOption, !greyed );
					DataWidget.SetFieldValue( 4, stopbitsOptions.SelectedOption, !greyed );
					DataWidget.ApplyButton.Text = "Apply";
				}
				this.DataWidget.ApplyButton.Enabled = this.DataChanged();
			}

			// Marking the button dirty makes it redraw with its new text and enabled state.
			this.DataWidget.ApplyButton.Dirty = true;

			this.DrawMenu();
			this.DataWidget.Draw();
			this.PopupWidget.Draw();
			OffScreen.Instance.DrawImage( e );
		}

		/// <summary>
		/// While updating, keys are swallowed, so the user can neither edit nor leave until the
		/// queue empties.
		/// </summary>
		protected override void MenuKeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			if ( this.updating == false )
			{
				base.MenuKeyDown( sender, e );
			}
		}
		#endregion
		#region Lorlerix.Mmi.BaseMenus.DataMenu methods
		/// <summary>
		/// page decides which handler FieldSelected calls and which fields OnPaint fills.
		/// </summary>
		private enum Page { DATASTREAM, CONFIG };
		private Page page;

		private void FieldSelected( object sender, System.EventArgs e )
		{
			if ( this.page == Page.DATASTREAM )
			{
				this.DataStreamPageFieldSelected();
			} else
			{
				ConfigPageFieldSelected();
			}
		}
		#endregion




		#region Private methods
		private void DataStreamPageFieldSelected()
		{
			if ( this.DataWidget.ApplyButton.Selected )
			{
				// The displayed label is mapped back to its socket through the shared index of the
				// two parallel lists.
				this.selectedSocket = socketOptions[this.optionNames.IndexOf( this.DataWidget.GetFieldValue( 0 ) )];
				// None is applied at once. baudrateOptions is still null unless the CONFIG page
				// was shown earlier, and in that case ApplyChanges leaves the serial fields alone.
				if ( optionNames.SelectedOption == "None" )
				{
					this.ApplyChanges();
				}
				else
				{
					this.DataWidget.DataWidgetKeyDown( Lorlerix.Mmi.BaseClasses.KEY.UP );
					this.SetConfigPage();
				}
			}
			else
			{
				// Any other field opens the stream list as a popup at the selected field.
				optionNames.StartEdit();
				this.PopupWidget.SetFieldOptions( optionNames );
				this.PopupWidget.ScreenIndex = this.DataWidget.SelectedFieldScreenIndex;
				this.PopupWidget.Visible = true;
			}
		}

		private void ConfigPageFieldSelected()
		{
			// The client button is the "Back" button set by SetConfigPage; going back rebuilds the
			// stream lists but keeps selectedSocket.
			if ( this.DataWidget.ClientButton.Selected )
			{
				this.DataWidget.DataWidgetKeyDown( Lorlerix.Mmi.BaseClasses.KEY.DOWN );
				this.SetDataStreamPage();
			}
			else if ( this.DataWidget.ApplyButton.Selected )
			{
				this.ApplyChanges();
			}
			else
			{
				// The index follows the field order in SetConfigPage: 0 protocol, 1 baud, 2 data
				// bits, 3 parity, 4 stop bits.
				switch ( this.DataWidget.SelectedFieldIndex )
				{
				case 0:
					protocolOptions.StartEdit();
					this.PopupWidget.SetFieldOptions( protocolOptions );
					break;
				case 1:
					this.baudrateOptions.StartEdit();
					this.PopupWidget.SetFieldOptions( baudrateOptions );
					break;
				case 2:
					this.databitsOptions.StartEdit();
					this.PopupWidget.SetFieldOptions( databitsOptions );
					break;
				case 3:
					this.parityOptions.StartEdit();
					this.PopupWidget.SetFieldOptions( parityOptions );
					break;
				case 4:
					this.stopbitsOptions.StartEdit();
					this.PopupWidget.SetFieldOptions( stopbitsOptions );
					break;
				default:
					break;
				}
				this.PopupWidget.ScreenIndex = this.DataWidget.SelectedFieldScreenIndex;
				this.PopupWidget.Visible = true;
			}
		}

		/// <summary>
		/// The steps are: clear the bridge, write the choices into the ComPort, work out the
		/// internal GNSS port rates, queue the commands and start the first one. The rest run from
		/// HandleCommandCompleted.
		/// </summary>
		private void ApplyChanges()
		{
			// The old socket is kept so the GNSS port rates are also recomputed when this port
			// leaves a GNSS data stream.
			string oldModuleSocket = this.comPorts[this.currentComPort].ModuleSocket;
			Boolean success = false;
			// The clear is tried up to ClearTcpBridgeAttempts times, on the UI thread. If the Router
			// still fails, nothing is applied and the screen stays as it was.
			int attempts = 0;
			do
			{
				success = RouterProxy.Instance.ClearTcpBridge( this.comPorts[ this.currentComPort ] );
			} while ( success == false && ++attempts < ClearTcpBridgeAttempts );
			// On failure no command is queued and updating stays false.
			if ( success == false )
			{
				return;
			}
			// The shared ComPort is changed before any command runs, and the TCP bridge and
			// external setting commands are given this same object.
			this.comPorts[ this.currentComPort ].ModuleSocket = this.selectedSocket;
			if ( this.baudrateOptions != null )
			{
				// The prefixes restore the stored form that SetConfigPage strips, so "9600"
				// becomes "baud9600"; parity and protocol are stored as shown.
				this.comPorts[ this.currentComPort ].Baudrate = "baud" + baudrateOptions.SelectedOption;
				this.comPorts[ this.currentComPort ].Databits = "bits" + databitsOptions.SelectedOption;
				this.comPorts[ this.currentComPort ].Parity = parityOptions.SelectedOption;
				this.comPorts[ this.currentComPort ].Stopbits = "stop" + stopbitsOptions.SelectedOption;
				this.comPorts[ this.currentComPort ].Protocol = protocolOptions.SelectedOption;
			}
			string com11rate = null;
			string com12rate = null;

			// Internal COM11 follows the GNSS Data1Port stream and COM12 follows Data2Port. When
			// this port moves onto or off that stream, the internal rate becomes the lowest among
			// the ports still on it.
			if ( oldModuleSocket == Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data1Port.ToString()
			||   this.selectedSocket == Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data1Port.ToString() )
			{
				com11rate = this.getLowestBaudRate( Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data1Port.ToString() );
			}
			if ( oldModuleSocket == Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data2Port.ToString()
			||   this.selectedSocket == Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data2Port.ToString() )
			{
				com12rate = this.getLowestBaudRate( Lorlerix.Mmi.Configuration.GNSS.Settings.App.Data2Port.ToString() );
			}

			// Clearing drops any re-attached waiting commands from this queue; they stay in
			// CommandManager.
			this.commands.Clear();
			if ( com11rate != null
			&&   com12rate != null )
			{
				// com11rate goes to receiver COM1 and com12rate to COM2, and each is followed by
				// the matching router internal-port command.
				this.AddBaudRateCommand( com11rate, com12rate );
				this.AddInternalCom11SettingCommand( com11rate );
				this.AddInternalCom12SettingCommand( com12rate );
			}
			else if ( com11rate != null )
			{
				this.AddBaudRateCommand( true, com11rate );
				this.AddInternalCom11SettingCommand( com11rate );
			}
			else if ( com12rate != null )
			{
				this.AddBaudRateCommand( false, com12rate );
				this.AddInternalCom12SettingCommand( com12rate );
			}

			// The TCP bridge command is queued even when the port is being unrouted, but
			// AddTcpCommand adds nothing for a socket unknown to routingConfig.
			this.AddTcpCommand();
			if ( this.selectedSocket != "none" )
			{
				this.AddExternalComSettingCommand();
			}

			this.updating = true;

			// Only the head starts here; each later command starts when the one before it
			// completes.
			this.commands[ 0 ].Start();
			
		}

		/// <summary>
		/// Always true, so Apply is never greyed for lack of changes.
		/// </summary>
		private bool DataChanged()
		{
			return true;
		}

		private void SetDataStreamPage()
		{
			page = Page.DATASTREAM;
			this.CreateStreamLists();
			this.optionNames.SelectedIndex = this.socketOptions.IndexOf( this.selectedSocket );
			this.DataWidget.SetFieldNames( new string[] { LocaleGetString( "DataStream" ) } );
			this.DataWidget.DeactivateClientButton();
			// The field count changes between pages, so the buffer is cleared and a full redraw is
			// forced.
			OffScreen.Instance.Gx.Clear( Style.Instance.GetBackgroundColor() );
			OffScreen.Instance.RedrawAll = true;
			this.Refresh();
		}

		private void SetConfigPage()
		{
			page = Page.CONFIG;
			string[] names = new string[] { LocaleGetString("Protocol"), LocaleGetString("Baud"), LocaleGetString("DataBits"), LocaleGetString("Parity"), LocaleGetString("StopBits") };

			string thisSocket = this.selectedSocket;
			// This is only reached with a stream other than None selected, so selectedSocket
			// parses as a socket number.
			DataSourceIOConfig source = this.routingConfig.FindSource( Convert.ToInt32( thisSocket ) );
			string[] baudrates = new string[source.ValidBaudRates.Count];
			for ( int index = 0; index < source.ValidBaudRates.Count; index++ )
			{
				baudrates[ index ] = source.ValidBaudRates[ index ].ToString();
			}

			protocolOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( new string[] { "RS232", "RS422" } );
			baudrateOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( baudrates );
			databitsOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( new string[] { "5", "6", "7", "8" } );
			parityOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( new string[] { "none", "odd", "even" } );
			stopbitsOptions = new Lorlerix.Mmi.BaseClasses.FieldOptions( new string[] { "1", "2" } );

			// The port's stored rate is preselected only when the stream is unchanged; otherwise
			// the source's LD5 default is used. For example, "baud38400" becomes "38400" after the
			// prefix is removed.
			if ( this.selectedSocket == this.comPorts[currentComPort].ModuleSocket
			&&   this.comPorts[ this.currentComPort ].Baudrate != null )
			{
				string baudrate = this.comPorts[ this.currentComPort ].Baudrate.Remove( 0, "baud".Length );
				this.baudrateOptions.SelectedIndex = this.baudrateOptions.IndexOf( baudrate );
			}
			else
			{
				var mode = Configuration.Settings.Instance.OperatingMode;
				this.baudrateOptions.SelectedIndex = this.baudrateOptions.IndexOf(source.DefaultBaudRateLD5);
			}
			// The other fields keep the port's stored values even for a new stream. Prefixes are
			// stripped, parity is lower-cased and protocol is upper-cased to match the option
			// text.
			if ( this.comPorts[ this.currentComPort ].Databits != null )
			{
				string databits = this.comPorts[ this.currentComPort ].Databits.Remove( 0, "bits".Length );
				this.databitsOptions.SelectedIndex = this.databitsOptions.IndexOf( databits );
			}
			if ( this.comPorts[ this.currentComPort ].Stopbits != null )
			{
				string stopbits = this.comPorts[ this.currentComPort ].Stopbits.Remove( 0, "stop".Length );
				this.stopbitsOptions.SelectedIndex = this.stopbitsOptions.IndexOf( stopbits );
			}
			if ( this.comPorts[ this.currentComPort ].Parity != null )
			{
				this.parityOptions.SelectedIndex = this.parityOptions.IndexOf( this.comPorts[ this.currentComPort ].Parity.ToLower() );
			}
			if ( this.comPorts[ this.currentComPort ].Protocol != null )
			{
				this.protocolOptions.SelectedIndex = this.protocolOptions.IndexOf( this.comPorts[ this.currentComPort ].Protocol.ToUpper() );
			}
			this.DataWidget.SetFieldNames( names );
			this.DataWidget.ActivateClientButton( "Back" );
			OffScreen.Instance.Gx.Clear( Style.Instance.GetBackgroundColor() );
			OffScreen.Instance.RedrawAll = true;
			this.Refresh();
		}

		/// <summary>
		/// Each Add method creates a command, registers it with CommandManager, hooks Completed and
		/// appends it to the queue, so calling order sets execution order.
		/// </summary>
		private void AddBaudRateCommand( bool isCom1, string baudRate )
		{
			// create BaudRateSettingCommand {Lorlerix.Mmi.Settings.Routing.BaudRateSettingCommand}
			this.baudRateCommand = new BaudRateSettingCommand( IXMETRA.Timer.UI, Oem6OptionsMessageControl.ControlInstance, isCom1, baudRate );

			// add to command manager
			CommandManager.Instance.Add( this.baudRateCommand );

			// hook finish handler
			this.baudRateCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.baudRateCommand );
		}

		/// <summary>
		/// This overload changes both receiver ports in one command.
		/// </summary>
		private void AddBaudRateCommand( string baudRate1, string baudRate2 )
		{
			// create BaudRateSettingCommand {Lorlerix.Mmi.Settings.Routing.BaudRateSettingCommand}
			this.baudRateCommand = new BaudRateSettingCommand( IXMETRA.Timer.UI, Oem6OptionsMessageControl.ControlInstance, baudRate1, baudRate2 );

			// add to command manager
			CommandManager.Instance.Add( this.baudRateCommand );

			// hook finish handler
			this.baudRateCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.baudRateCommand );
		}

		private void AddTcpCommand()
		{
			// create TcpBridgeCommand {Lorlerix.Mmi.Settings.Routing.TcpBridgeCommand}
			bool outputOnly = false;
			if ( this.comPorts[ this.currentComPort ].ModuleSocket != "none" )
			{
				string moduleSocket = this.comPorts[ this.currentComPort ].ModuleSocket;
				DataSourceIOConfig source = this.routingConfig.FindSource( Convert.ToInt32( moduleSocket ) );
				// When the routed socket has no source, the method returns without queuing a
				// bridge command.
				if (source == null)
				{
					return;
				}
				var mode = Configuration.Settings.Instance.OperatingMode;
				outputOnly = source.OutputOnlyLD5;
			}
			// outputOnly comes from the source's OutputOnlyLD5 and stays false for an unrouted
			// port.
			this.comTcpCommand = new TcpBridgeCommand( IXMETRA.Timer.UI, this.comPorts[currentComPort], outputOnly );

			// add to command manager
			CommandManager.Instance.Add( this.comTcpCommand );

			// hook finish handler
			this.comTcpCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.comTcpCommand );
		}

		/// <summary>
		/// The port's current settings are read from the GNSS side and only the baud rate is
		/// overridden, so the other parameters are written back unchanged.
		/// </summary>
		private void AddInternalCom11SettingCommand( string baudrate )
		{
			// create ComSettingCommand {Lorlerix.Mmi.Settings.Routing.ComSettingCommand}
			ComPort comPortConfig = new ComPort();
			comPortConfig.Number = 11;
			RouterProxy.Instance.GetCom( comPortConfig, "gnss" );
			comPortConfig.Baudrate = baudrate;

			// true makes the command use SetInternalCom and read back from the GNSS side.
			this.internalCom11SettingCommand = new ComSettingCommand( IXMETRA.Timer.UI, comPortConfig, true );

			// add to command manager
			CommandManager.Instance.Add( this.internalCom11SettingCommand );

			// hook finish handler
			this.internalCom11SettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.internalCom11SettingCommand );
		}

		private void AddInternalCom12SettingCommand( string baudrate )
		{
			// create ComSettingCommand {Lorlerix.Mmi.Settings.Routing.ComSettingCommand}
			ComPort comPortConfig = new ComPort();
			comPortConfig.Number = 12;
			RouterProxy.Instance.GetCom( comPortConfig, "gnss" );
			comPortConfig.Baudrate = baudrate;

			this.internalCom12SettingCommand = new ComSettingCommand( IXMETRA.Timer.UI, comPortConfig, true );

			// add to command manager
			CommandManager.Instance.Add( this.internalCom12SettingCommand );

			// hook finish handler
			this.internalCom12SettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.internalCom12SettingCommand );
		}

		/// <summary>
		/// The command is given the shared ComPort that ApplyChanges just filled, and false makes
		/// it use SetExternalCom.
		/// </summary>
		private void AddExternalComSettingCommand()
		{
			// create ComSettingCommand {Lorlerix.Mmi.Settings.Routing.ComSettingCommand}
			this.externalComSettingCommand = new ComSettingCommand( IXMETRA.Timer.UI, this.comPorts[currentComPort], false );

			// add to command manager
			CommandManager.Instance.Add( this.externalComSettingCommand );

			// hook finish handler
			this.externalComSettingCommand.Completed += new System.EventHandler( this.HandleCommandCompleted );

			// add to menu version
			this.commands.Add( this.externalComSettingCommand );
		}

		/// <summary>
		/// The head of the queue is always taken as the finished command, whatever the sender is. A
		/// popped command still in the Waiting state stops the queue, and updating then stays true.
		/// </summary>
		private void HandleCommandCompleted( object sender, EventArgs e )
		{
			// Get the command from the start of the list.
			Lorlerix.Mmi.BaseClasses.Command commandToStop = this.commands[ 0 ];

			// Unhook the finish detection
			commandToStop.Completed -= new System.EventHandler( this.HandleCommandCompleted );

			// Remove the command.
			this.commands.RemoveAt( 0 );

			// Check whether a running command has timed out...
			if ( commandToStop.State != Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting )
			{
				// If we have any more commands, then start them
				if ( this.commands.Count > 0 )
				{
					// Success and Fail both move on to the next command.
					this.commands[ 0 ].Start();
				}
				else
				{
					//COMMAND SUCCESS
					this.DelPath();
					// After the last command the menu hands back to the previous menu and closes
					// itself.
					this.PreviousMenu.ShowMenu( this );
					this.CloseMenu();
				}
			}
		}
		/// <summary>
		/// The lowest rate starts at baud115200, and the current port already holds its new rate at
		/// this point. For example, ports at baud9600 and baud38400 on the stream give baud9600,
		/// and no port on the stream gives baud115200.
		/// </summary>
		private String getLowestBaudRate( string moduleSocket )
		{
			string rate = "baud115200";
			foreach ( ComPort com in this.comPorts )
			{
				if ( com.ModuleSocket == moduleSocket )
				{
					rate = this.lowerRate( com.Baudrate, rate );
				}
			}
			return rate;
		}

		/// <summary>
		/// Both rates lose their four-character "baud" prefix before being compared as integers,
		/// and on a tie rate2 is returned. For example, ("baud9600", "baud115200") returns
		/// "baud9600".
		/// </summary>
		private string lowerRate( string rate1, string rate2 )
		{
			int left = Int32.Parse( rate1.Substring( 4 ) );
			int right = Int32.Parse( rate2.Substring( 4 ) );
			if ( left < right )
			{
				return rate1;
			}
			return rate2;
		}
		#endregion
	}
}
