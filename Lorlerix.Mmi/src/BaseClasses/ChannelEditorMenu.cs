/*
 * Shows and edits the name, frequency and transmission rate of one channel held in a channel
 * collection. The constructor reads the stored channel into a display baseline: frequency times
 * DeviceToDisplayScale, and rate as an index into TransmissionRates. Apply builds an StdChannel
 * from the digits and popup widgets, then starts a ChannelConfigCommand registered with
 * CommandManager. The menu stays in an "updating" state until that command raises Completed. The
 * completion handler finds the channel again by ID and takes the stored values as the new
 * baseline. Each paint calls DataChanged to decide whether Apply is enabled, and looks the channel
 * name up again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Mmi;

namespace Lorlerix.Mmi.BaseClasses
{
    // ------------------------------------------------------------------------------------
    /// <summary>
    /// The base class for configuration screens for channel.
    /// </summary>
    // ------------------------------------------------------------------------------------
    public class ChannelEditorMenu : DataMenu
    {
        #region Class implementation

        /// <summary>
        /// Caller-supplied settings for one editor instance. The frequency and bounds limits are in
        /// device units, because both validators divide the typed value by DeviceToDisplayScale
        /// before comparing.
        /// </summary>
        public class Configuration
        {
            public Configuration()
            {
                ReadOnly = false;
                ChannelCollection = null;
                // The default of -1 is not a usable index: the constructor passes
                // UpdateChannelIndex straight to GetChannel, so the caller has to set it first.
                UpdateChannelIndex = -1;

                MinimumFrequency = 0;
                MaximumFrequency = 999999999;

                MinimumBoundsValue = 0;
                MaximumBoundsValue = 999999999;

                // Device value times this scale gives the display value. For example, a scale of
                // 0.001 turns a device frequency of 300000 into 300, shown as "300.0000" with
                // format F4.
                DeviceToDisplayScale = 1.0;
                DisplayUnits = "kHz";
                DisplayFormat = "F4";

                // The order of this list sets the order of the rate popup and the index the
                // constructor selects. Each rate is shown as its ToString text and read back with
                // Convert.ToInt32.
                TransmissionRates = new List<int>() { 600, 1200, 2400, 4800 };
            }

            public Boolean ReadOnly { get; set; }

            public IChannelCollectionConfig ChannelCollection { get; set; }

            public Int32 UpdateChannelIndex { get; set; }

            public Double MinimumFrequency { get; set; }

            public Double MaximumFrequency { get; set; }

            public Double MinimumBoundsValue { get; set; }

            public Double MaximumBoundsValue { get; set; }

            public Double DeviceToDisplayScale { get; set; }

            public string DisplayUnits { get; set; }

            public string DisplayFormat { get; set; }

            public ICollection<Int32> TransmissionRates { get; set; }
        }

        /// <summary>
        /// The result of the last ValidateFrequency or ValidateBounds call, kept in errorType.
        /// </summary>
        public enum ValueError
        {
            None = 0,
            Invalid = 1,
            OutOfBounds = 2
        };

        #endregion

        // ---------------------------------------------------------------------
        // Constants
        // ---------------------------------------------------------------------
        #region Class implementation

        private const int cNameField = 0;
        /// <summary>
        /// Row indexes passed to SetFieldValue; they match the order of the names given to
        /// SetFieldNames in the constructor.
        /// </summary>
        private const int cFreqField = 1;
        private const int cRateField = 2;

        #endregion

        // ---------------------------------------------------------------------
        // Members
        // ---------------------------------------------------------------------
        #region Class implementation

        private ChannelConfigCommand channelUpdateCommand;
        /// <summary>
        /// True while an applied change is in flight. It shows Apply as "Updating", keeps Apply
        /// disabled and stops MenuKeyDown from passing keys on.
        /// </summary>
        private Boolean updating;

        private FieldOptions baudOptions;

        // keep track of values when the user clicks apply.
        private Double channelFrequency;
        /// <summary>
        /// Baseline of the stored channel, with the frequency in display units. DataChanged
        /// compares the widget values against it to decide whether Apply is enabled.
        /// </summary>
        private Int32 channelTransmissionRate;
        private String channelName = "N/A";

        private Configuration config;

        /// <summary>
        /// Shared by all instances and loaded only once, if the configured file exists. If the file
        /// is missing it stays null, and loading is tried again the next time a menu is built.
        /// </summary>
        private static StdStationDatabase StationsDB = null;
        private ValueError errorType;
        #endregion

        // ---------------------------------------------------------------------
        // Constructors & Destructors
        // ---------------------------------------------------------------------
        #region Class implementation

        // ------------------------------------------------------------------------------------
        // Constructor.
        // ------------------------------------------------------------------------------------
        public ChannelEditorMenu(MmiMenu previousForm, String name, Configuration config)
            : base(previousForm)
        {
            SetName(name);
            updating = false;
            DataWidget.ApplyButton.Enabled = false;

            // ChannelConfigCommand removes itself from CommandManager in its OnComplete. A command
            // found here by Ident is therefore one still registered from an earlier Apply, and
            // this instance picks up its pending state.
            channelUpdateCommand = CommandManager.Instance.Find(ChannelConfigCommand.Ident) as ChannelConfigCommand;
            CheckCommandWaiting();

            this.config = config;

            // setup stations DB.
            if (StationsDB == null)
            {
                string stationpath = Lorlerix.Mmi.Configuration.Iala.Settings.App.StationsPath;
                if(System.IO.File.Exists(stationpath))
                {
                    StationsDB = new StdStationDatabase(stationpath);
                }
            }


            List<String> Rates = new List<string>();

            // The popup options are the rate numbers as text, in the same order as
            // config.TransmissionRates.
            foreach (int rate in config.TransmissionRates)
            {
                Rates.Add(rate.ToString());
            }

            baudOptions = new FieldOptions(Rates.ToArray());

            DataWidget.SetFieldNames(new String[] { "Name", "Frequency " + "(" + config.DisplayUnits + ")", "Transmission Rate" });

            DataWidget.Modifiable = !config.ReadOnly;

            // Setup the field selected event
            DataWidget.FieldSelected += FieldSelected;

            // Popup widget setup
            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;

            // Digits widget setup
            DigitsWidget.ParentSize = DataWidget.PageSize;
            DigitsWidget.ParentLocation = DataWidget.PageLocation;
            DigitsWidget.MinDigitValue = 0;
            DigitsWidget.MaxDigitValue = 9;

            DigitsWidget.ValidateInput = this.ValidateFrequency;
            DigitsWidget.ValidateInputBounds = this.ValidateBounds;

            // Setup initial values
            IChannel channelcurrent = config.ChannelCollection.GetChannel(config.UpdateChannelIndex);
            
            // Finds the position of the stored rate in TransmissionRates. If no rate matches,
            // baudOptions keeps whatever selection FieldOptions starts with.
            Int32 fieldcount = 0;
            foreach (Int32 rate in config.TransmissionRates)
            {
                if (channelcurrent.TransmissionRate == rate)
                {
                    baudOptions.SelectedIndex = fieldcount;
                    break;
                }
                fieldcount++;
            }

            // For example, a stored frequency of 300000 with scale 0.001 gives a baseline of 300.
            channelFrequency = channelcurrent.Frequency * config.DeviceToDisplayScale;
            channelTransmissionRate = channelcurrent.TransmissionRate;

            String newFrequency = channelFrequency.ToString(config.DisplayFormat);

            DigitsWidget.SetField(newFrequency);
            // Places the digit cursor three characters from the end. With "300.0000" (length 8)
            // that is index 5, the second digit after the decimal point.
            DigitsWidget.InitiallySelected = newFrequency.Length - 3;

            // Make sure the apply button is visible
            DataWidget.ApplyButton.Visible = !config.ReadOnly;
            DataWidget.ActivateClientButton("Select");
            setChannelName();
        }

        #endregion

        // ---------------------------------------------------------------------
        // Private/Protected Methods
        // ---------------------------------------------------------------------
        #region Class implementation

        void setChannelName()
        {
            // Any exception, including a station database that was never loaded, is swallowed. In
            // that case channelName keeps "unknown", or its previous value if the failure happens
            // before the assignment below.
            try
            {
                IChannel channelcurrent = config.ChannelCollection.GetChannel(config.UpdateChannelIndex);
                IChannel channelUpdate = GetUserSettings();
                
                channelName = "unknown";

                // MF channels are named from the station database using the edited frequency and
                // rate, not the stored ones, so the shown name follows unsaved edits on every
                // paint.
                if (channelcurrent.Band == ChannelBandType.MF)
                {
                    StdStationInfo mfcollection = StationsDB.GetCollection("MF");
                    var stations = mfcollection.Find(channelUpdate.Frequency, channelUpdate.TransmissionRate);
                    // Only the first matching station is used, and only if it has a non-empty
                    // name.
                    if (stations.Count >= 1)
                    {
                        if (!String.IsNullOrEmpty(stations[0].Name))
                        {
                            channelName = stations[0].Name;
                        }
                    }
                }
                else
                {
                    // A channel ID starting with "user", in any letter case, is shown as the name
                    // itself. Other channels take the "channelname" extra if it exists.
                    if (!channelcurrent.ChannelID.ToLower().StartsWith("user"))
                    {
                        if (channelcurrent.ChannelExtras.Keys.Contains("channelname"))
                        {
                            channelName = channelcurrent.ChannelExtras["channelname"];
                        }
                    }
                    else if (channelcurrent.ChannelID.ToLower().StartsWith("user"))
                    {
                        channelName = channelcurrent.ChannelID;
                    }
                }
            }
            catch (System.Exception)
            {
                // no big deal.
            }
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Is the first command waiting for new value to be updated on the stream.
        /// </summary>
        // ------------------------------------------------------------------------------------
        private void CheckCommandWaiting()
        {
            // Subscribes to Completed whether or not the command is still Waiting, so the handler
            // refreshes the baseline once that command finishes.
            if (channelUpdateCommand != null)
            {
                if (channelUpdateCommand.State == Command.CommandState.Waiting)
                {
                    updating = true;
                }

                channelUpdateCommand.Completed += new EventHandler(HandleChannelUpdateCommandComplete);
            }
            
        }

        // ------------------------------------------------------------------------------------
        //
        // ------------------------------------------------------------------------------------
        private void HandleChannelUpdateCommandComplete(object sender, EventArgs e)
        {
            if (channelUpdateCommand == null)
            {
                return;
            }
            // Unsubscribes first, so each command's completion is handled at most once. The next
            // Apply subscribes again through CheckCommandWaiting.
            channelUpdateCommand.Completed -= new EventHandler(HandleChannelUpdateCommandComplete);
            // The refresh happens only when the command has left the Waiting state.
            if (channelUpdateCommand.State != Command.CommandState.Waiting)
            {
                // Save the current part of the command as successful.
                updating = false;

                // Looks up the index again by ChannelID, because a channel's position in the
                // collection can differ after the update. If no channel matches, the previous
                // index is kept.
                int channelCount = config.ChannelCollection.ChannelCount;
                for (int i = 0; i < channelCount; i++)
                {
                    IChannel chtemp = config.ChannelCollection.GetChannel(i);
                    if (chtemp.ChannelID == channelUpdateCommand.Channel.ChannelID)
                    {
                        config.UpdateChannelIndex = i;
                        break;
                    }
                }

                // re-read so that the change is observed.
                IChannel channelUpdate = config.ChannelCollection.GetChannel(config.UpdateChannelIndex);

                // The new baseline is taken from the stored channel, so DataChanged reports false
                // and Apply stays disabled only when the stored values match the edited ones.
                channelFrequency = channelUpdate.Frequency * config.DeviceToDisplayScale;
                channelTransmissionRate = channelUpdate.TransmissionRate;

                // set the Channel Name.
                setChannelName();

                // Resets the data widget and repaints, so OnPaint recomputes the Apply state
                // against the new baseline.
                DataWidget.Reset();
                Refresh();
                Invalidate();
            }
        }
        #endregion

        // ---------------------------------------------------------------------
        // Public Methods
        // ---------------------------------------------------------------------
        #region Class implementation

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Close the menu
        /// </summary>
        // ------------------------------------------------------------------------------------
        public override void CloseMenu()
        {
            // Unhooks both handlers so a closed menu no longer reacts to field selections or to a
            // command finishing later.
            DataWidget.FieldSelected -= FieldSelected;

            if (channelUpdateCommand != null)
            {
                channelUpdateCommand.Completed -= new EventHandler(HandleChannelUpdateCommandComplete);
            }
            
            base.CloseMenu();
        }

        #endregion

        // ---------------------------------------------------------------------
        // Protected Methods
        // ---------------------------------------------------------------------
        #region Class implementation

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Redraw the menu
        /// </summary>
        /// <param name="e">Paint Event Arguments</param>
        // ------------------------------------------------------------------------------------
        protected override void OnPaint(PaintEventArgs e)
        {
            // draw this once when we know we are updating.
            if (updating)
            {
                // While updating, Apply is disabled and relabelled. Otherwise it is enabled only
                // when DataChanged finds a difference from the baseline.
                DataWidget.ApplyButton.Enabled = false;
                DataWidget.ApplyButton.Text = "Updating";
            }
            else if (!updating)
            {
                DataWidget.ApplyButton.Enabled = DataChanged();
                DataWidget.ApplyButton.Text = "Apply";
            }

            // The client button is set only when nothing is in flight and Apply is not usable. It
            // is disabled when this channel is already the collection's active channel, compared
            // by reference. In other cases it keeps its last Enabled value.
            bool isapplyenabled = (DataWidget.ApplyButton.Visible)  && (DataWidget.ApplyButton.Enabled);
            if ((!updating) && (!isapplyenabled))
            {
                // let us diable the client button if it is selected channel.
                IChannel channeltemp = config.ChannelCollection.GetChannel(config.UpdateChannelIndex);
                DataWidget.ClientButton.Enabled = !(channeltemp == config.ChannelCollection.ActiveChannel);
            }

            // we need to redraw this all the time when on this page.
            DataWidget.ApplyButton.Dirty = true;
            DataWidget.ClientButton.Dirty = true; 

            // The name and field texts are rebuilt on every paint. The frequency row shows the
            // digits widget's current text, and both editable rows are editable only when the menu
            // is not read-only.
            setChannelName();
            DataWidget.SetFieldValue(cNameField, channelName, false);
            DataWidget.SetFieldValue(cFreqField, DigitsWidget.Value, !config.ReadOnly);
            DataWidget.SetFieldValue(cRateField, baudOptions.SelectedOption, !config.ReadOnly);

            DataWidget.ApplyButton.Dirty = true;

            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            DigitsWidget.Draw();

            // Everything above draws to the shared off-screen image, which is copied to the screen
            // here.
            OffScreen.Instance.DrawImage(e);
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Handle key presses, specifically scrolling and OK.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        // ------------------------------------------------------------------------------------
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // process the key codes only when not updating.
            if (updating == false)
            {
                // While updating, every key is consumed without action; both switch branches only
                // break.
                base.MenuKeyDown(sender, e);
            }
            else
            {
                KEY key = (KEY)e.KeyCode;
                switch (key)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    case KEY.OK:
                        {
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Something has been selected, what would you like to do?
        /// </summary>
        /// <param name="sender">The str value</param>
        /// <param name="e">Empty EventArgs object</param>
        // ------------------------------------------------------------------------------------
        private void FieldSelected(object sender, EventArgs e)
        {
            if (DataWidget.ApplyButton.Selected)
            {
                // SendCommand returns false when nothing changed. Apply then stays enabled and
                // updating stays false; on success Apply is disabled and the new command's
                // Completed event is hooked.
                Boolean returned = SendCommand(GetUserSettings());
                DataWidget.ApplyButton.Enabled = !returned;

                updating = returned;
                CheckCommandWaiting();
            }
            else if (DataWidget.ClientButton.Selected)
            {
                // set the selected channel to this channel.
                config.ChannelCollection.ActiveChannelIndex = config.UpdateChannelIndex;

                // refresh the screen and lets make sure we cannot push the apply!.
                DelPath();
                PreviousMenu.ShowMenu(this);
                CloseMenu();
            }
            else if (DataWidget.SelectedFieldIndex == cFreqField)
            {
                // Digits widget
                DigitsWidget.SetField(DataWidget.SelectedField.Value.Text);
                DigitsWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                DigitsWidget.Visible = true;
            }
            else if (DataWidget.SelectedFieldIndex == cRateField)
            {
                // Popup widget
                baudOptions.StartEdit();
                PopupWidget.SetFieldOptions(baudOptions);
                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;
            }
        }

        // ------------------------------------------------------------------------------------
        /// <summary>
        /// Build the channel settings entered by the user.
        /// </summary>
        // ------------------------------------------------------------------------------------
        private IChannel GetUserSettings()
        {
            // populate a the user setting.
            StdChannel channelUpdate = new StdChannel(config.ChannelCollection.GetChannel(config.UpdateChannelIndex));
            channelUpdate.TransmissionRate = System.Convert.ToInt32(baudOptions.SelectedOption);
            channelUpdate.Frequency = (double.Parse(DigitsWidget.Value) / config.DeviceToDisplayScale);

            return channelUpdate;
        }

        // ----------------------------------------------------------------------------------
        /// <summary>
        /// Check whether the value has been changed in the user interface.
        /// </summary>
        // ----------------------------------------------------------------------------------
        private Boolean DataChanged()
        {
            Boolean changed = false;

            // A read-only menu never reports a change, so Apply stays disabled.
            if (config.ReadOnly == true)
            {
                return false;
            }

            Int32 updatedrate = System.Convert.ToInt32(baudOptions.SelectedOption);
            double updatedfrequency = double.Parse(DigitsWidget.Value);

            // Both values are compared in display units against the baseline. A change in either
            // the frequency or the rate counts.
            if (updatedfrequency != channelFrequency)
            {
                changed = true;
            }
            if (updatedrate != channelTransmissionRate)
            {
                changed = true;
            }

            return changed;
        }

        // ----------------------------------------------------------------------------------
        /// <summary>
        /// Send the command to update the channel on the correction device.
        /// </summary>
        /// <param name="channelUpdate">Requested channel settings</param>
        /// <returns>Success or Failure (Failure means an unchanged value)</returns>
        // ----------------------------------------------------------------------------------
        private Boolean SendCommand(IChannel channelUpdate)
        {
            if (!DataChanged())
            {
                return false;
            }

            // clear the command.
            if (channelUpdateCommand != null)
            {
                // Unhooks the previous command before the field is replaced, so that command's
                // completion no longer triggers this menu's refresh.
                channelUpdateCommand.Completed -= new EventHandler(HandleChannelUpdateCommandComplete);
            }

            // The command starts at once. Its OnStart subscribes to ChannelChanged, asks the
            // collection for the update, and can complete straight away if the collection already
            // matches the request.
            channelUpdateCommand = new ChannelConfigCommand(IXMETRA.Timer.UI, channelUpdate, config.ChannelCollection);
            CommandManager.Instance.Add(channelUpdateCommand);
            channelUpdateCommand.Start();

            return true;
        }

        // ----------------------------------------------------------------------------------
        /// <summary>
        /// Validate the new frequency
        /// </summary>
        /// <returns>True if it is valid, false otherwise</returns>
        // ----------------------------------------------------------------------------------
        private Boolean ValidateFrequency(String newInput)
        {
            // Converts the typed display value to device units and checks it against
            // MinimumFrequency and MaximumFrequency. For example, with scale 0.001 the text
            // "300.0000" is checked as 300000. Either limit gives OutOfBounds, and text that
            // cannot be converted gives Invalid.
            errorType = ValueError.None;
            try
            {
                double newValue = (Convert.ToDouble(newInput) / config.DeviceToDisplayScale);

                if (newValue < config.MinimumFrequency)
                {
                    errorType = ValueError.OutOfBounds;
                }
                if (newValue > config.MaximumFrequency)
                {
                    errorType = ValueError.OutOfBounds;
                }
            }
            catch (System.Exception)
            {
                errorType = ValueError.Invalid;
            }

            return (errorType == ValueError.None);
        }

        // ----------------------------------------------------------------------------------
        /// <summary>
        /// Validate the new value against the bounds
        /// </summary>
        /// <returns>True if it is valid, false otherwise</returns>
        // ----------------------------------------------------------------------------------
        private Boolean ValidateBounds(String newInput)
        {
            // Works like ValidateFrequency, but checks against MinimumBoundsValue and
            // MaximumBoundsValue. The last call of either method decides errorType.
            errorType = ValueError.None;
            try
            {
                double newValue = (Convert.ToDouble(newInput) / config.DeviceToDisplayScale);

                if (newValue < config.MinimumBoundsValue)
                {
                    errorType = ValueError.OutOfBounds;
                }
                if (newValue > config.MaximumBoundsValue)
                {
                    errorType = ValueError.OutOfBounds;
                }
            }
            catch (System.Exception)
            {
                errorType = ValueError.Invalid;
            }

            return (errorType == ValueError.None);
        }

        #endregion
    }
}
