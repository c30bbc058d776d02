/*
 * Shows the GNSS heading offset on a one-field data screen and lets the user edit and apply it.
 * The constructor copies the device's current offset into a HeadingAdapter. The
 * HeadingOffsetWidget editor receives that adapter when the field is selected. Pressing Apply
 * compares the adapter value with the device and, if they differ, replaces any registered
 * HeadingOffsetCommand with a newly started one and sets updating. While updating is set, the
 * Apply button reads "Updating" and navigation keys are ignored. The command's Completed event
 * clears the flag and redraws once the command has left the Waiting state.
 */
using System;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.API.GNSSDevice;
using System.Windows.Forms;
namespace Lorlerix.Mmi.Gnss.Config
{
	/// <summary>
	/// Summary description for HeadingConfigMenu.
	/// </summary>
	public class HeadingConfigMenu : DataMenu
	{
		/// <summary>
		/// Either the command already registered with CommandManager under
		/// HeadingOffsetCommand.Ident, or the one created by the last Apply;
		/// HandleHeadingCommandCompleted is attached to whichever instance this field holds.
		/// </summary>
		private HeadingOffsetCommand HeadingOffsetCommand;
		private Oem6OptionsMessageControl messageControl;
        private HeadingOffsetWidget hdgOffsetWidget;

        /// <summary>
        /// Holds the offset being edited; it starts as the device value and is what
        /// SendNewSettingToCard compares against the device.
        /// </summary>
        private HeadingAdapter adapter;

        /// <summary>
        /// True while a heading offset command is in progress; OnPaint and MenuKeyDown read it to
        /// lock the Apply button and navigation.
        /// </summary>
        private bool updating;

        public HeadingConfigMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            
            messageControl = Oem6OptionsMessageControl.ControlInstance;
            
            adapter = new HeadingAdapter();
		    // Seed the edit value from the device so the screen first shows the current offset.
		    adapter.HeadingOffset  = GnssDriver.Instance.GNSSDevice.Control.HeadOffset.Value;

            updating = false;

            //buttons
            this.DataWidget.ApplyButton.Enabled = false;

            //commands and callbacks
            this.HeadingOffsetCommand = CommandManager.Instance.Find(HeadingOffsetCommand.Ident) as HeadingOffsetCommand;
		    // Must run after the Find above: if a command from an earlier visit is still Waiting,
		    // the menu opens already in the updating state, and its Completed event is hooked
		    // either way.
		    CheckCommandWaiting();

		    //set screen name
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Gnss.Config.HeadingConfig.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));
            
            //init the widget
            this.hdgOffsetWidget = new HeadingOffsetWidget();
            this.hdgOffsetWidget.ParentSize = this.DataWidget.PageSize;
            this.hdgOffsetWidget.ParentLocation = this.DataWidget.PageLocation;

            //set up the data widget for fields like heading offset
            this.DataWidget.SetFieldNames(new string[] { LocaleGetString("Offset") });

            //setting Modifiable to trues causes the menu not to update regularly, ie keypad isnt updated this saves system resources but
            //any screen updates like heading offset edit  are handled differently.
            this.DataWidget.Modifiable = true;
            this.DataWidget.FieldSelected += new EventHandler(this.FieldSelected);

            //init the parpopup widget for editing heading offset
            this.PopupWidget.ParentSize = this.DataWidget.PageSize;
            this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;

        }

        private void HandleHeadingOffsetChanged(object sender, EventArgs e)
        {
            this.UpdateHeadingOffsetFromControl();
        }

        private void UpdateHeadingOffsetFromControl()
        {
            this.adapter.HeadingOffset = GnssDriver.Instance.GNSSDevice.Control.HeadOffset.Value;
        }


        /// <summary>
        /// Does nothing when no command is held; otherwise it sets updating only for a Waiting
        /// command but subscribes to Completed whatever the state.
        /// </summary>
        private void CheckCommandWaiting()
        {
            if (this.HeadingOffsetCommand != null)
            {
                if (this.HeadingOffsetCommand.State == Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting)
                {
                    updating = true;
                }
                this.HeadingOffsetCommand.Completed += new EventHandler(this.HandleHeadingCommandCompleted);
            }
        }

        //Called from the command but not visible to menu system, 
        private void HandleHeadingCommandCompleted(object sender, EventArgs e)
        {
            if (null == this.HeadingOffsetCommand)
            {
                return;
            }

            // Detached before the state test, so this subscription handles a single Completed
            // event.
            this.HeadingOffsetCommand.Completed -= new EventHandler(this.HandleHeadingCommandCompleted);

            // Only a command that is no longer Waiting unlocks the screen: the data widget is
            // reset and the menu repainted so Apply shows again.
            if (Lorlerix.Mmi.BaseClasses.Command.CommandState.Waiting != this.HeadingOffsetCommand.State)
            {
                this.updating = false;
                this.DataWidget.Reset();
                this.Refresh();
                base.Invalidate();
            }
        }


        public override void CloseMenu()
        {
            // Both handlers are detached because the command stays in CommandManager after the
            // menu closes and would otherwise keep calling into this menu.
            this.DataWidget.FieldSelected -= new EventHandler(this.FieldSelected);

            if (null != this.HeadingOffsetCommand)
            {
                this.HeadingOffsetCommand.Completed -= new EventHandler(this.HandleHeadingCommandCompleted);
            }

            base.CloseMenu();
        }




        //Paint - draw a data widget
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Button text and enabled state are recomputed on every paint from updating.
            if (this.updating)
            {
                this.DataWidget.ApplyButton.Enabled = false;
                this.DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                // DataChanged returns true, so outside an update Apply is always enabled.
                this.DataWidget.ApplyButton.Enabled = this.DataChanged();
                this.DataWidget.ApplyButton.Text = "Apply";
            }

            this.DataWidget.ApplyButton.Dirty = true;
            // Field 0 is refreshed from the adapter on each paint using the f2 format, so values
            // set through the editor appear on the next repaint.
            this.DataWidget.SetFieldValue(0, string.Format("{0:f2}", this.adapter.HeadingOffset), true);
            // Drawing order sets stacking: menu, data fields, popup, then the editor on top; the
            // finished off-screen image is then copied to the screen.
            this.DrawMenu();
            this.DataWidget.Draw();
            this.PopupWidget.Draw();
            this.hdgOffsetWidget.Draw();

            Lorlerix.Mmi.OffScreen.Instance.DrawImage(e);
        }

        //Handle arrow keys 
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // While a command is in progress the arrows and OK are swallowed so Apply cannot be
            // pressed again; other keys still fall through.
            if (this.updating)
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
            
            // An open editor takes every key instead of the data widget.
            if (this.hdgOffsetWidget.Visible)
            {
                this.hdgOffsetWidget.HeadingOffsetWidgetKeyDown((KEY)e.KeyCode);
            }
            else
            {
                // Any exception from the base key handling is caught and ignored, so the
                // Invalidate below still runs.
                try 
                {
                base.MenuKeyDown(sender, e);
                }
                catch
                {

                }
            }
            base.Invalidate();
        }

        //Field -> select button from data screen.... 
        private void FieldSelected(object sender, EventArgs e)
        {
            // Apply was pressed: the screen locks only if a command was actually started; with an
            // unchanged value Apply stays enabled and updating stays false.
            if (this.DataWidget.ApplyButton.Selected)
            {
                bool NewSettingsToSend = this.SendNewSettingToCard();
                this.DataWidget.ApplyButton.Enabled = !NewSettingsToSend;
                this.updating = NewSettingsToSend;
                this.CheckCommandWaiting();
                return;
            }

            // Any other field opens the editor over the selected row, seeded from the adapter.
            int index = this.DataWidget.SelectedFieldScreenIndex;

            // Launch the popup behind it too
            this.PopupWidget.ScreenIndex = index;

            this.hdgOffsetWidget.ScreenIndex = index;
            this.hdgOffsetWidget.SetHdgOffset(this.adapter,0);
            this.hdgOffsetWidget.Visible = true;
        }

        private bool DataChanged()
        {
            return true;
        }

        private IXMETRA.Degree GetHeadingOffsetState()
        {
            return (IXMETRA.Degree)Convert.ToInt32(GnssDriver.Instance.GNSSDevice.Control.HeadOffset.Value);
        }

        /// <returns>returns whether command has been created</returns>
        private bool SendNewSettingToCard()
        {
            // Example: device 0 and adapter 5 differ, so a command is created and true returned;
            // equal values create nothing and return false.
            IXMETRA.Degree current = GnssDriver.Instance.GNSSDevice.Control.HeadOffset.Value;
            IXMETRA.Degree proposed = (IXMETRA.Degree)this.adapter.HeadingOffset.Value;

            bool commandCreated = false;
            
            if (current != proposed)
            {
                commandCreated = true;
                // The previous command is detached and removed from the manager before its
                // replacement is registered, so only one heading offset command is tracked here.
                if (this.HeadingOffsetCommand != null)
                {
                    this.HeadingOffsetCommand.Completed -= new EventHandler(this.HandleHeadingCommandCompleted);
                    CommandManager.Instance.Remove(this.HeadingOffsetCommand);
                }

                this.HeadingOffsetCommand = new HeadingOffsetCommand(IXMETRA.Timer.UI, Oem6OptionsMessageControl.ControlInstance, (IXMETRA.Degree)proposed.Value);
                CommandManager.Instance.Add(this.HeadingOffsetCommand);
                this.HeadingOffsetCommand.Start();
            }
            return commandCreated;
        }
    }
}
