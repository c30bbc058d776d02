/*
 * Shows the reference station of the IALA receiver's active channel and lets the user switch to
 * one of up to five nearby stations. A station database, loaded once into a static field from the
 * configured path, is re-ranked by GNSS position updates once the receiver has moved at least 0.01
 * km. That ranking fills the list offered in a popup. Choosing an entry copies the active channel
 * with the new reference station and sends it as a StationSelectionCommand. Station and channel
 * change events from the proxy rebuild the displayed fields, and CloseMenu unhooks every
 * subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Tools;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using IXMETRA.Coord;

namespace Lorlerix.Mmi.Iala.Config
{
    public class StationSelectionMenu : PathMenu
    {
        /// <summary>
        /// Static, so every instance shares it. It stays null while the file is missing, and each
        /// InitializeMenu retries the load until it succeeds.
        /// </summary>
        private static StdStationDatabase StationsDB;
        /// <summary>
        /// Last position the ranking was updated for; being static, it carries over between
        /// instances of the menu.
        /// </summary>
        private static Geog previousPosition = new Geog();
        /// <summary>
        /// Height reserved for the change button when RefreshData shrinks the data widget.
        /// </summary>
        private const int cButtonHeight = 29;
        private DataWidget dataWidget;
        private MmiButton changeStationButton;
        /// <summary>
        /// Display strings of the form "ID Name Dkm" built by UpdateStationAvailability;
        /// GetIDFromFieldOptions parses the leading ID back out.
        /// </summary>
        private List<string> stationsAvailable = new List<string>();
        private Bitmap buttonBitmap;
        private StationSelectionCommand stationCommand;
        private PopupWidget popupWidget;
        private bool isWaiting;
        private FieldOptions fieldOptions;
        private bool disposed = false;

        public StationSelectionMenu(MmiMenu previousForm) : base(previousForm)
        {
            IalaDriver.Instance.Proxy.StartChannelMonitor(0);

            InitializeMenu();

            isWaiting = false;
            // Picks up a selection command left running by an earlier instance, so isWaiting
            // reflects it.
            stationCommand = CommandManager.Instance.Find(StationSelectionCommand.Ident) as StationSelectionCommand;

            CommandManager.CheckCommandWaiting(stationCommand, ref isWaiting, HandleCommandCompleted);

            IalaDriver.Instance.Proxy.StationChanged += Proxy_StationChanged;
            IalaDriver.Instance.Proxy.ChannelChanged += Proxy_ChannelChanged;
            GnssDriver.Instance.GNSSDevice.Observation.PositionReceived += HandleObservationPositionReceived;
        }

        private void HandleCommandCompleted(object sender, EventArgs e)
        {
            if (stationCommand == null) return;

            // The handler unsubscribes itself every time it runs, before it checks the state.
            stationCommand.Completed -= HandleCommandCompleted;
            
            if (stationCommand.State != Command.CommandState.Waiting)
                isWaiting = false;
        }

        public override void CloseMenu()
        {
            IalaDriver.Instance.Proxy.StopChannelMonitors();

            IalaDriver.Instance.Proxy.StationChanged -= Proxy_StationChanged;
            IalaDriver.Instance.Proxy.ChannelChanged -= Proxy_ChannelChanged;
            GnssDriver.Instance.GNSSDevice.Observation.PositionReceived -= HandleObservationPositionReceived;

            if (stationCommand != null)
                stationCommand.Completed -= HandleCommandCompleted;

            if (buttonBitmap != null)
                buttonBitmap.Dispose();

            base.CloseMenu();
        }

        public DataWidget DataWidget
        {
            get { return dataWidget; }
            set { dataWidget = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (OffScreen.Instance.RedrawAll)
                OffScreen.Instance.Gx.Clear(Style.Instance.GetBackgroundColor());
            DrawMenu();

            DataWidget.Draw();
            DrawButtons();

            popupWidget.Draw();

            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            bool handled = false;
            KEY key = (KEY)e.KeyCode;

            // An open popup gets the first claim on each key; OK inside it commits the chosen
            // station, provided the database is loaded.
            if ((popupWidget != null) && (popupWidget.Visible))
            {
                handled = popupWidget.PopupWidgetKeyDown(key);
                if (handled)
                {
                    if ((key == KEY.OK) && (StationsDB != null))
                        SetCurrentStation();
                }
            }

            if (handled == false)
            {
                switch (key)
                {
                    case KEY.OK:
                        if (changeStationButton.Selected)
                        {
                            // A new FieldOptions is built from the current list each time the
                            // popup opens, so it reflects the latest ranking.
                            fieldOptions = new FieldOptions(stationsAvailable.ToArray());
                            popupWidget.SetFieldOptions(fieldOptions);
                            fieldOptions.StartEdit();
                            popupWidget.ScreenIndex = 0;
                            popupWidget.Visible = true;
                        }
                        break;
                    case KEY.UP:
                        break;
                    // DOWN selects the button only when it is visible, while LEFT and RIGHT select
                    // it regardless.
                    case KEY.DOWN:
                        if (changeStationButton.Visible && !changeStationButton.Selected)
                            changeStationButton.Selected = true;
                        break;
                    case KEY.LEFT:
                    case KEY.RIGHT:
                        changeStationButton.Selected = true;
                        break;
                    default:
                        base.MenuKeyDown(sender, e);
                        break;
                }
            }

            // Every key, handled or not, restarts the backlight dim countdown and triggers a
            // repaint.
            Lorlerix.Mmi.Backlight.Backlight.Instance.ResetAutoDimCountdown();

            Invalidate();
        }

        /// <summary>
        /// Parses the first space-separated token as the station ID: "42 Name 3.1km" yields 42. A
        /// null or empty string returns 0.
        /// </summary>
        private int GetIDFromFieldOptions(string stnDesc)
        {
            int tempInt = 0;
            if (string.IsNullOrEmpty(stnDesc))
                return tempInt;

            char[] sep = { ' ' };
            string[] tempString;
            tempString = stnDesc.Split(sep);
            StringTo.Int(tempString[0], ref tempInt);
            return tempInt;
        }

        protected void InitializeMenu()
        {
            // The button must exist before RefreshData runs at the end, because RefreshData reads
            // and sets its Visible and Selected state.
            if (StationsDB == null)
            {
                string stationPath = Configuration.Iala.Settings.App.StationsPath;
                if (System.IO.File.Exists(stationPath))
                    StationsDB = new StdStationDatabase(stationPath);                
            }
            
            // Data Widget
            dataWidget = new DataWidget();
            dataWidget.Modifiable = false;
            dataWidget.Location = new Point(2, 69);

            popupWidget = new PopupWidget();
            popupWidget.Visible = false;
            popupWidget.ParentSize = Size;
            popupWidget.ParentLocation = Location;

            changeStationButton = new MmiButton();

            this.Resource = new System.Resources.ResourceManager("Lorlerix.MMI.Iala.Config.StationSelection.Strings", System.Reflection.Assembly.GetExecutingAssembly());

            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", System.Reflection.Assembly.GetExecutingAssembly());
            buttonBitmap = (Bitmap)resources.GetObject("black_button");

            this.ConfigureButton(changeStationButton, "Change Station", buttonBitmap);
            changeStationButton.Selected = true;

            this.SetName(this.LocaleGetString("Name"));

            // This size is provisional; RefreshData replaces it with 314x170, or less when the
            // button is shown.
            DataWidget.Size = new Size(this.Width, this.Height / 2);

            RefreshData();
        }

        private void HandleObservationPositionReceived(IPosition position)
        {
            if (StationsDB == null)
                return;

            Geog currentPosition = position.Geog;
            double d = currentPosition.ApproxKM(StationSelectionMenu.previousPosition);

            // Moves under 0.01 km from the last ranked position are ignored. The stored position
            // advances only after a re-rank, so small drifts add up until they pass the threshold.
            if (d < 0.01)
                return;

            StationsDB.MFCollection.UpdatePosition(currentPosition);
            UpdateStationAvailability();

            StationSelectionMenu.previousPosition.Copy(currentPosition);
        }

        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls release the child widgets only once, while
            // base.Dispose still runs on every call.
            if (!disposed)
            {
                if (dataWidget != null)
                {
                    dataWidget.Dispose();
                    dataWidget = null;
                }

                if (changeStationButton != null)
                {
                    changeStationButton.Dispose();
                    changeStationButton = null;
                }

                if (popupWidget != null)
                {
                    popupWidget.Dispose();
                    popupWidget = null;
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }

        private void ConfigureButton(MmiButton button, string text, Bitmap bitmap)
        {
            // The same bitmap serves both states, so selection shows only through the border
            // width, 4 against 2.
            button.RegularBitmap = bitmap;
            button.SelectedBitmap = bitmap;
            button.DrawUnselectedBorder = true;
            button.TextMarginWidth = 8;
            button.SelectedBorderWidth = 4;
            button.Selected = false;
            button.UnselectedBorderWidth = 2;
            button.TextAlign = MmiButton.Align.Centre;
            button.Text = text;
        }
        
        private void UpdateStationAvailability()
        {
            stationsAvailable.Clear();

            if (StationsDB == null)
                return;

            // Stations are taken in the order NearbyStationIDs yields them, stopping after five.
            const int cMaximumStationsShown = 5;
            int numberStationsShown = 0;
            ICollection<String> stations = StationsDB.MFCollection.NearbyStationIDs;

            if (stations != null)
            {
                IStation aStation;

                foreach (string id in stations)
                {
                    if (numberStationsShown == cMaximumStationsShown)
                        break;

                    aStation = StationsDB.MFCollection.GetStation(id);
                    // The distance is the station's "distance" data item inserted as text,
                    // followed by "km".
                    stationsAvailable.Add(string.Format("{0} {1} {2}km", aStation.StationID, aStation.Name, aStation.DataItems["distance"]));
                    ++numberStationsShown;
                }
            }
        }

        private void DrawButtons()
        {
            // Draw dash buttons
            bool hasButtons = changeStationButton.Visible;

            Size size = new Size(0, changeStationButton.Height);

            if (hasButtons)
                size.Width += changeStationButton.Width;

            Point location = Location;

            location.X += (Width - size.Width) / 2;
            // Puts the button one extra button height plus 2 pixels above the bottom: with Height
            // 240 and a 29-pixel button, Y = 240 - 29 - 29 - 2 = 180.
            location.Y = Height - size.Height - changeStationButton.Height - 2;

            if (hasButtons)
            {
                changeStationButton.FontSize = Style.Instance.SmallFontSize;               
                Point bLocation = location;
                // size.Height equals the button height, so this offset is zero.
                bLocation.Y += (size.Height - changeStationButton.Height) / 2;
                changeStationButton.Location = bLocation;
                changeStationButton.Draw();
            }            
        }

        private void RefreshData()
        {
            SuspendLayout();
            if (dataWidget != null)
                dataWidget.ClearFields();

            UpdateStationAvailability();

            // The button is hidden when no nearby station is known, and a hidden button also loses
            // its selection.
            changeStationButton.Visible = stationsAvailable.Count > 0;

            if (changeStationButton.Selected && !changeStationButton.Visible)
                changeStationButton.Selected = false;

            IStation currentStation = GetCurrentStation();

            // A station ID of 0 or less counts as no station: ID and distance stay blank, though
            // the name is still shown if the station object exists.
            if ((currentStation != null) && (currentStation.StationID > 0))
            {
                DataWidget.AddField("Station ID", string.Format("{0}", currentStation.StationID), false);
                DataWidget.AddField("Name", currentStation.Name, false);
                string dist = currentStation.DataItems["distance"];

                DataWidget.AddField("Distance", string.Format("{0}km", dist), false);
            }
            else
            {
                DataWidget.AddField("Station ID", "", false);
                DataWidget.AddField("Name", (currentStation != null) ? currentStation.Name : "", false);
                DataWidget.AddField("Distance", "", false);
            }

            Size size = new Size(314, 170);

            // With nearby stations, the height drops by 29 + 4 = 33, from 170 to 137, to leave
            // room for the button.
            if (stationsAvailable.Count > 0)
                size.Height -= cButtonHeight + 4;

            DataWidget.Size = size;

            ResumeLayout(false);
            Invalidate();
        }

        private IStation GetCurrentStation()
        {
            int count = IalaDriver.Instance.Proxy.ChannelCount;
            int index = IalaDriver.Instance.Proxy.ActiveChannelIndex;

            IChannel channel;

            // An active index outside 0..count-1 falls back to the proxy's ActiveChannel property.
            if ((index < 0) || (index >= count))
                channel = IalaDriver.Instance.Proxy.ActiveChannel;
            else
                channel = IalaDriver.Instance.Proxy.GetChannel(index);

            if (channel == null)
                return null;

            return channel.ReferenceStation;
        }

        private void SetCurrentStation()
        {
            string stn = fieldOptions.SelectedOption;
            int ID = GetIDFromFieldOptions(stn);
            // When several stations share the ID, the first match is used; a null or empty result
            // leaves the channel unchanged.
            List<StdStation> stations = StationsDB.MFCollection.Find(ID);

            if (stations == null)
                return;

            if (stations.Count < 1)
                return;

            IStation station = stations[0];

            // Builds the update from the active channel with only the reference station replaced.
            StdChannel newChannel = new StdChannel(IalaDriver.Instance.Proxy.ActiveChannel);
            newChannel.ReferenceStation = station;
            SendCommand(newChannel);

            CommandManager.CheckCommandWaiting(stationCommand, ref isWaiting, HandleCommandCompleted);

            Invalidate();
        }

        private void SendCommand(IChannel channelUpdate)
        {
            // Unhooks the previous command before replacing it, so only the newest command's
            // completion clears isWaiting.
            if (stationCommand != null) 
                stationCommand.Completed -= HandleCommandCompleted;

            stationCommand = new StationSelectionCommand(IXMETRA.Timer.UI, channelUpdate);

            CommandManager.Instance.Add(stationCommand);
            stationCommand.Completed += HandleCommandCompleted;

            stationCommand.Start();
        }

        /// <summary>
        /// Both proxy events rebuild the whole display, whatever key or index they pass.
        /// </summary>
        void Proxy_StationChanged(string key)
        {
            RefreshData();
        }

        void Proxy_ChannelChanged(int index)
        {
            RefreshData();
        }
    }
}
