/*
 * Menu page that shows and edits the GNSS receiver's pulse-per-second output through an On/Off
 * field and an edge-polarity field. The two FieldOptions hold the user's choices as index 0 or 1.
 * UpdatePPSOptionsFromControl loads those indexes from the live device control, and DataChanged
 * and SetControlFromSelection map them back to device values. Apply starts a PPSParamsCommand that
 * is registered with CommandManager; while it waits, the updating flag disables Apply and swallows
 * navigation keys. The constructor subscribes to device change events and to the command's
 * Completed event, and CloseMenu removes those subscriptions.
 */
using System;
using System.Windows.Forms;

using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class PPSMenu : DataMenu
    {
        /// <summary>
        /// Either the command already registered in CommandManager when the menu opened, or the one
        /// last created by SetControlFromSelection; null when neither exists.
        /// </summary>
        PPSParamsCommand ppsCommand;
        /// <summary>
        /// True while a PPS command is waiting; OnPaint shows "Updating" on a disabled Apply button
        /// and MenuKeyDown drops navigation keys.
        /// </summary>
        bool updating;

        /// <summary>
        /// Working copy of the device's PPS settings, refreshed from the control and then
        /// overwritten with the user's selection before being handed to a new command.
        /// </summary>
        API.GNSSDevice.PPSParameters ppsParams;

        FieldOptions ppsIntervalOptions;
        FieldOptions ppsPolarityOptions;

        public PPSMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            InitFieldOptions();

            ppsParams = new API.GNSSDevice.PPSParameters(Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS);

            updating = false;
            DataWidget.ApplyButton.Enabled = false;

            // Looking the command up by Ident lets a menu reopened during a pending change show
            // "Updating" instead of allowing a second Apply.
            ppsCommand = CommandManager.Instance.Find(PPSParamsCommand.Ident) as PPSParamsCommand;
            CheckCommandWaiting();

            // Setup menu resources & language text
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Gnss.Config.Options.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            DataWidget.SetFieldNames(new string[]{"PPS", "Polarity"});

            // Needs InitFieldOptions to have run first, because it sets SelectedIndex on both
            // option lists.
            UpdatePPSOptionsFromControl();

            DataWidget.Modifiable = true;
            DataWidget.FieldSelected += FieldSelected;

            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;

            // CloseMenu removes this handler, so the device stops calling into a closed menu.
            Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.ParametersChangedFromDevice += new API.DataUpdateHandler(HandlePPSParamsChanged);
        }


        /// <summary>
        /// Marks the menu busy if the command is still waiting, and subscribes to its completion;
        /// called from the constructor and after each Apply.
        /// </summary>
        private void CheckCommandWaiting()
        {
            if (ppsCommand != null)
            {
                if (ppsCommand.State == Command.CommandState.Waiting)
                    updating = true;

                ppsCommand.Completed += new EventHandler(HandlePPSCommandCompleted);
            }
        }

        
        void HandlePPSCommandCompleted(object sender, EventArgs e)
        {
            if (ppsCommand == null)
                return;

            // The handler unsubscribes itself, so one completion causes one refresh; removing with
            // a new delegate works because delegates with the same target and method compare
            // equal.
            ppsCommand.Completed -= new EventHandler(HandlePPSCommandCompleted);

            // Only once the state has left Waiting is the busy flag cleared and the widget reset
            // and redrawn.
            if (ppsCommand.State != Command.CommandState.Waiting)
            {
                updating = false;
                DataWidget.Reset();
                Refresh();
                Invalidate();
            }
        }


        /// <summary>
        /// Changes that the device reports on its own reload the shown choices, so the page follows
        /// the hardware.
        /// </summary>
        void HandlePPSParamsChanged()
        {
            UpdatePPSOptionsFromControl();
            Invalidate();
        }


        void UpdatePPSOptionsFromControl()
        {
            ppsParams.Copy(Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS);

            // Off maps to index 0 and any other interval to 1 ("On"); High2Low maps to index 1 and
            // any other polarity to 0.
            if (ppsParams.Interval == API.GNSSDevice.PPSInterval.Off)
                ppsIntervalOptions.SelectedIndex = 0;
            else
                ppsIntervalOptions.SelectedIndex = 1;

            if (ppsParams.Polarity == API.GNSSDevice.MarkerPolarity.High2Low)
                ppsPolarityOptions.SelectedIndex = 1;
            else
                ppsPolarityOptions.SelectedIndex = 0;
        }


        void InitFieldOptions()
        {
            // The index order here must match the index-to-value mapping in
            // UpdatePPSOptionsFromControl, DataChanged and SetControlFromSelection.
            ppsIntervalOptions = new FieldOptions(new string[]{"Off", "On"});
            ppsPolarityOptions = new FieldOptions(new string[]{"Low2High", "High2Low"});
        }


        public override void CloseMenu()
        {
            DataWidget.FieldSelected -= FieldSelected;
            Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.ParametersChangedFromDevice -= new API.DataUpdateHandler(HandlePPSParamsChanged);

            if (ppsCommand != null)
                ppsCommand.Completed -= new EventHandler(HandlePPSCommandCompleted);

            base.CloseMenu();
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Apply is enabled only when no command is pending and the selection differs from the
            // device.
            if (updating)
            {
                DataWidget.ApplyButton.Enabled = false;
                DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                DataWidget.ApplyButton.Enabled = DataChanged();
                DataWidget.ApplyButton.Text = "Apply";
            }

            DataWidget.ApplyButton.Dirty = true;

            DataWidget.SetFieldValue(0, String.Format(@"{0}", ppsIntervalOptions.SelectedOption), true);
            DataWidget.SetFieldValue(1, String.Format(@"{0}", ppsPolarityOptions.SelectedOption), true);
            
            // The popup is drawn after the data widget so it sits on top, and the off-screen image
            // is then drawn using the paint event args.
            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }


        protected override void MenuKeyDown(Object sender, KeyEventArgs e)
        {
            // If the PPS is being changed just eat keypresses until the command has completed
            if (updating)
            {
                // The key code is narrowed to a byte to match KEY; keys other than the five listed
                // still reach the base handler while updating.
                KEY key = (KEY)(byte)(int)e.KeyCode;
                switch (key)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    case KEY.OK: return;
                }
            }
            
            base.MenuKeyDown(sender, e);
        }


        void FieldSelected(Object sender, EventArgs e)
        {
            // With Apply selected, the selection is sent to the device; otherwise the popup opens
            // for the selected field.
            if (DataWidget.ApplyButton.Selected)
            {
                bool changed = SetControlFromSelection();

                // When a command was started, Apply is disabled and the menu goes busy until the
                // command completes.
                DataWidget.ApplyButton.Enabled = !changed;
                updating = changed;
                CheckCommandWaiting();
            }
            else
            {
                switch (DataWidget.SelectedFieldIndex)
                {
                    // Field 0 is the interval and field 1 the polarity, matching the names passed
                    // to SetFieldNames.
                    case 0:
                        PopupWidget.SetFieldOptions(ppsIntervalOptions);
                        ppsIntervalOptions.StartEdit();
                        break;

                    case 1:
                        PopupWidget.SetFieldOptions(ppsPolarityOptions);
                        ppsPolarityOptions.StartEdit();
                        break;
                }
                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;
            }
        }


        /// <summary>
        /// Example: indexes 1 and 0 map to Second and Low2High; a device reporting Second and
        /// High2Low returns true. A device interval other than Off or Second is shown as "On" but
        /// still counts as changed, because "On" is compared as Second.
        /// </summary>
        bool DataChanged()
        {
            API.GNSSDevice.PPSInterval interval = API.GNSSDevice.PPSInterval.Second;

            if (ppsIntervalOptions.SelectedIndex == 0)
                interval = API.GNSSDevice.PPSInterval.Off;

            API.GNSSDevice.MarkerPolarity polarity = API.GNSSDevice.MarkerPolarity.High2Low;

            if (ppsPolarityOptions.SelectedIndex == 0)
                polarity = API.GNSSDevice.MarkerPolarity.Low2High;

            bool changed = false;
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.Interval != interval)
                changed = true;
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.Polarity != polarity)
                changed = true;

            return changed;
        }


        /// <summary>
        /// Writes the selection into ppsParams and starts a command only if it differs from the
        /// device; returns whether a command was started.
        /// </summary>
        bool SetControlFromSelection()
        {
            if (ppsIntervalOptions.SelectedIndex == 0)
                ppsParams.Interval = API.GNSSDevice.PPSInterval.Off;
            else if (ppsIntervalOptions.SelectedIndex == 1)
                ppsParams.Interval = API.GNSSDevice.PPSInterval.Second;

            if (ppsPolarityOptions.SelectedIndex == 0)
                ppsParams.Polarity = API.GNSSDevice.MarkerPolarity.Low2High;
            else if (ppsPolarityOptions.SelectedIndex == 1)
                ppsParams.Polarity = API.GNSSDevice.MarkerPolarity.High2Low;

            bool changed = false;
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.Interval != ppsParams.Interval)
                changed = true;
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.PPS.Polarity != ppsParams.Polarity)
                changed = true;

            if (changed)
            {
                if (ppsCommand == null)
                    ppsCommand = new PPSParamsCommand(IXMETRA.Timer.UI, ppsParams);
                else
                {
                    // Drops the handler from the previous command so that its completion cannot
                    // clear the busy state of the new one.
                    ppsCommand.Completed -= new EventHandler(HandlePPSCommandCompleted);
                    ppsCommand = new PPSParamsCommand(IXMETRA.Timer.UI, ppsParams);
                }

                // Registering the command lets a reopened menu find it with Find(Ident); the
                // command removes itself on completion.
                CommandManager.Instance.Add(ppsCommand);
                ppsCommand.Start();
            }

            return changed;
        }
    }
}
