/*
 * Shows one menu field for the receiver's constellation channel and sends a changed choice to the
 * device as a ConstChannelCommand. The constructor reads the current value from the GNSS driver,
 * picks up any command already registered under ConstChannelCommand.Ident, and listens for value
 * changes; CloseMenu detaches those handlers. While a sent command is Waiting, the updating flag
 * turns Apply into a disabled Updating button and blocks navigation, and the command's Completed
 * event clears the flag. A warning is shown once for each pending change.
 */
using System;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class ChannelConfig : DataMenu
    {
        /// <summary>
        /// This may be a command started by an earlier menu and found through CommandManager, not
        /// only one sent from here.
        /// </summary>
        private ConstChannelCommand constChannelCommand;
        private Proxies.Oem6OptionsMessageControl messageControl;
        private FieldOptions constChannelOptions;
        private NotificationWidget notificationWidget;
        private bool updating;
        /// <summary>
        /// Set when the warning is shown and cleared once Apply is disabled, so each pending change
        /// warns only once.
        /// </summary>
        private bool warningIssued;

        public ChannelConfig(MmiMenu previousMenu) : base(previousMenu)
        {
            // This runs first because UpdateConstChannelFromControl and every paint read
            // constChannelOptions.
            this.InitFieldOptions();
            messageControl = Proxies.Oem6OptionsMessageControl.ControlInstance;
            updating = false;
            this.DataWidget.ApplyButton.Enabled = false;
            constChannelCommand = CommandManager.Instance.Find(ConstChannelCommand.Ident) as ConstChannelCommand;

            // A command still Waiting from an earlier menu marks this one as updating at once.
            this.CheckCommandWaiting();
            Proxies.GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.ValueChanged += this.HandleConstChannelChanged;

            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Gnss.Config.ConstellationChannel.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(LocaleGetString("Name"));
            this.DataWidget.SetFieldNames(new[] { "Selected Constellation" });

            this.UpdateConstChannelFromControl();

            this.DataWidget.Modifiable = true;
            this.DataWidget.FieldSelected += this.FieldSelected;

            this.PopupWidget.ParentSize = this.DataWidget.PageSize;
            this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;
            
            notificationWidget = new NotificationWidget();
            notificationWidget.ParentLocation = new System.Drawing.Point(0, 0);
            notificationWidget.ParentSize = this.Size;
        }

        private void HandleConstChannelChanged(object sender, System.EventArgs e)
        {
            this.UpdateConstChannelFromControl();
        }

        private void CheckCommandWaiting()
        {
            if (constChannelCommand != null)
            {
                if (constChannelCommand.State == Command.CommandState.Waiting)
                {
                    updating = true;
                }

                constChannelCommand.Completed += this.HandleConstChannelCommandCompleted;
            }
        }

        private void HandleConstChannelCommandCompleted(object sender, System.EventArgs e)
        {
            if (constChannelCommand == null)
            {
                return;
            }
            // The handler is detached before the state test, so it runs once per subscription even
            // if the command is still Waiting; CheckCommandWaiting attaches it again.
            constChannelCommand.Completed -= this.HandleConstChannelCommandCompleted;
            if (constChannelCommand.State != Command.CommandState.Waiting)
            {
                // Once the command has finished, the selection is resynced from the device, and
                // the widget is reset and repainted.
                updating = false;
                this.UpdateConstChannelFromControl();
                this.DataWidget.Reset();
                this.Refresh();
                this.Invalidate();
            }
        }

        private void UpdateConstChannelFromControl()
        {
            // Only a device value of 1 maps to an option, index 0; any other value leaves the
            // selection as it was.
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.Value == 1)
            {
                constChannelOptions.SelectedIndex = 0;
            }
        }

        private void InitFieldOptions()
        {
            string[] options = { "Galileo" };
            constChannelOptions = new FieldOptions(options);
        }

        public override void CloseMenu()
        {
            this.DataWidget.FieldSelected -= this.FieldSelected;
            Proxies.GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.ValueChanged -= this.HandleConstChannelChanged;

            if (constChannelCommand != null)
            {
                constChannelCommand.Completed -= this.HandleConstChannelCommandCompleted;
            }

            base.CloseMenu();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (updating)
            {
                this.DataWidget.ApplyButton.Enabled = false;
                this.DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                this.DataWidget.ApplyButton.Enabled = this.DataChanged();
                this.DataWidget.ApplyButton.Text = "Apply";
            }
			
			this.DataWidget.ApplyButton.Dirty = true;

            this.DataWidget.SetFieldValue(0, String.Format("{0}", constChannelOptions.SelectedOption));
            
            // The widgets are drawn in this order so the popup and then the notification lie on
            // top; the off-screen image reaches the screen last.
            this.DrawMenu();
            this.DataWidget.Draw();
            this.PopupWidget.Draw();
            notificationWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
			KEY c = (KEY)(byte)e.KeyCode;

            if (notificationWidget.Visible)
            {
                // Arrow keys are swallowed while the notification shows. Any other key hides it
                // and is still handled below, so OK both dismisses the notification and acts.
                switch (c)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                        return;
                    default:
                        notificationWidget.Visible = false;
                        break; // continue
                }
            }
			else if(this.DataWidget.ApplyButton.Enabled && !warningIssued)
			{
                UpdateNotificationWidget(LocaleGetString("ConstellationWarning1"), LocaleGetString("ConstellationWarning2"));
			}
			else if(!this.DataWidget.ApplyButton.Enabled)
			{
				// With no pending change, the warning is re-armed.
				warningIssued = false;
			}
            
            // While a command is waiting, arrow and OK keys are dropped before they reach the base
            // handler.
            if (updating)
            {
				switch (c)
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

        private void FieldSelected(object sender, System.EventArgs e)
        {
			if (this.DataWidget.ApplyButton.Selected)
            {
                bool sent = this.SendNewSettingToCard();
                // Apply stays enabled only if nothing was sent; after a send, CheckCommandWaiting
                // hooks Completed on the new command.
                this.DataWidget.ApplyButton.Enabled = !sent;
                updating = sent;
                this.CheckCommandWaiting();
            }
            else
            {
                this.PopupWidget.SetFieldOptions(constChannelOptions);
                constChannelOptions.StartEdit();
                this.PopupWidget.ScreenIndex = this.DataWidget.SelectedFieldScreenIndex;
                this.PopupWidget.Visible = true;
            }
        }

		private bool DataChanged()
		{
            // Index 1 maps to 2 and anything else maps to 1. With the device at 1 and index 0
            // selected, both are 1, so nothing has changed.
            uint newCC = 1;
            if (constChannelOptions.SelectedIndex == 1)
            {
                newCC = 2;
            }
			
			return (Proxies.GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.Value == newCC) ? false : true;
		}
		
        private bool SendNewSettingToCard()
        {
            uint newCC = 1;

            // The command goes out only when the target differs from the device. With the device
            // at 2 and index 0 selected, a command for 1 is sent and true is returned.
            if (constChannelOptions.SelectedIndex == 0)
            {
                newCC = 1;
            }

            bool sentCommand = false;
            if (Proxies.GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.Value != newCC)
            {
                sentCommand = true;
                if (constChannelCommand != null)
                {
                    // The previous command is detached and removed from CommandManager before the
                    // new one is added.
                    constChannelCommand.Completed -= this.HandleConstChannelCommandCompleted;
                    CommandManager.Instance.Remove(constChannelCommand);
                }

                constChannelCommand = new ConstChannelCommand(IXMETRA.Timer.UI, Proxies.Oem6OptionsMessageControl.ControlInstance, newCC);
                CommandManager.Instance.Add(constChannelCommand);

                constChannelCommand.Start();
            }
            return sentCommand;
        }

        private void UpdateNotificationWidget(string message1, string message2)
        {
            // The blank third line separates the warning from the PressTick prompt; setting
            // warningIssued stops MenuKeyDown from showing it again.
            notificationWidget.SetMessage(new[] {
                message1,
                message2,
                "",
                LocaleGetString("PressTick"),
            });
            notificationWidget.Visible = true;
            warningIssued = true;
            this.Invalidate();
        }
    }
}
