/*
 * Shows one port's NMEA sentences as On/Off fields, reads their current state from a filter
 * subscriber chosen by the menu title, and writes a new subscription when Apply is pressed. The
 * constructor sets the field names, builds one On/Off option list per field and fills them from
 * the subscriber; later config change events refill them. Two flags taken from the subscription,
 * ukoaaMode and nmeaMode, decide in OnPaint which fields can be edited. Applying sets
 * messagesUpdating, which makes key handling drop navigation keys and shows "Updating" until a
 * 2000 ms UI timer calls CommandCompleted. Closing the menu detaches both handlers and removes
 * that timer callback.
 */
using System;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using System.Collections.Generic;

using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using IXMETRA;
using IXMETRA.GNSS;

namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// Per-port NMEA output filter: each sentence field is On or Off, and UKOOA output excludes the
    /// standard sentences.
    /// </summary>
    public class NmeaFilterMenu : DataMenu
    {
        /// <summary>
        /// Set by Apply and cleared by CommandCompleted; while it is true, OnPaint disables Apply
        /// and MenuKeyDown drops the arrow, OK and HOME keys.
        /// </summary>
        bool messagesUpdating;

        /// <summary>
        /// One option list per widget field, at the same index as its field; option index 0 is On
        /// and 1 is Off.
        /// </summary>
        List<FieldOptions> nmeaOptions;

        /// <summary>
        /// Warning panel sized to the whole menu; while it is visible, arrow keys are ignored.
        /// </summary>
        NotificationWidget notificationWidget;
        
        IPortConfig config;

        /// <summary>
        /// Its types list is read to fill the fields and replaced through UpdateSubscription on
        /// Apply.
        /// </summary>
        Proxies.ISubscriber nmeaSub;
        /// <summary>
        /// Left at its default of 0 unless the title names the second slot.
        /// </summary>
        int sub;

        /// <summary>
        /// True when the subscription includes UKOOA.
        /// </summary>
        bool ukoaaMode;
        /// <summary>
        /// True when at least one of the listed standard sentences is subscribed.
        /// </summary>
        bool nmeaMode;

        Proxies.Oem6OptionsMessageControl control;

        public NmeaFilterMenu(MmiMenu previousMenu, IPortConfig config, string title)
            : base(previousMenu)
        {
            // LocaleGetString looks up the warning and prompt texts in this resource set.
            Resource = new System.Resources.ResourceManager("Lorlerix.MMI.Gnss.Config.NmeaMenu.NmeaFilter.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(title);

            this.config = config;

            // Subscriber slot is chosen from the title text; any title without NMEAa or NMEAb
            // keeps slot 0.
            if (title.Contains("NMEAa"))
                sub = 0;
            else if (title.Contains("NMEAb"))
                sub = 1;

            // For example, a title containing "NMEAb" takes subscriber 1, and one containing
            // neither tag takes subscriber 0.
            nmeaSub = Proxies.NMEAFilterProxy.Instance.GetSubscriber(sub);

            // HDT is offered only on this module with a valid licence, so the field count is 10 or
            // 11.
            if (Proxies.GnssDriver.Instance.GNSSDevice.Module.DisplayName.Contains("OEM617D") && License.Instance.isValid)
            {
                DataWidget.SetFieldNames(new string[]{"GGA", "GLL", "VTG", "ZDA", "GST", "GSA", "GSV", "GRS", "RMC", "UKOOA", "HDT"});
            }
            else
            {
                DataWidget.SetFieldNames(new string[]{"GGA", "GLL", "VTG", "ZDA", "GST", "GSA", "GSV", "GRS", "RMC", "UKOOA"});
            }

            DataWidget.Modifiable = true;

            DataWidget.ApplyButton.Enabled = false;

            // Must follow SetFieldNames, because one option list is created per field in
            // FieldCount.
            InitFieldOptions();
            PopulateMessages();

            // Setup the Form Data Widget

            messagesUpdating = false;
            // Apply stays off until the first paint, where it is set from messagesUpdating and
            // DataChanged.
            DataWidget.ApplyButton.Enabled = false;

            // A config change refills the options from the subscriber and repaints.
            config.Changed += new EventHandler(config_Changed);
            DataWidget.FieldSelected += FieldSelected;

            // The option popup opens over the data widget's page area.
            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;

            notificationWidget = new NotificationWidget();
            // The notification is placed at the menu's top-left and takes the menu's full size.
            notificationWidget.ParentLocation = new System.Drawing.Point(0,0);
            notificationWidget.ParentSize = Size;
            control = Proxies.Oem6OptionsMessageControl.ControlInstance;
        }


        /// <summary>
        /// Refills the option lists and mode flags, then asks for a repaint so the fields show
        /// them.
        /// </summary>
        void config_Changed(object sender, EventArgs e)
        {
            PopulateMessages();
            Invalidate();
        }


        /// <summary>
        /// For each message in the port config whose name matches a field, sets that option to On
        /// if the subscriber holds the enum value parsed case-insensitively from the name. Any
        /// exception ends the refill silently, so options not yet reached and the mode flags keep
        /// their earlier values.
        /// </summary>
        void PopulateMessages()
        {
            try
            {
                int index;
                foreach (IMessageSupportConfig msg in config.Configs)
                {
                    index = FindWidgetIndex(msg.Name);

                    // Option index 0 is On, 1 is Off; names not shown in the widget, index -1, are
                    // skipped.
                    if (index >= 0)
                        nmeaOptions[index].SelectedIndex = nmeaSub.types.Contains((Proxies.NMEAType)Enum.Parse(typeof(Proxies.NMEAType), msg.Name, true)) ? 0 : 1;
                }

                // UKOOA is set on its own, so its field reflects the subscriber even when the port
                // config lists no message by that name.
                nmeaOptions[FindWidgetIndex("UKOOA")].SelectedIndex = nmeaSub.types.Contains((Proxies.NMEAType)Enum.Parse(typeof(Proxies.NMEAType), "UKOOA", true)) ? 0 : 1;

                ukoaaMode = nmeaSub.types.Contains((Proxies.NMEAType)Enum.Parse(typeof(Proxies.NMEAType), "UKOOA", true));
                
                // nmeaMode is true when any standard sentence is subscribed; it and ukoaaMode
                // choose which fields stay editable.
                if (nmeaSub.types.Exists(x => 
                                         x == Proxies.NMEAType.GGA || 
                                         x == Proxies.NMEAType.GGA || 
                                         x == Proxies.NMEAType.GLL ||
                                         x == Proxies.NMEAType.VTG ||
                                         x == Proxies.NMEAType.ZDA ||
                                         x == Proxies.NMEAType.GST ||
                                         x == Proxies.NMEAType.GSA ||
                                         x == Proxies.NMEAType.GSV ||
                                         x == Proxies.NMEAType.GRS ||
                                         x == Proxies.NMEAType.RMC ||
                                         x == Proxies.NMEAType.HDT))
                {
                    nmeaMode = true;
                }
                else
                {
                    nmeaMode = false;
                }
            }
            catch {}
        }


        /// <summary>
        /// Because there is one list per field, the list count is 10 or 11, and nmeaOptions[i]
        /// always pairs with field i.
        /// </summary>
        void InitFieldOptions()
        {
            nmeaOptions = new List<FieldOptions>();

            for (int i = 0; i < DataWidget.FieldCount; ++i)
                nmeaOptions.Add(new FieldOptions(new string[] {"On", "Off"}));
        }


        /// <summary>
        /// Builds the same per-field On/Off lists as InitFieldOptions, replacing any existing ones.
        /// </summary>
        void initCheckBoxOptions()
        {
            nmeaOptions = new List<FieldOptions>();

            for (int i = 0; i < DataWidget.FieldCount; ++i)
                nmeaOptions.Add(new FieldOptions(new string[] {"On", "Off"}) );
        }


        /// <summary>
        /// Only asks for a repaint, and the paint then shows the Updating state on the Apply
        /// button.
        /// </summary>
        void CheckCommandWaiting()
        {
            Invalidate();
        }


        /// <summary>
        /// Removing a newly created delegate still detaches the earlier one, because delegates
        /// compare equal by target and method. The timer removal stops a pending CommandCompleted
        /// from running after the menu has closed.
        /// </summary>
        public override void CloseMenu()
        {
            DataWidget.FieldSelected -= FieldSelected;
            config.Changed -= new EventHandler(config_Changed);
            
            IXMETRA.Timer.UI.Remove(CommandCompleted);
            
            base.CloseMenu();
        }


        /// <summary>
        /// Each paint recomputes the Apply button state and every field's value and flag, then
        /// draws into the off-screen buffer and copies it to the screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (messagesUpdating)
            {
                DataWidget.ApplyButton.Enabled = false;
                DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                // DataChanged returns true, so Apply is enabled whenever no update is pending.
                DataWidget.ApplyButton.Enabled = DataChanged();
                DataWidget.ApplyButton.Text = "Apply";
            }

            DataWidget.ApplyButton.Dirty = true;

            // With neither mode every field is editable; UKOOA locks all but field 9, a standard
            // sentence locks only field 9.
            if (!ukoaaMode && !nmeaMode)
            {
                for (int i = 0; i < DataWidget.FieldCount; ++i)
                    DataWidget.SetFieldValue(i, nmeaOptions[i].SelectedOption, true);
            }
            else if (ukoaaMode)
            {
                for (int i = 0; i < DataWidget.FieldCount; ++i)
                    DataWidget.SetFieldValue(i, nmeaOptions[i].SelectedOption, false);

                // Field 9 is the UKOOA entry, matching the order given to SetFieldNames.
                DataWidget.SetFieldValue(9, nmeaOptions[9].SelectedOption, true);
            }
            else if (nmeaMode)
            {
                // Only nmeaMode is set here, so all fields but field 9 take the true flag.
                for (int i = 0; i < DataWidget.FieldCount; ++i)
                    DataWidget.SetFieldValue(i, nmeaOptions[i].SelectedOption, true);


                DataWidget.SetFieldValue(9, nmeaOptions[9].SelectedOption, false);
            }

            // Drawn in order menu, data widget, popup, notification, so the notification ends up
            // on top.
            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            notificationWidget.Draw();

            OffScreen.Instance.DrawImage(e);
        }


        protected override void MenuKeyDown(Object sender, KeyEventArgs e)
        {
            // Casting through byte keeps only the low 8 bits of the key code before mapping it to
            // KEY.
            KEY key = (KEY)(byte)(int)e.KeyCode;

            // While the notification is showing, arrow keys are swallowed but OK still passes
            // through to dismiss it.
            if (notificationWidget.Visible)
            {
                switch (key)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT: return;
                }
            }

            // If the UKOOA or baud rates is being changed just eat keypresses until the command has completed
            if (messagesUpdating)
            {
                switch (key)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                    case KEY.LEFT:
                    case KEY.RIGHT:
                    // OK and HOME are also dropped here, so the menu can be neither confirmed nor
                    // left while the update is pending.
                    case KEY.OK:
                    case KEY.HOME:
                        return;
                }
            }

            // Any key not dropped above goes to the base menu handling.
            base.MenuKeyDown(sender, e);
        }


        /// <summary>
        /// With Apply selected, this either shows the baud rate warning or writes the subscription;
        /// otherwise it opens the On/Off popup for the selected field.
        /// </summary>
        void FieldSelected(object sender, EventArgs e)
        {
            if (DataWidget.ApplyButton.Selected)
            {
                try
                {
                    // More than four sentences enabled raises a baud rate warning first; pressing
                    // Apply again with the warning shown goes ahead.
                    if (NumSelectedMessages() > 4 && !notificationWidget.Visible)
                    {
                        UpdateNotificationWidget(LocaleGetString("ExcessiveSelections"), LocaleGetString("CheckBaudRates"));
                        return;
                    }
                    else
                    {
                        notificationWidget.Visible = false;
                    }

                    // UpdateSubscription returns true, so this sets the Updating state and
                    // disables Apply.
                    messagesUpdating = UpdateSubscription();

                    DataWidget.ApplyButton.Enabled = !messagesUpdating;

                    // There is no device confirmation here; the Updating state is cleared by a
                    // fixed 2000 ms timer.
                    IXMETRA.Timer.UI.AddWait(2000, CommandCompleted);
                    
                    CheckCommandWaiting();
                }
                catch
                {
                    
                }
            }
            else
            {
                // The selected field index is also the index into nmeaOptions, because the lists
                // were built per field in the same order.
                FieldOptions options = nmeaOptions[DataWidget.SelectedFieldIndex];

                PopupWidget.SetFieldOptions(options);
                options.StartEdit();

                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;

                // Apply is enabled as soon as a field is opened for editing.
                DataWidget.ApplyButton.Enabled = true;
            }

            Invalidate();
        }


        /// <summary>
        /// Matches field names ignoring surrounding spaces and returns -1 when none matches.
        /// </summary>
        int FindWidgetIndex(string value)
        {
            // The first field whose trimmed name equals the trimmed value wins; for example, " GGA
            // " matches field 0.
            string fieldName = "";
            int fieldIndex = -1;

            for (int i = 0; i < DataWidget.FieldCount; ++i)
            {
                fieldName = DataWidget.GetFieldName(i);

                if (value.Trim() == fieldName.Trim())
                {
                    fieldIndex = i;
                    break;
                }
            }

            return fieldIndex;
        }

        uint NumSelectedMessages()
        {
            // Counts every field whose option index is 0 (On); for example, GGA, RMC and UKOOA On
            // gives 3.
            uint msgCount = 0;

            foreach (FieldOptions option in nmeaOptions)
            {
                if (option.SelectedIndex == 0)
                    ++msgCount;
            }

            return msgCount;
        }


        /// <summary>
        /// Called by the 2000 ms UI timer: clears the Updating state, resets the data widget,
        /// repaints at once with Refresh and then queues another paint.
        /// </summary>
        void CommandCompleted(object sender, EventArgs e)
        {
            messagesUpdating = false;

            DataWidget.Reset();
            Refresh();
            base.Invalidate();
        }


        bool ConfigsAreTheSame(Proxies.ISubscriber oldSettings, Proxies.ISubscriber newSettings)
        {
            // Compares references only, so two separate subscribers with the same types give
            // false.
            if ((object)oldSettings == (object)newSettings)
                return true;

            return false;
        }


        /// <summary>
        /// Each On option's list position is cast to NMEAType, so field order must follow the enum
        /// order.
        /// </summary>
        bool UpdateSubscription()
        {
            // Example: options On, Off, On and the rest Off give types with values 0 and 2.
            Proxies.Subscriber sub = new Proxies.Subscriber();

            foreach(FieldOptions option in nmeaOptions)
            {
                if (option.SelectedOption == "On")
                    sub.types.Add((Proxies.NMEAType)nmeaOptions.IndexOf(option));
            }

            nmeaSub.UpdateSubscription(sub);

            // Both flags are taken from nmeaSub after the update, not from the new subscriber
            // object.
            ukoaaMode = nmeaSub.types.Contains((Proxies.NMEAType)Enum.Parse(typeof(Proxies.NMEAType), "UKOOA", true));

            if (nmeaSub.types.Exists(x => 
                                     x == Proxies.NMEAType.GGA || 
                                     x == Proxies.NMEAType.GGA || 
                                     x == Proxies.NMEAType.GLL ||
                                     x == Proxies.NMEAType.VTG ||
                                     x == Proxies.NMEAType.ZDA ||
                                     x == Proxies.NMEAType.GST ||
                                     x == Proxies.NMEAType.GSA ||
                                     x == Proxies.NMEAType.GSV ||
                                     x == Proxies.NMEAType.GRS ||
                                     x == Proxies.NMEAType.RMC ||
                                     x == Proxies.NMEAType.HDT))
            {
                nmeaMode = true;
            }
            else
            {
                nmeaMode = false;
            }
            // Returns true on every path through this method.
            return true;
        }


        bool DataChanged()
        {
            // Returns true whatever the field state, so OnPaint enables Apply whenever no update
            // is pending.
            return true;
        }


        void UpdateNotificationWidget(string message1, string message2)
        {
            // Shows four rows: the two given lines, a blank line and the localized "PressTick"
            // prompt.
            notificationWidget.SetMessage(new string[]{message1, message2, "", LocaleGetString("PressTick")});
            notificationWidget.Visible = true;
            Invalidate();
        }
    }
}
