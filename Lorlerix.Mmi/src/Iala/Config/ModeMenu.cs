/*
 * Shows the MF beacon receiver's operating mode in one editable field with a popup of three
 * choices, and Apply sends the choice as an IALAModeCommand kept in the command manager. While
 * that command is Waiting, the updating flag turns Apply into a disabled "Updating" button, locks
 * the field and stops proxy mode reports from overwriting the choice. When the command completes,
 * the field reloads from the proxy. Because the command lives in the manager, reopening the menu
 * finds a command still running and keeps waiting on it.
 */
using System;
using System.Windows.Forms;
using Lorlerix.Device.HemisphereSBX4;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Iala.Config
{
    /// <summary>
    /// Lets the user choose the beacon receiver's operating mode (automatic, nearest station or
    /// manual) and applies it through an IALAModeCommand.
    /// </summary>
    public class ModeMenu : DataMenu
    {
        private IALAModeCommand modeCommand;
        /// <summary>
        /// True while a mode command is still Waiting; it is set on opening or after Apply, and
        /// cleared when the command completes.
        /// </summary>
        private bool updating;
        private FieldOptions modeOptions;

        public ModeMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Iala.Config.Mode.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            updating = false;

            DataWidget.ApplyButton.Enabled = false;
            modeCommand = CommandManager.Instance.Find(IALAModeCommand.Ident) as IALAModeCommand;
            // Picks up a mode command still running from an earlier opening.
            CheckCommandWaiting();

            modeOptions = new FieldOptions(new string[] { SBX4Mode.Automatic, SBX4Mode.Distance, SBX4Mode.Manual });
            UpdateModeFromProxy();

            DataWidget.SetFieldNames(new string[] { LocaleGetString("Mode") });
            DataWidget.Modifiable = true;
            DataWidget.FieldSelected += FieldSelected;
            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;

            IalaDriver.Instance.Proxy.OperatingModeChanged += HandleOperatingModeChanged;
        }

        private void UpdateModeFromProxy()
        {
            int index = -1;
            for (int i = 0; i < modeOptions.Count; i++)
            {
                // This is a case-insensitive match against the proxy's mode string. A mode not in
                // the list leaves the current selection unchanged.
                if (string.Compare(modeOptions[i], IalaDriver.Instance.Proxy.OperatingMode, true) == 0)
                {
                    index = i;
                }
            }

            if (index >= 0)
            {
                modeOptions.SelectedIndex = index;
            }
        }

        private void CheckCommandWaiting()
        {
            if (modeCommand != null)
            {
                if (modeCommand.State == Command.CommandState.Waiting)
                    updating = true;

                modeCommand.Completed += HandleModeCommandCompleted;
            }
        }

        private void HandleModeCommandCompleted(object sender, EventArgs e)
        {
            if (modeCommand == null)
                return;

            // Only a command that has left Waiting ends the update. The widget is then reset and
            // the field reloaded from the proxy, so it shows the mode the receiver actually took.
            if (modeCommand.State != Command.CommandState.Waiting)
            {
                updating = false;
                UpdateModeFromProxy();
                DataWidget.Reset();
                Refresh();
                Invalidate();
            }
        }

        private void HandleOperatingModeChanged()
        {
            // Leaves the user's choice alone while the popup is open or a command is pending; the
            // repaint still refreshes the Apply state.
            if (!updating && !PopupWidget.Visible)
            {
                UpdateModeFromProxy();
            }
            Invalidate();
        }

        public override void CloseMenu()
        {
            // Detaching these handlers keeps the proxy and a still-running command from calling
            // into a closed menu.
            IalaDriver.Instance.Proxy.OperatingModeChanged -= HandleOperatingModeChanged;
            DataWidget.FieldSelected -= FieldSelected;
            if (modeCommand != null)
                modeCommand.Completed -= HandleModeCommandCompleted;
            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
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

            DataWidget.SetFieldValue(0, modeOptions.SelectedOption, true);

            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // While a change is in progress the field cannot be edited; leaving the menu still works.
            if (updating)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    // Only these five keys are dropped; every other key reaches the base handler.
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
                if (SendCommand())
                {
                    DataWidget.ApplyButton.Enabled = false;
                    // updating follows the command's state right after Start, so a command that is
                    // not Waiting leaves the field editable.
                    updating = modeCommand.State == Command.CommandState.Waiting;
                }
            }
            else if (DataWidget.SelectedFieldIndex == 0)
            {
                // Field 0 is the only field; selecting it opens the popup of mode choices over the
                // selected row.
                modeOptions.StartEdit();
                PopupWidget.SetFieldOptions(modeOptions);
                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;
            }
        }

        private bool DataChanged()
        {
            return string.Compare(modeOptions.SelectedOption, IalaDriver.Instance.Proxy.OperatingMode, true) != 0;
        }

        private bool SendCommand()
        {
            if (!DataChanged())
                return false;

            if (modeCommand != null)
                modeCommand.Completed -= HandleModeCommandCompleted;

            modeCommand = new IALAModeCommand(IXMETRA.Timer.UI, modeOptions.SelectedOption);

            // The command is added to the manager so that a reopened menu can find it by Ident.
            // The handler is attached before Start so that a completion is not missed.
            CommandManager.Instance.Add(modeCommand);
            modeCommand.Completed += HandleModeCommandCompleted;
            modeCommand.Start();
            return true;
        }
    }
}
