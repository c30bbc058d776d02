/*
 * Lets the user choose, for one correction stream, which reference stations on the active L-band
 * channel are selected. ReferenceStationMenu draws one grid button per station, green when the
 * station is selected for the stream and red otherwise. Pressing OK builds a StationEnabledCommand
 * for the highlighted station with the opposite selection. The command sends an altered copy of
 * the station to the demodulator and succeeds once a check shows the station's selection equals
 * the requested value. While it is pending, isWaiting makes the highlighted button show "-".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using static IXMETRA.Timer;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Lband.Config
{
    public class StationEnabledCommand : Command
    {
        /// <summary>
        /// CommandManager.Find looks commands up by this value, which is how the menu finds a
        /// pending command of this kind.
        /// </summary>
        public const Int32 Ident = 203;

        String streamID;
        IStation station;
        Boolean isSelected;

        public StationEnabledCommand(IXMETRA.Timer _timer, String _streamID, IStation _station, bool _isSelected)
            : base(Ident, _timer)
        {
            streamID = _streamID;
            station = _station;
            isSelected = _isSelected;

            // The command re-checks on every StationChanged event, so it completes when the
            // demodulator reports a change, not when the request is sent.
            LBandDriver.Instance.Demodulator.StationChanged += HandleStationChanged;
        }

        void HandleStationChanged(string key)
        {
            CheckState();
        }

        protected override void CheckState()
        {
            // Success is set only when the selection matches the request; otherwise nothing
            // changes and the command waits for the next StationChanged event.
            if (station.SelectionForStream(streamID) == isSelected)
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The change is made on a new StdStation built from the station and handed to
            // UpdateStationForStream, not on the station object itself.
            StdStation updatedStation = new StdStation(station);

            updatedStation.SetSelectionForStream(streamID, isSelected);

            LBandDriver.Instance.Demodulator.UpdateStationForStream(streamID, updatedStation);

            // Checking straight away completes the command when the selection already matches,
            // without waiting for an event.
            CheckState();
        }

        protected override void OnComplete()
        {
            base.OnComplete();
        }
    }

    public class ReferenceStationMenu : GridMenu
    {
        StationEnabledCommand stationCommand;
        private Boolean isWaiting;

        private Bitmap redButton;
        private Bitmap greenButton;

        private String streamID;

        public ReferenceStationMenu(MmiMenu previousForm, String streamID)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.MMI.Lband.Config.ReferenceStation.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name") + ": " + streamID);

            isWaiting = false;
            // A command of this kind still registered from an earlier visit is handed to
            // CheckCommandWaiting, together with isWaiting by reference and the completion
            // handler.
            stationCommand = CommandManager.Instance.Find(StationEnabledCommand.Ident) as StationEnabledCommand;

            CommandManager.CheckCommandWaiting(stationCommand, ref isWaiting, HandleStationSelectionCommandComplete);

            ResourceManager lib = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

            redButton = (Bitmap)lib.GetObject("red_button");
            greenButton = (Bitmap)lib.GetObject("green_button");

            this.streamID = streamID;

            GridWidget.ButtonSize = new Size(60, 30);

            LBandDriver.Instance.Demodulator.ChannelChanged += HandleChannelChanged;
            LBandDriver.Instance.Demodulator.StationChanged += HandleStationChanged;
        }

        private void HandleStationSelectionCommandComplete(object sender, EventArgs e)
        {
            // With no command there is nothing to wait for, so isWaiting is left unchanged.
            if (stationCommand == null) return;

            // Any state other than Waiting ends the wait, whether or not it is Success.
            if (stationCommand.State != Command.CommandState.Waiting)
            {
                isWaiting = false;
            }
        }

        public override void CloseMenu()
        {
            LBandDriver.Instance.Demodulator.ChannelChanged -= HandleChannelChanged;
            LBandDriver.Instance.Demodulator.StationChanged -= HandleStationChanged;
            if (redButton != null)
            {
                redButton.Dispose();
            }
            if (greenButton != null)
            {
                greenButton.Dispose();
            }
            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (OffScreen.Instance.RedrawAll)
                OffScreen.Instance.Gx.Clear(Style.Instance.GetBackgroundColor());

            if (LBandDriver.Instance.Demodulator.ActiveChannel != null)
            {
                int numStations = LBandDriver.Instance.Demodulator.ActiveChannel.AllStations.Count;

                // The grid is matched to the station count before texts are set, because the loop
                // below indexes GridWidget[j] once per station. Example: 5 buttons and 3 stations
                // removes two buttons, and a selection on index 4 moves to index 2.
                if (GridWidget.Count != numStations)
                {
                    if (GridWidget.Count < numStations)
                    {
                        while (GridWidget.Count < numStations)
                        {
                            MmiButton newButton = new MmiButton();

                            newButton.SelectedBorderWidth = 3;
                            newButton.FontSize = Style.Instance.SmallFontSize;
                            newButton.TextAlign = MmiButton.Align.Centre;
                            // New buttons start green; the loop below sets the colour that matches
                            // the station.
                            newButton.RegularBitmap = greenButton;
                            newButton.SelectedBitmap = greenButton;

                            GridWidget.AddField(newButton);
                        }
                    }
                    else
                    {
                        while (GridWidget.Count > numStations)
                        {
                            GridWidget.RemoveField();
                        }

                        if (GridWidget.SelectedIndex >= numStations)
                        {
                            GridWidget.SelectedIndex = numStations - 1;
                        }
                    }
                }

                int j = 0;
                foreach (IStation station in LBandDriver.Instance.Demodulator.ActiveChannel.AllStations)
                {
                    GridWidget[j].Text = station.StationID.ToString();

                    // Only the highlighted button shows "-", since the command was sent for the
                    // station under the selection.
                    if (isWaiting && GridWidget[j].Selected)
                    {
                        GridWidget[j].Text = "-";
                    }

                    if (station.SelectionForStream(streamID))
                    {
                        GridWidget[j].RegularBitmap = greenButton;
                        GridWidget[j].SelectedBitmap = greenButton;
                    }
                    else
                    {
                        GridWidget[j].RegularBitmap = redButton;
                        GridWidget[j].SelectedBitmap = redButton;
                    }

                    j++;
                }
            }

            DrawMenu();
            GridWidget.Draw();

            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // Only the low byte of the key code is mapped to KEY.
            switch ((KEY)(byte)e.KeyCode)
            {
                case KEY.OK:
                    if (LBandDriver.Instance.Demodulator.ActiveChannel != null)
                    {
                        Int32 j = 0;

                        foreach (IStation station in LBandDriver.Instance.Demodulator.ActiveChannel.AllStations)
                        {
                            // Buttons map to stations by enumeration order, the same order OnPaint
                            // used to fill the grid.
                            if (j == GridWidget.SelectedIndex)
                            {
                                Boolean wasEnabled = station.SelectionForStream(streamID);
                                SendCommand(station, !wasEnabled);
                                CommandManager.CheckCommandWaiting(stationCommand, ref isWaiting, HandleStationSelectionCommandComplete);
                                break;
                            }
                            j++;
                        }

                        Invalidate();
                    }
                    break;
                default:
                    base.MenuKeyDown(sender, e);
                    break;
            }
        }

        private void SendCommand(IStation stn, Boolean isSelected)
        {
            if (stationCommand != null)
            {
                // The old command's handler is detached so a late completion from it cannot clear
                // isWaiting while the new command is pending.
                stationCommand.Completed -= HandleStationSelectionCommandComplete;
            }

            stationCommand = new StationEnabledCommand(UI, streamID, stn, isSelected);

            CommandManager.Instance.Add(stationCommand);
            stationCommand.Completed += HandleStationSelectionCommandComplete;
            // Completed is hooked before Start because OnStart can complete the command at once
            // through CheckState.
            stationCommand.Start();
        }

        protected void HandleChannelChanged(int index)
        {
            Invalidate();
        }

        protected void HandleStationChanged(string station)
        {
            Invalidate();
        }
    }
}
