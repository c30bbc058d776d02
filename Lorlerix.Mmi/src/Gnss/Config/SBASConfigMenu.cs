/*
 * Menu screen that shows SBAS on or off, and also RTK on or off when the receiver reports RTK
 * enabled. Both values are read from the device's SBASMode and PVTMode. The apply button is
 * enabled only when the SBAS selection differs from the device. Pressing apply builds an
 * SBASModeCommand, registers it with CommandManager and starts it. While that command is waiting,
 * `updating` disables apply and blocks navigation keys until the command's Completed event
 * refreshes the fields. A command still registered under its Ident when the menu opens is picked
 * up again, and CloseMenu drops every subscription.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class SBASConfigMenu : DataMenu
    {
        /// <summary>
        /// The pending or most recent SBAS command, possibly one started by an earlier instance of
        /// this menu and found through CommandManager.
        /// </summary>
        private SBASModeCommand sbasModeCommand;
        private Oem6OptionsMessageControl messageControl;
        private FieldOptions sbasOptions;
        private FieldOptions rtkOptions;
        /// <summary>
        /// True while an SBAS command is in flight. It decides the apply button's label and whether
        /// navigation keys are ignored.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Read once at construction, and decides whether the second (RTK) field exists for the
        /// life of the menu.
        /// </summary>
        private bool rtkEnabled;

        public SBASConfigMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            // Must run before UpdatePVTModeFromControl, which writes SelectedIndex on both option
            // sets.
            InitFieldOptions();
            messageControl = Oem6OptionsMessageControl.ControlInstance;
            updating = false;
            // Starts disabled; OnPaint recomputes it on every paint.
            this.DataWidget.ApplyButton.Enabled = false;

            // Null when no command is registered under 107 or it is not an SBASModeCommand.
            sbasModeCommand = CommandManager.Instance.Find(SBASModeCommand.Ident) as SBASModeCommand;
            CheckCommandWaiting();

            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode).ValueChanged += new EventHandler(HandlePVTModeChanged);
            // Only the exact string "1" counts as enabled.
            rtkEnabled = ((IControlViewer)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control).RTKEnabled.Value == "1";

            Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Config.SBAS.Strings", Assembly.GetExecutingAssembly());
            // Overwritten by one of the two branches below.
            SetName(LocaleGetString("SBASE"));

            if (rtkEnabled)
            {
                SetName(LocaleGetString("Name_SBAS_RTK"));
                this.DataWidget.SetFieldNames(new string[] { LocaleGetString("SBAS"), LocaleGetString("RTK") });
            }
            else
            {
                SetName(LocaleGetString("Name_SBAS"));
                this.DataWidget.SetFieldNames(new string[] { LocaleGetString("SBAS") });
            }

            // Sets both selections from the device, including RTK even when its field is not
            // shown.
            UpdatePVTModeFromControl();

            this.DataWidget.Modifiable = true;
            this.DataWidget.FieldSelected += new EventHandler(FieldSelected);
            this.PopupWidget.ParentSize = this.DataWidget.PageSize;
            this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;
        }

        private void HandlePVTModeChanged(object sender, EventArgs e)
        {
            UpdatePVTModeFromControl();
        }

        private void UpdateSBASModeFromControl()
        {
            sbasOptions.SelectedIndex = GetSBASSolutionState();
        }

        private void CheckCommandWaiting()
        {
            if (sbasModeCommand != null)
            {
                if (sbasModeCommand.State == Command.CommandState.Waiting)
                {
                    updating = true;
                }
                sbasModeCommand.Completed += new EventHandler(HandleSBASCommandCompleted);
            }
        }

        /// <summary>
        /// Detaches itself first and clears updating only once the command has left Waiting. It
        /// then reloads the SBAS selection from the device and repaints.
        /// </summary>
        private void HandleSBASCommandCompleted(object sender, EventArgs e)
        {
            if (sbasModeCommand == null)
            {
                return;
            }

            sbasModeCommand.Completed -= new EventHandler(HandleSBASCommandCompleted);

            // A Completed event that arrives while the state is still Waiting leaves updating set.
            if (sbasModeCommand.State != Command.CommandState.Waiting)
            {
                updating = false;
                UpdateSBASModeFromControl();
                this.DataWidget.Reset();
                this.Refresh();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Also runs on every PVT mode change, which overwrites any SBAS selection the user has
        /// made but not applied.
        /// </summary>
        private void UpdatePVTModeFromControl()
        {
            sbasOptions.SelectedIndex = GetSBASSolutionState();
            rtkOptions.SelectedIndex = GetRTKSolutionState();
        }

        private void InitFieldOptions()
        {
            // Index 0 is Off and 1 is On, matching the values from GetSBASSolutionState and
            // GetRTKSolutionState.
            sbasOptions = new FieldOptions(new string[] { "Off", "On" });
            rtkOptions = new FieldOptions(new string[] { "Off", "On" });
        }

        /// <summary>
        /// Unsubscribes from the field, device and command events so they no longer call back into
        /// this menu once it is closed.
        /// </summary>
        public override void CloseMenu()
        {
            this.DataWidget.FieldSelected -= new EventHandler(FieldSelected);
            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode).ValueChanged -= new EventHandler(HandlePVTModeChanged);

            if (sbasModeCommand != null)
            {
                sbasModeCommand.Completed -= new EventHandler(HandleSBASCommandCompleted);
            }

            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The apply button's state and label are recomputed on every paint from updating and
            // DataChanged.
            if (updating)
            {
                this.DataWidget.ApplyButton.Enabled = false;
                this.DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                this.DataWidget.ApplyButton.Enabled = DataChanged();
                this.DataWidget.ApplyButton.Text = "Apply";
            }
            this.DataWidget.ApplyButton.Dirty = true;

            // Field 0 is always SBAS; field 1 is written only when the RTK row exists.
            this.DataWidget.SetFieldValue(0, string.Format("{0}", sbasOptions.SelectedOption), true);
            if (rtkEnabled)
            {
                this.DataWidget.SetFieldValue(1, string.Format("{0}", rtkOptions.SelectedOption), true);
            }

            DrawMenu();
            this.DataWidget.Draw();
            this.PopupWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // While a command is pending, arrows and OK are swallowed; every other key still
            // reaches the base handler.
            if (updating)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    case KEY.OK:
                        return;
                }
            }

            base.MenuKeyDown(sender, e);
        }

        private void FieldSelected(object sender, EventArgs e)
        {
            // With apply selected, a send makes updating true and leaves apply disabled.
            // CheckCommandWaiting then subscribes to the new command's Completed event. When
            // nothing is sent, apply is re-enabled and updating is cleared.
            if (this.DataWidget.ApplyButton.Selected)
            {
                bool sent = SendNewSettingToCard();
                this.DataWidget.ApplyButton.Enabled = !sent;
                updating = sent;
                CheckCommandWaiting();
                return;
            }

            // Field 0 opens the SBAS options and field 1 the RTK options in the popup, placed over
            // the selected row.
            switch (this.DataWidget.SelectedFieldIndex)
            {
                case 0:
                    this.PopupWidget.SetFieldOptions(sbasOptions);
                    sbasOptions.StartEdit();
                    break;
                case 1:
                    this.PopupWidget.SetFieldOptions(rtkOptions);
                    rtkOptions.StartEdit();
                    break;
            }

            this.PopupWidget.ScreenIndex = this.DataWidget.SelectedFieldScreenIndex;
            this.PopupWidget.Visible = true;
        }

        /// <summary>
        /// Compares only the SBAS selection, so a changed RTK selection alone never enables apply.
        /// </summary>
        private bool DataChanged()
        {
            return sbasOptions.SelectedIndex != GetSBASSolutionState();
        }

        private int GetSBASSolutionState()
        {
            // Exactly "True" gives 1; any other value gives 0.
            return ((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.SBASMode.Value == "True" ? 1 : 0;
        }

        private int GetRTKSolutionState()
        {
            // The check is a case-insensitive substring match. For example, "Fixed_rtk" becomes
            // "FIXED_RTK", which contains "RTK", so the result is 1; "SINGLE" gives 0.
            string pvtMode = ((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode.Value.ToUpper();
            if (!pvtMode.Contains("RTK"))
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// newMode becomes false for Off (index 0) and true for On, and a command is sent only when
        /// it differs from the device. For example, device "True" with Off selected gives newMode
        /// false, so a command is sent and the method returns true. Device "True" with On selected
        /// sends nothing and returns false.
        /// </summary>
        private bool SendNewSettingToCard()
        {
            bool currentMode = ((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.SBASMode.Value == "True";
            bool newMode = currentMode;

            if (sbasOptions.SelectedIndex == 0)
            {
                if (currentMode)
                {
                    newMode = false;
                }
            }
            else if (!currentMode)
            {
                newMode = true;
            }

            bool sent = false;
            if (currentMode != newMode)
            {
                sent = true;

                // Detaches the old command and drops it from the registry before it is replaced.
                if (sbasModeCommand != null)
                {
                    sbasModeCommand.Completed -= new EventHandler(HandleSBASCommandCompleted);
                    CommandManager.Instance.Remove(sbasModeCommand);
                }

                sbasModeCommand = new SBASModeCommand(IXMETRA.Timer.UI, Oem6OptionsMessageControl.ControlInstance, newMode);
                CommandManager.Instance.Add(sbasModeCommand);
                // Started after Add, so the running command can be found by its Ident, for
                // instance by a reopened menu.
                sbasModeCommand.Start();
            }

            return sent;
        }
    }
}
