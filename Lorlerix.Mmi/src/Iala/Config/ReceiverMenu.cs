/*
 * Presents one editable field, Antenna Voltage, with On/Off choices, and applies a change by
 * launching an AntennaVoltageCommand. The selection is seeded from the LNA pin readback, and
 * DataChanged compares the selection against that readback to decide whether Apply is enabled.
 * While a command is pending, the updating flag blocks navigation keys and shows Apply as
 * "Updating". The command's Completed event clears the flag and redraws. A command still running
 * from an earlier visit is picked up in the constructor, so reopening the menu during a change
 * still reflects it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.API.Tools;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.GPIO;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.Configuration;

namespace Lorlerix.Mmi.Iala.Config
{
    public class ReceiverMenu : DataMenu
    {
        /// <summary>
        /// Latest command sent or found; it is replaced on each send, and the Completed handler
        /// moves to the new instance.
        /// </summary>
        private AntennaVoltageCommand antennaCommand;
        /// <summary>
        /// True while a command is in the Waiting state; it drives the Apply button text and the
        /// key blocking.
        /// </summary>
        private bool updating;
        private FieldOptions antennaVoltageOptions;
        /// <summary>
        /// Requested level set in FieldSelected; SendCommand reads it when building the command, so
        /// it must be assigned first.
        /// </summary>
        private bool isOn;

        public ReceiverMenu(MmiMenu previousForm) : base(previousForm)
        {
            IalaDriver.Instance.Proxy.StartChannelMonitor(0);

            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Iala.Config.Receiver.Strings", System.Reflection.Assembly.GetExecutingAssembly());            
            SetName(LocaleGetString("Name"));

            updating = false;

            DataWidget.ApplyButton.Enabled = false;
            // Reuses a command started by an earlier instance of this menu, so a pending change
            // survives closing and reopening.
            antennaCommand = CommandManager.Instance.Find(AntennaVoltageCommand.Ident) as AntennaVoltageCommand;
            CheckCommandWaiting();

            antennaVoltageOptions = new FieldOptions(new string[]{ "On", "Off" });
            // The pin is made an output before its level seeds the On/Off selection below.
            GpioNativeMethods.SetPinDirection(GpioNativeMethods.LD5_NETNAME.SBX_LNA_EN, GpioNativeMethods.PIN_DIR_ENUM.DIR_OUT);

            if (GpioNativeMethods.SBX_LNA_EN) 
                antennaVoltageOptions.SelectedIndex = antennaVoltageOptions.IndexOf("On");
            else
                antennaVoltageOptions.SelectedIndex = antennaVoltageOptions.IndexOf("Off");

            DataWidget.SetFieldNames(new string[] { "Antenna Voltage" });
            DataWidget.Modifiable = true;
            DataWidget.FieldSelected += FieldSelected;
            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;            
        }

        private void CheckCommandWaiting()
        {
            if (antennaCommand != null)
            {
                if (antennaCommand.State == Command.CommandState.Waiting)
                    updating = true;

                // Detaches first, so a command that SendCommand already hooked keeps exactly one
                // subscription.
                antennaCommand.Completed -= HandleAntennaCommandCompleted;
                antennaCommand.Completed += HandleAntennaCommandCompleted;
            }
        }

        private void HandleAntennaCommandCompleted(object sender, EventArgs e)
        {
            if (antennaCommand == null)
                return;

            // Only a state other than Waiting clears updating and resets and redraws the widget.
            if (antennaCommand.State != Command.CommandState.Waiting)
            {
                updating = false;
                DataWidget.Reset();
                Refresh();
                Invalidate();
            }            
        }       

        public override void CloseMenu()
        {
            IalaDriver.Instance.Proxy.StopChannelMonitors();
            DataWidget.FieldSelected -= FieldSelected;
            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Update ApplyButton state 
            if (updating)
            {
                    DataWidget.ApplyButton.Enabled = false;
                    DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                    // Apply is enabled only when the selection differs from the current pin level.
                    DataWidget.ApplyButton.Enabled = DataChanged();
                    DataWidget.ApplyButton.Text = "Apply";
            }
            DataWidget.ApplyButton.Dirty = true;

            // Update antenna voltage field
            DataWidget.SetFieldValue(0, antennaVoltageOptions.SelectedOption, true);

            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // While a command is pending, arrow keys and OK are swallowed so nothing can be edited
            // or reapplied; other keys still reach the base handler.
            if (updating)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    case KEY.OK:
                        break;
                    default:
                        base.MenuKeyDown(sender, e);
                        break;
                }
                return;
            }
            base.MenuKeyDown(sender, e);         
        }

        private void FieldSelected(object sender, EventArgs e)
        {
            if (DataWidget.ApplyButton.Selected)
            {
                if (antennaVoltageOptions.SelectedOption == "On")
                    isOn = true;
                else
                    isOn = false;

                // Selecting Apply with the pin already at the chosen level sends nothing.
                if (GpioNativeMethods.SBX_LNA_EN != isOn)
                {
                    // SendCommand returns true only when it started a command; Apply is then
                    // disabled and updating stays set until completion.
                    bool testVal = SendCommand();
                    DataWidget.ApplyButton.Enabled = testVal != true;
                    updating = testVal;
                    // Runs the Waiting check on the new command; because the handler is removed
                    // before being added, it stays subscribed once.
                    CheckCommandWaiting();
                }
            }
            else
            {
                if (DataWidget.SelectedFieldIndex == 0)
                {
                    PopupWidget.SetFieldOptions(antennaVoltageOptions);
                    antennaVoltageOptions.StartEdit();
                }

                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;
            }           
        }       

        private bool DataChanged()
        {
            // True when the selection and the pin disagree: "On" selected with the pin low gives
            // !(true == false), which is true.
            return !((antennaVoltageOptions.SelectedOption == "On") == GpioNativeMethods.SBX_LNA_EN);
        }

        private bool SendCommand()
        {
            if (!DataChanged())
                return false;

            // Unhooks the previous command so only the new command's completion updates this menu.
            if (antennaCommand != null)
                antennaCommand.Completed -= HandleAntennaCommandCompleted;

            antennaCommand = new AntennaVoltageCommand(IXMETRA.Timer.UI, isOn);

            CommandManager.Instance.Add(antennaCommand);
            antennaCommand.Completed += HandleAntennaCommandCompleted;
            antennaCommand.Start();
            return true;
        }
    }
}
