/*
 * A settings page for two display values, day or night colours and the backlight dimmer delay. The
 * constructor loads the stored settings into an option list for the popup and into the digits
 * editor. Each paint copies those editors' values into the data widget and enables Apply only
 * while they differ from the stored settings. FieldSelected opens the editor for the chosen field,
 * or on Apply stores both values and applies them to the live style and backlight.
 */
using System;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings
{
    /// <summary>
    /// The display settings the Home menu applies at start: day or night colours and the backlight
    /// dimmer delay. Apply sets them at once and keeps them in the settings.
    /// </summary>
    public class MiscellaneousMenu : DataMenu
    {
        /// <summary>
        /// These indexes must match the order of the names given to SetFieldNames.
        /// </summary>
        private const int cStyleField = 0;
        private const int cDimmerField = 1;

        private FieldOptions styleOptions;

        public MiscellaneousMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Settings.Miscellaneous.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            styleOptions = new FieldOptions(new string[] { LocaleGetString("Day"), LocaleGetString("Night") });
            // Option 0 is Day and option 1 is Night, so a stored DayStyle of true selects 0.
            styleOptions.SelectedIndex = Configuration.Settings.Instance.DayStyle ? 0 : 1;

            DataWidget.SetFieldNames(new string[] { LocaleGetString("Display"), LocaleGetString("DimmerDelay") });
            DataWidget.ApplyButton.Enabled = false;
            DataWidget.Modifiable = true;
            DataWidget.FieldSelected += FieldSelected;

            PopupWidget.ParentSize = DataWidget.PageSize;
            PopupWidget.ParentLocation = DataWidget.PageLocation;

            DigitsWidget.ParentSize = DataWidget.PageSize;
            DigitsWidget.ParentLocation = DataWidget.PageLocation;
            DigitsWidget.MinDigitValue = 0;
            DigitsWidget.MaxDigitValue = 9;
            DigitsWidget.SetField(Configuration.Settings.Instance.DimmerDelay);
        }

        public override void CloseMenu()
        {
            // Unhooked so selections made after the menu closes no longer reach this handler.
            DataWidget.FieldSelected -= FieldSelected;
            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Rechecked on every paint, so Apply turns on or off as soon as an edit matches or
            // differs from the stored settings.
            DataWidget.ApplyButton.Enabled = DataChanged();
            DataWidget.ApplyButton.Dirty = true;

            DataWidget.SetFieldValue(cStyleField, styleOptions.SelectedOption, true);
            DataWidget.SetFieldValue(cDimmerField, DigitsWidget.Value, true);

            DrawMenu();
            DataWidget.Draw();
            PopupWidget.Draw();
            DigitsWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        private void FieldSelected(object sender, EventArgs e)
        {
            if (DataWidget.ApplyButton.Selected)
            {
                if (DataChanged())
                {
                    bool day = styleOptions.SelectedIndex == 0;
                    Configuration.Settings.Instance.DayStyle = day;
                    Style.Instance.Day = day;

                    Configuration.Settings.Instance.DimmerDelay = DigitsWidget.Value;
                    Lorlerix.Mmi.Backlight.Backlight.Instance.DimmerDelay = DigitsWidget.Value;

                    // The colour change affects the whole screen, so a full redraw is requested.
                    OffScreen.Instance.RedrawAll = true;
                }
            }
            else if (DataWidget.SelectedFieldIndex == cStyleField)
            {
                styleOptions.StartEdit();
                PopupWidget.SetFieldOptions(styleOptions);
                PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                PopupWidget.Visible = true;
            }
            else if (DataWidget.SelectedFieldIndex == cDimmerField)
            {
                // The editor starts from the field's shown text, so an edit that has not been
                // applied yet is kept.
                DigitsWidget.SetField(DataWidget.SelectedField.Value.Text);
                DigitsWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                DigitsWidget.Visible = true;
            }
        }

        private bool DataChanged()
        {
            // Example: DayStyle is true and Night is selected, so (1 == 0) is false, which differs
            // from true, and the result is true.
            return (styleOptions.SelectedIndex == 0) != Configuration.Settings.Instance.DayStyle
                || DigitsWidget.Value != Configuration.Settings.Instance.DimmerDelay;
        }
    }
}
