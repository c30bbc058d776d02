/*
 * Shows a GNSS NMEA settings page whose Precision and PPP DQI fields mirror the receiver and sends
 * changes as commands on Apply. The previous* fields hold the last values read from the device and
 * the FieldOptions hold pending choices; comparing them decides whether Apply is enabled and which
 * commands go out. Each started command raises an updating flag that locks navigation until its
 * Completed handler rereads the device. When chosen port intervals move into or out of 10 Hz,
 * Apply first runs a tracking-change script and sends commands only after it finishes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Resources;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using System.IO;
using Lorlerix.API.Tools;

namespace Lorlerix.Mmi.Gnss.Config
{
	/// <summary>
	/// Menu for the nmea.
	/// </summary>
	public class NmeaConfigMenu : DataMenu
    {
        #region Member Data

        /// <summary>
        /// Device interval string for 10 Hz output; it is the last entry of nmeaIntervals, lining
        /// up with "10 Hz" in the rate options.
        /// </summary>
        private const string TenHertzInterval = "msec100";

        private NMEAFormatPrecisionCommand nmeaPrecisionCommand = null;
		private NMEAPPPDQICommand dqiCommand = null;
		private NMEARateCommand nmeaACommand = null;
		private NMEARateCommand nmeaBCommand = null;
		/// <summary>
		/// These hold values last read from the receiver, not the user's selection; -1 and the
		/// empty strings stand until the first read, so any selection differs from them.
		/// </summary>
		private int previousPrecision = -1;
		private int previousPrecIndex = -1;
		private PPPDQI previousDQI = PPPDQI.Mode1;
		private string previousNMEAaRate = "";
		private string previousNMEAbRate = "";

		/// <summary>
		/// Each is set when a command of that kind starts and cleared when its Completed handler
		/// sees it no longer Waiting.
		/// </summary>
		private bool dqiUpdating;
		private bool precisionUpdating;
		private bool nmeaAUpdating;
		private bool nmeaBUpdating;

		private FieldOptions dqiOptions;
		private FieldOptions precisionOptions;
		private FieldOptions nmeaARateOptions;
		private FieldOptions nmeaBRateOptions;
		private FieldOptions nmeaIntervals;

        private NotificationWidget notificationWidget;
        /// <summary>
        /// Number of commissioning scripts still running; CompleteCommissioning sends the commands
        /// only once it is back to zero.
        /// </summary>
        private int CurrentlyResetting = 0;

        private Commissioner asterxCommissioner;
        private Commissioner oem6Commissioner;
        private Oem6OptionsMessageControl messageControl;

        #endregion

        #region Constructor

        /// <summary>
        /// NMEA menu constructor.
        /// </summary>
        /// <param name="previousMenu">The previous menu.</param>
        public NmeaConfigMenu(MmiMenu previousMenu) : base(previousMenu)
		{
            Resource = new ResourceManager("Lorlerix.MMI.Gnss.Config.NmeaMenu.NmeaConfig.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

			// The options must exist before PopulatePrecision and PopulateDQI set their
			// SelectedIndex below.
			this.InitFieldOptions();

            messageControl = Oem6OptionsMessageControl.ControlInstance;
			
            DataWidget.SetFieldNames(new string[] { "Precision", "PPP DQI" });

			precisionUpdating = false;
			dqiUpdating = false;
			nmeaAUpdating = false;
			nmeaBUpdating = false;

			DataWidget.Modifiable = true;
			DataWidget.ApplyButton.Enabled = false;

			// Commands started before this menu was built may still be registered; picking them up
			// lets CheckCommandWaiting reattach completion handlers so this page still learns when
			// they finish.
			nmeaPrecisionCommand = CommandManager.Instance.Find(CommandManager.Id.NMEAPrecision) as NMEAFormatPrecisionCommand;
            dqiCommand = CommandManager.Instance.Find(CommandManager.Id.NMEAPPPDQI) as NMEAPPPDQICommand;
            
            CheckCommandWaiting();

            // Device value changes repopulate the fields and repaint; CloseMenu removes these
            // handlers.
            GnssDriver.Instance.GNSSDevice.Control.Precision.ValueChanged += new EventHandler(this.PrecisionChanged);
            GnssDriver.Instance.GNSSDevice.Control.DQI.ValueChanged += new EventHandler(this.PPPDQIChanged);

			this.PopulatePrecision();
			this.PopulateDQI();	
			
			DataWidget.FieldSelected += new EventHandler(this.FieldSelected);
			
			PopupWidget.ParentSize = DataWidget.PageSize;
			PopupWidget.ParentLocation = DataWidget.PageLocation;

            // The notification covers the whole menu area, from the origin at this menu's size.
            notificationWidget = new NotificationWidget();
            notificationWidget.ParentLocation = new Point(0, 0);
            notificationWidget.ParentSize = this.Size;
        }

        private void NMEAaRate_Changed(object sender, EventArgs e)
        {
            PopulateNMEAaRate();
            Invalidate();
        }

        private void NMEAbRate_Changed(object sender, EventArgs e)
        {
            PopulateNMEAbRate();
            Invalidate();
        }

        private void PopulateNMEAaRate()
        {
            previousNMEAaRate = GnssDriver.Instance.GNSSDevice.Control.Port[1].Interval;

            // nmeaIntervals and the rate options share index order, so the interval's position is
            // also the rate option index, e.g. "msec200" is 1, shown as "5 Hz".
            nmeaARateOptions.SelectedIndex = nmeaIntervals.IndexOf(previousNMEAaRate);
        }

        private void PopulateNMEAbRate()
        {
            previousNMEAbRate = GnssDriver.Instance.GNSSDevice.Control.Port[2].Interval;

            nmeaBRateOptions.SelectedIndex = nmeaIntervals.IndexOf(previousNMEAbRate);
        }


        /// <summary>
        /// Called when the precison has changed.
        /// </summary>
        void PrecisionChanged(object sender, EventArgs e)
        {			
			PopulatePrecision();
			Invalidate();
        }

		/// <summary>
		/// Called when the PPP DQI has changed.
		/// </summary>
		void PPPDQIChanged(object sender, EventArgs e)
		{			
			PopulateDQI();
			Invalidate();
		}

		/// <summary>
		/// Populate the precision
		/// </summary>
		private void PopulatePrecision()
		{
			// previousPrecision keeps the raw device value, while the displayed index below is
			// clamped.
			previousPrecision = GnssDriver.Instance.GNSSDevice.Control.Precision.Value;

			int value = GnssDriver.Instance.GNSSDevice.Control.Precision.Value;
			previousPrecIndex = precisionOptions.SelectedIndex;

			// Options start at precision 5, so value 7 gives index 2 ("7"); values below 5 clamp
			// to "5" and values above 8 clamp to "8".
			int index = value - 5;

			if (index < 0)
			{
				index = 0;
			}
			if (index > 3)
			{
				index = 3;
			}

			precisionOptions.SelectedIndex = index;
		}

		/// <summary>
		/// Populate the DQI.
		/// </summary>
		private void PopulateDQI()
		{
			previousDQI = (PPPDQI)GnssDriver.Instance.GNSSDevice.Control.DQI.Value;

			// Mode1 shows index 0 ("2"); any other mode shows index 1 ("5").
			dqiOptions.SelectedIndex = (previousDQI == PPPDQI.Mode1) ? 0 : 1;
		}

		/// <summary>
		/// Initalise the widget options.
		/// </summary>
		private void InitFieldOptions()
		{
			dqiOptions = new FieldOptions(new string[] { "2", "5" });
			precisionOptions = new FieldOptions(new string[] { "5", "6", "7", "8" });
			nmeaARateOptions = new FieldOptions(new string[] { "1 Hz", "5 Hz", "10 Hz" });
			nmeaBRateOptions = new FieldOptions(new string[] { "1 Hz", "5 Hz", "10 Hz" });
			// Same order as the rate options, so one index serves both the displayed rate and the
			// device interval string.
			nmeaIntervals = new FieldOptions(new string[] { "sec1", "msec200", TenHertzInterval});
		}


		/// <summary>
		/// Checks if any of the commands are waiting.
		/// </summary>
		private void CheckCommandWaiting()
		{
			// For each known command, the completion handler is attached while the command is
			// Waiting and detached otherwise, so only running commands report back to this page.
			if (dqiCommand != null)
			{
				if (dqiCommand.State == Command.CommandState.Waiting)
				{
					dqiCommand.Completed += new EventHandler(HandleDQICommandCompleted);
				}
				else
				{
					dqiCommand.Completed -= new EventHandler(HandleDQICommandCompleted);
				}
			}

			if (nmeaPrecisionCommand != null)
			{
				if (nmeaPrecisionCommand.State == Command.CommandState.Waiting)
				{
					nmeaPrecisionCommand.Completed += new EventHandler(HandleNMEAPrecisionCommandCompleted);
				}
				else
				{
					nmeaPrecisionCommand.Completed -= new EventHandler(HandleNMEAPrecisionCommandCompleted);
				}
			}

			if (nmeaACommand != null)
			{
				if (nmeaACommand.State == Command.CommandState.Waiting)
				{
					nmeaACommand.Completed += new EventHandler(HandleNMEAaCommandCompleted);
				}
				else
				{
					nmeaACommand.Completed -= new EventHandler(HandleNMEAaCommandCompleted);
				}
			}

			if (nmeaBCommand != null)
			{
				if (nmeaBCommand.State == Command.CommandState.Waiting)
				{
					nmeaBCommand.Completed += new EventHandler(HandleNMEAbCommandCompleted);
				}
				else
				{
					nmeaBCommand.Completed -= new EventHandler(HandleNMEAbCommandCompleted);
				}
			}

			Invalidate();
		}

		/// <summary>
		/// Called when the PPP DQI command has completed.
		/// </summary>
		private void HandleDQICommandCompleted(object sender, EventArgs e)
		{
			if (dqiCommand == null)
				return;

			// Detaching first makes the handler run once per attach.
			dqiCommand.Completed -= new EventHandler(HandleDQICommandCompleted);

			// Only a command that has left Waiting updates the stored value and clears the
			// updating flag.
			if (dqiCommand.State != Command.CommandState.Waiting)
			{
				// Stores what the device now reports, whatever the command's outcome, so
				// DataChanged compares against the real value.
				previousDQI = (PPPDQI)GnssDriver.Instance.GNSSDevice.Control.DQI.Value;

				dqiUpdating = false;

				DataWidget.Reset();
				Refresh();
				Invalidate();
			}
		}

		/// <summary>
		/// Called when the NMEA format precision command has completed.
		/// </summary>
		private void HandleNMEAPrecisionCommandCompleted(object sender, EventArgs e)
		{
			if (nmeaPrecisionCommand == null)
				return;

			nmeaPrecisionCommand.Completed -= new EventHandler(HandleNMEAPrecisionCommandCompleted);

			if (nmeaPrecisionCommand.State != Command.CommandState.Waiting)
			{
				// As with DQI, the device's current precision becomes the reference for
				// DataChanged.
				previousPrecision = GnssDriver.Instance.GNSSDevice.Control.Precision.Value;

				precisionUpdating = false;

				DataWidget.Reset();
				Refresh();
				Invalidate();
			}
		}

		/// <summary>
		/// Called when the NMEA A rate command has completed.
		/// </summary>
		private void HandleNMEAaCommandCompleted(object sender, EventArgs e)
		{
			if (nmeaACommand == null)
				return;

			nmeaACommand.Completed -= new EventHandler(HandleNMEAaCommandCompleted);

			if (nmeaACommand.State != Command.CommandState.Waiting)
			{
                // Port 1 carries the NMEA A rate.
                previousNMEAaRate = GnssDriver.Instance.GNSSDevice.Control.Port[1].Interval;

				nmeaAUpdating = false;

				DataWidget.Reset();
				Refresh();
				Invalidate();
			}
		}

		/// <summary>
		/// Called when the NMEA B rate command has completed.
		/// </summary>
		private void HandleNMEAbCommandCompleted(object sender, EventArgs e)
		{
			if (nmeaBCommand == null)
				return;

			nmeaBCommand.Completed -= new EventHandler(HandleNMEAbCommandCompleted);

			if (nmeaBCommand.State != Command.CommandState.Waiting)
			{
                // Port 2 carries the NMEA B rate.
                previousNMEAbRate = GnssDriver.Instance.GNSSDevice.Control.Port[2].Interval;

				nmeaBUpdating = false;

				DataWidget.Reset();
				Refresh();
				Invalidate();
			}
		}

		/// <summary>
		/// Closes the menu, removes all event handlers prior to closing.
		/// </summary>
		public override void CloseMenu()
		{			
			// Detaching keeps device and command events from reaching a closed menu; the commands
			// stay registered with the CommandManager.
			DataWidget.FieldSelected -= new EventHandler(this.FieldSelected);
            GnssDriver.Instance.GNSSDevice.Control.Precision.ValueChanged -= new EventHandler(this.PrecisionChanged);
            GnssDriver.Instance.GNSSDevice.Control.DQI.ValueChanged -= new EventHandler(this.PPPDQIChanged);

			if (nmeaPrecisionCommand != null)
			{
				nmeaPrecisionCommand.Completed -= new EventHandler(this.HandleNMEAPrecisionCommandCompleted);
			}

			if (dqiCommand != null)
			{
				dqiCommand.Completed -= new EventHandler(this.HandleDQICommandCompleted);
			}

			base.CloseMenu();
		}


		/// <summary>
		/// Handle the paint event
		/// </summary>
		/// <param name="e">Paint event arguments</param>
		protected override void OnPaint(PaintEventArgs e)
		{			
			// Only the precision and DQI flags change the Apply label; while either is set Apply
			// is disabled and reads Updating.
			if (precisionUpdating || dqiUpdating)
			{
				DataWidget.ApplyButton.Enabled = false;
				DataWidget.ApplyButton.Text = "Updating";
			}			
			else
			{
				// Otherwise Apply is enabled only when a pending precision or DQI choice differs
				// from the device values.
				DataWidget.ApplyButton.Enabled = this.DataChanged();
				DataWidget.ApplyButton.Text = "Apply";
			}

			DataWidget.ApplyButton.Dirty = true;

			// Field 0 shows precision and field 1 DQI, matching the names set in the constructor.
			DataWidget.SetFieldValue(0, precisionOptions.SelectedOption, true);
			DataWidget.SetFieldValue(1, dqiOptions.SelectedOption, true);

			DrawMenu();

			DataWidget.Draw();
			PopupWidget.Draw();
            notificationWidget.Draw();  
            OffScreen.Instance.DrawImage(e);
		}

        /// <summary>
        /// Key up event handler.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Key event args</param>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // Any of the four updating flags blocks the arrow keys and OK; other keys still reach
            // the base handler.
            if (precisionUpdating || dqiUpdating || nmeaAUpdating || nmeaBUpdating)
            {
                // Only the low byte of KeyCode is compared with the KEY values.
                switch ((KEY)((byte)e.KeyCode))
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    case KEY.OK:
                        //When commands are executing we don't want to allow key presses as they aren't modifiable.
                        return;
                    default:
                        break;
                }
            }
            base.MenuKeyDown(sender, e);
        }

		/// <summary>
		/// Called when a field has been selected.
		/// </summary>
		private void FieldSelected(Object sender, EventArgs e)
		{
			// On Apply, a first press that newly selects 10 Hz only shows the warning. A second
			// press while the warning is visible disables GLONASS tracking. Leaving 10 Hz
			// re-enables it. Otherwise commands are sent at once.
			if (DataWidget.ApplyButton.Selected)
			{
                try
                {
                    if(TenHertzSelected() && !notificationWidget.Visible)
                    {
                        ShowDisableSolutionsWarning();
                        return;
                    }
                    if (notificationWidget.Visible)
                    {
                        notificationWidget.Visible = false;
                        // UpdateNotificationWidget shows the widget again with a progress message
                        // until CompleteCommissioning hides it.
                        UpdateNotificationWidget(LocaleGetString("DisablingSolutions"));
                        ModifySolutions(false);
                        return;
                    }
                    else if (TenHertzDeselected())
                    {
                        UpdateNotificationWidget(LocaleGetString("EnablingSolutions"));
                        ModifySolutions(true);
                        return;
                    }

                    SendCommands();
                }
                catch (Exception)
                {
                    //Just make sure that the screen is cleared correctly and not stuck on updating.
                }
			}
			else
			{
				// Any index above 2 falls through to the NMEA B rate options.
				if (DataWidget.SelectedFieldIndex == 0)
				{
					PopupWidget.SetFieldOptions(precisionOptions);
					precisionOptions.StartEdit();
				}
				else if (DataWidget.SelectedFieldIndex == 1)
				{
					PopupWidget.SetFieldOptions(dqiOptions);
					dqiOptions.StartEdit();
				}
				else if (DataWidget.SelectedFieldIndex == 2)
				{
					PopupWidget.SetFieldOptions(nmeaARateOptions);
					nmeaARateOptions.StartEdit();
				}
				else
				{
					PopupWidget.SetFieldOptions(nmeaBRateOptions);
					nmeaBRateOptions.StartEdit();
				}

				PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
				PopupWidget.Visible = true;
				DataWidget.ApplyButton.Enabled = true;
			}
			Invalidate();
		}

        /// <summary>
        /// The argument chooses the tracking set written into the script; the counter rises before
        /// the script starts so CompleteCommissioning waits for it.
        /// </summary>
        private void ModifySolutions(bool enableGlonass)
        {
            CurrentlyResetting++;

            // Modify Asterx script
            asterxCommissioner = new Commissioner(GnssDriver.Instance.GNSSDevice.Device, "AsteRx Device");
            asterxCommissioner.CommissioningComplete += OnAsteRxCommissioningComplete;
            asterxCommissioner.StartScript(GetResetScript(enableGlonass));            
        }

        private Lorlerix.API.Tools.Commands.CommandScript GetResetScript(bool enableGlonass)
        {
            // Builds a one-command XML script in memory that sends setSatelliteTracking with
            // either GPS+GLONASS+SBAS or GPS+SBAS, with the given response text; the verbatim
            // strings keep the backslash in \s* literal.
            string script = @"<?xml version=""1.0"" encoding=""utf-8""?><script timeout=""15000"">  <command>";

            if (enableGlonass)
            {
                script += @"     <message>setSatelliteTracking, GPS+GLONASS+SBAS</message>";
            }
            else
            {
                script += @"     <message>setSatelliteTracking, GPS+SBAS</message>";
            }
            script += @"     <response>\s*SatelliteTracking</response>  </command></script>";

            // The script's ASCII bytes are wrapped in a MemoryStream so LoadFromXML can read it.
            MemoryStream memoryStream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(script));

            NMEACommissioningScript nMEACommissioningScript = new NMEACommissioningScript();
            return nMEACommissioningScript.LoadFromXML(memoryStream);
        }

        private void OnAsteRxCommissioningComplete(object sender, EventArgs args)
        {
            // Releases this commissioner before counting down and finishing.
            asterxCommissioner.CommissioningComplete -= OnAsteRxCommissioningComplete;
            asterxCommissioner = null;

            CurrentlyResetting--;

            CompleteCommissioning();

        }

        private void OnOem6CommissioningComplete(object sender, EventArgs args)
        {
            oem6Commissioner.CommissioningComplete -= OnOem6CommissioningComplete;
            oem6Commissioner = null;

            CurrentlyResetting--;

            CompleteCommissioning();
        }

        private void CompleteCommissioning()
        {
            // Shows how many scripts remain; at zero it hides the notice, forces a full redraw and
            // sends the precision and DQI commands, so those follow the tracking change.
            UpdateNotificationWidget(string.Format(LocaleGetString("WaitingFor"), CurrentlyResetting, 1));

            if (CurrentlyResetting > 0)
            {
                return;
            }

            notificationWidget.Visible = false;

            OffScreen.Instance.RedrawAll = true;
            Invalidate();

            SendCommands();
        }

        /// <summary>
        /// Starts the precision command, then the DQI command, each only if its selection differs
        /// from the device. Apply stays enabled only when none of the four flags is set.
        /// CheckCommandWaiting then attaches handlers to commands now Waiting.
        /// </summary>
        private void SendCommands()
        {
            TrySendPrecisionCommand();
            TrySendDQICommand();

            DataWidget.ApplyButton.Enabled = !dqiUpdating && !precisionUpdating && !nmeaAUpdating && !nmeaBUpdating;
            CheckCommandWaiting();
        }

        /// <summary>
		/// Returns the field index based on the input name.
		/// </summary>
		/// <param name="value">Source value.</param>
		/// <returns>Field index.</returns>
		private int FindWidgetIndex(string value)
		{
			// Linear search by trimmed field name; a name that matches no field returns 0, the
			// same as the first field.
			string handle = "";
			int index = 0;
			for (int i = 0; i < DataWidget.FieldCount; i++)
			{
				handle = DataWidget.GetFieldName(i);
				if (value.Trim() == handle.Trim())
				{
					index = i;
					break;
				}
			}
			return index;
		}

		/// <summary>
		/// Checks the selected PPP DQI has changed.
		/// </summary>		
		/// <returns>True if the data has changed.</returns>
		private bool DataChanged()
		{
			// Only precision and DQI are compared; the option text parses directly because the
			// options are "5" to "8".
			int newPrecision = Convert.ToInt32(precisionOptions.SelectedOption);

			PPPDQI newDQI = (dqiOptions.SelectedIndex == 0) ? PPPDQI.Mode1 : PPPDQI.Mode2;

			return (newPrecision != previousPrecision) || (newDQI != previousDQI);
		}

		/// <summary>
		/// Sends the selected PPP DQI to the receiver.
		/// </summary>		
		/// <returns>True if the PPP DQI command was sent.</returns>
		private bool TrySendDQICommand()
		{
			// Index 0 means Mode1 and any other index Mode2, matching PopulateDQI.
			PPPDQI newDQI = (dqiOptions.SelectedIndex == 0) ? PPPDQI.Mode1 : PPPDQI.Mode2;

			if (newDQI == previousDQI)
				return false;

			// The old command's handler is dropped so only the new command reports back; the old
			// command itself is not stopped here.
			if (dqiCommand != null)
			{
				// Remove any existing waiting PPP DQI command.
				dqiCommand.Completed -= new EventHandler(this.HandleDQICommandCompleted);
			}

			dqiUpdating = true;
			dqiCommand = new NMEAPPPDQICommand(IXMETRA.Timer.UI, Oem6OptionsMessageControl.ControlInstance, newDQI);
			// Registering the command lets a later NmeaConfigMenu find it through
			// CommandManager.Find.
			CommandManager.Instance.Add(dqiCommand);			

			// Send the command.
			dqiCommand.Start();
			return true;
		}


		/// <summary>
		/// Sends the selected precision to the receiver.
		/// </summary>		
		/// <returns>True if the precision command was sent.</returns>
		private bool TrySendPrecisionCommand()
		{
			// Adding 5 inverts PopulatePrecision's mapping, e.g. index 3 sends "8".
			int newPrecision = precisionOptions.SelectedIndex + 5;

			if (newPrecision == previousPrecision)
				return false;

			if (nmeaPrecisionCommand != null)
			{
				// Remove any existing waiting precision command.
				nmeaPrecisionCommand.Completed -= new EventHandler(this.HandleNMEAPrecisionCommandCompleted);
			}

			precisionUpdating = true;
			nmeaPrecisionCommand = new NMEAFormatPrecisionCommand(IXMETRA.Timer.UI, newPrecision.ToString());
			CommandManager.Instance.Add(nmeaPrecisionCommand);			

			// Send the command.
			nmeaPrecisionCommand.Start();
			return true;
		}

		/// <summary>
		/// Sends the selected NMEA a rate to the receiver.
		/// </summary>		
		/// <returns>True if the NMEA rate command was sent.</returns>
		private bool TrySendNMEAaCommand()
		{
			// The rate option index picks the device interval string, e.g. index 2 gives msec100.
			string newRate = nmeaIntervals[nmeaARateOptions.SelectedIndex];

			if (newRate == previousNMEAaRate)
				return false;

			if (nmeaACommand != null)
			{
				// Remove any existing waiting NMEA rate command.
				nmeaACommand.Completed -= new EventHandler(this.HandleNMEAaCommandCompleted);
			}

			nmeaAUpdating = true;
            // Port 1 is used for NMEA A, as in PopulateNMEAaRate.
            nmeaACommand = new NMEARateCommand(IXMETRA.Timer.UI, CommandManager.Id.NMEARateA, GnssDriver.Instance.GNSSDevice.Control.Port[1], newRate);
			CommandManager.Instance.Add(nmeaACommand);

			// Send the command.
			nmeaACommand.Start();
			return true;
		}

		/// <summary>
		/// Sends the selected NMEA b rate to the receiver.
		/// </summary>		
		/// <returns>True if the NMEA rate command was sent.</returns>
		private bool TrySendNMEAbCommand()
		{
			string newRate = nmeaIntervals[nmeaBRateOptions.SelectedIndex];

			if (newRate == previousNMEAbRate)
				return false;

			if (nmeaBCommand != null)
			{
				// Remove any existing waiting NMEA rate command.
				nmeaBCommand.Completed -= new EventHandler(this.HandleNMEAbCommandCompleted);
			}

			nmeaBUpdating = true;
            // Port 2 is used for NMEA B, as in PopulateNMEAbRate.
            nmeaBCommand = new NMEARateCommand(IXMETRA.Timer.UI, CommandManager.Id.NMEARateB, GnssDriver.Instance.GNSSDevice.Control.Port[2], newRate);
			CommandManager.Instance.Add(nmeaBCommand);

			// Send the command.
			nmeaBCommand.Start();
			return true;
		}

        /// <summary>
        /// Returns true if the configuration will change to allow 10Hz output
        /// </summary>
        private bool TenHertzSelected()
        {
            // True only for a move into 10 Hz. It returns false if either port already uses it,
            // otherwise true when either new selection is msec100; e.g. previous sec1 and msec200
            // with A set to 10 Hz gives true.
            if (previousNMEAaRate == TenHertzInterval || previousNMEAbRate == TenHertzInterval)
            {
                // Already outputting at 10Hz
                return false;
            }
            string newNMEAaRate = nmeaIntervals[nmeaARateOptions.SelectedIndex];
            string newNMEAbRate = nmeaIntervals[nmeaBRateOptions.SelectedIndex];

            if (newNMEAaRate == TenHertzInterval || newNMEAbRate == TenHertzInterval)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if the configuration will change from allowing 10Hz output
        /// </summary>
        private bool TenHertzDeselected()
        {
            // Mirror of TenHertzSelected: true only when some port currently uses 10 Hz and
            // neither new selection does.
            if (previousNMEAaRate != TenHertzInterval && previousNMEAbRate != TenHertzInterval)
            {
                // Already not outputting at 10Hz
                return false;
            }
            string newNMEAaRate = nmeaIntervals[nmeaARateOptions.SelectedIndex];
            string newNMEAbRate = nmeaIntervals[nmeaBRateOptions.SelectedIndex];

            if (newNMEAaRate != TenHertzInterval && newNMEAbRate != TenHertzInterval)
                return true;

            return false;
        }


        private void ShowDisableSolutionsWarning()
        {
            // Two localized warning lines, a blank line, then the prompt to press the tick;
            // FieldSelected treats the next Apply press while this is visible as confirmation.
            notificationWidget.SetMessage(new string[] {
                                    LocaleGetString("GlonassSolutions"),
                                    LocaleGetString("SolutionsDisabled"),
                                    "",
                                    LocaleGetString("PressTick") });
            notificationWidget.Visible = true;
            Invalidate();
        }

        private void UpdateNotificationWidget(string message)
        {
            // The last line is always WaitingFor formatted with 1 and 1; CompleteCommissioning
            // puts its own remaining count in the first line.
            notificationWidget.SetMessage(new string[] {
                                    message,
                                    LocaleGetString("PleaseWait"),
                                    "",
                                    String.Format(LocaleGetString("WaitingFor"), 1, 1) });
            notificationWidget.Visible = true;
            Invalidate();
        }
        
        #endregion

    }
}
