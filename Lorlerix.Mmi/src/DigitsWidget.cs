/*
 * Provides a popup editor that shows a string with one character per button and lets the user step
 * hexadecimal digits up or down, move between them, and then commit or cancel. SetField builds the
 * buttons in reverse order, so index 0 is the rightmost character, and UpdateButtonLayout places
 * them leftward from the parent's right edge. BuildNewValue rebuilds the string in its normal
 * order. A key press in DigitsWidgetKeyDown changes a digit only after the optional validation
 * callbacks accept the candidate string, and isValid then picks normal or error colors on the next
 * Draw. Showing the popup mutes and blurs the global palette, and closing it restores the day or
 * night palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    public class DigitsWidget : BaseWidget
    {
        /// <summary>
        /// Callbacks of this type receive the whole candidate string in normal left-to-right order
        /// and return whether it is acceptable.
        /// </summary>
        public delegate bool InputValidationDelegate(string newValue);

        #region Private Members
        private bool disposed = false;

        // Limits on the hexadecimal digits that can be used
        private int minDigitValue = 0;
        /// <summary>
        /// The upper bound is inclusive and may be 16, one past the largest hex digit; the UP key
        /// also wraps any value above 0xF.
        /// </summary>
        private int maxDigitValue = 16;

        // List of MmiButtons that form the collection of digits
        private List<MmiButton> buttons = null;

        // The currently selected digit
        private int selected = -1;

        // The digit that is initially selected from the passed value
        private int initiallySelected = -1;

        // The size of the popup
        private Size parentSize;

        // The location on screen of the popup
        private Point parentLocation;

        // Visibility of the popup
        private bool visible = false;

        // true if the parent layout requires regeneration
        private bool dirty = true;

        // Which row the DigitsWidget widget is drawn over
        private int screenIndex;

        // The current value of the field
        private string field;

        // Whether the field is valid from user point of view
        private bool isValid = true;

        // Whether the field is valid from a bounds point of view
        private bool isValidBounds = true;
      
        // Whether Decimal Restriction is in place, only used for Digits Widget for 
        // this version of MMI
        private bool decimalRestriction;

        // Input validation callback
        private InputValidationDelegate validateInput;

        /// <summary>
        /// Optional. When it is set, only its result decides whether an UP or DOWN step is written
        /// into the digit, while ValidateInput alone drives the error colors and whether OK may
        /// close.
        /// </summary>
        private InputValidationDelegate validateInputBounds;

        /// <summary>
        /// Both delegates are created once in the constructor, so Draw can hand the same objects to
        /// every button.
        /// </summary>
        private GetColorDelegate errorTextColorDelegate;
        private GetColorDelegate errorBackgroundColorDelegate;
        #endregion

        #region Public Properties
      
        /// <summary>
        /// Returns the current value of the field
        /// </summary>
        public string Value
        {
            get { return field; }
        }

        /// <summary>
        /// Gets/set the decimal restriction flag
        /// </summary>
        public bool DecimalRestriction
        {
            get { return decimalRestriction; }
            set { decimalRestriction = value; }
        }

        public InputValidationDelegate ValidateInput
        {
            get { return validateInput; }
            set { validateInput = value; }
        }

        /// <summary>
        /// Input bounds validation callback
        /// </summary>
        public InputValidationDelegate ValidateInputBounds
        {
            get { return validateInputBounds; }
            set { validateInputBounds = value; }
        }

        public bool Visible
        {
          get
          {
            return visible;
          }
          set
          {
            visible = value;

            // Force redrawing the layout
            dirty = true;
            // Any change of visibility forces a full redraw, because the palette of the whole
            // screen changes with it.
            OffScreen.Instance.RedrawAll = true;

            if (value)
            {
              // Set to mute, to gray out the bckground of everything
              Style.Instance.Palette = Style.ColorPalette.Mute;
              Style.Instance.Blur = true;
            }
            else
            {
              // Hiding restores whichever palette matches the current day or night mode;
              // DigitsWidgetKeyDown repeats the same steps when OK or BACK closes the popup.
              if (Style.Instance.Day)
              {
                Style.Instance.Palette = Style.ColorPalette.Day;
              }
              else
              {
                Style.Instance.Palette = Style.ColorPalette.Night;
              }

              Style.Instance.Blur = false;
            }
          }
        }

        public int MaxDigitValue
        {
            get { return maxDigitValue; }
            set
            {
                // Keeps the range 1..16 and pushes MinDigitValue below the new maximum. With a
                // minimum of 5, setting 3 first sets the minimum to 2 and then the maximum to 3.
                if (value < 1 || value > 16)
                {
                    throw new ArgumentOutOfRangeException("value", "MaxDigitValue");
                }

                if (value <= minDigitValue)
                {
                    MinDigitValue = value - 1;
                }

                maxDigitValue = value;
            }
        }

        public int MinDigitValue
        {
            get { return minDigitValue; }
            set
            {
                // Mirrors MaxDigitValue: setting 9 while the maximum is 9 first raises the maximum
                // to 10. The two setters call each other at most once, because the pushed value
                // already passes the other setter's check.
                if (value < 0 || value > 15)
                {
                    throw new ArgumentOutOfRangeException("value", "MinDigitValue");
                }

                if (value >= maxDigitValue)
                {
                    MaxDigitValue = value + 1;
                }

                minDigitValue = value;
            }
        }

        public int InitiallySelected
        {
            get { return initiallySelected; }
            set
            {
                // Out-of-range values fall back to 0, the rightmost character; SetField clamps
                // again against the actual field length.
                if (value < 0 || value > 15)
                {
                    initiallySelected = 0;
                    return;
                }

                initiallySelected = value;
            }
        }

        public int ScreenIndex
        {
            get { return screenIndex; }
            set
            {
                screenIndex = value;

                // The layout depends on ScreenIndex, ParentSize and ParentLocation together, so
                // each setter recomputes it. Before SetField has built buttons, the recomputation
                // returns at once.
                UpdateButtonLayout();
            }
        }

        public Size ParentSize
        {
            get { return parentSize; }
            set
            {
                parentSize = value;

                UpdateButtonLayout();
            }
        }

        public Point ParentLocation
        {
            get { return parentLocation; }
            set
            {
                parentLocation = value;

                UpdateButtonLayout();
            }
        }

        #region Color Delegate Properties

        private GetColorDelegate ErrorTextColorDelegate
        {
            get { return errorTextColorDelegate; }
        }

        private GetColorDelegate ErrorBackgroundColorDelegate
        {
            get { return errorBackgroundColorDelegate; }
        }

        #endregion

        #endregion

        #region Constructor / Destructor
        public DigitsWidget()
        {
            ValidateInput = null;
            ValidateInputBounds = null;

            // Create color delegates for error formatting
            errorTextColorDelegate = new GetColorDelegate(GetErrorTextColor);
            errorBackgroundColorDelegate = new GetColorDelegate(GetErrorBackgroundColor);

            decimalRestriction = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the field and creates and updates the buttons to use to render it.
        /// </summary>
        /// <param name="field">The new field</param>
        public void SetField(string field)
        {
            // The value is stored even when it is null or empty; in that case no buttons are built
            // and any earlier buttons are left as they were.
            this.field = field;

            // The validation flags described the previous field, so they start over as valid.
            isValid = isValidBounds = true;

            if (String.IsNullOrEmpty(this.field))
            {
                return ;
            }

            // An unset or stale index falls back to Length - 1, which is the leftmost character
            // because the buttons are built in reverse.
            if (initiallySelected < 0 || initiallySelected >= this.field.Length)
            {
                initiallySelected = this.field.Length - 1;
            }

            // Create new butons based on the length of the data
            buttons = new List<MmiButton>();

            for (int j = 0; j < this.field.Length; j++)
            {
                buttons.Add( new MmiButton());
                buttons[j].FontSize = Style.Instance.SmallFontSize;
                // Reverse order: for "1A3", buttons[0] holds "3", buttons[1] holds "A" and
                // buttons[2] holds "1".
                buttons[j].Text = this.field[this.field.Length - j - 1].ToString();
                buttons[j].BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                buttons[j].TextColor = Style.Instance.PopupTextColorDelegate;
                buttons[j].BorderColor = Style.Instance.PopupSelectBorderColorDelegate;
                buttons[j].TextAlign = MmiButton.Align.Centre;
                buttons[j].BlurEnabled = false;
            }
            
            selected = initiallySelected;
            // If the starting character is not a hex digit, such as a separator, the selection
            // moves leftward to the next character that parses.
            try
            {
                // If convert fails, then character is not an editable hex digit
                Convert.ToInt32(buttons[selected].Text, 16);
            }
            catch
            {
                MoveToNextEditableDigit(1);
            }
            buttons[selected].Selected = true;

            UpdateButtonLayout();
        }
        #endregion

        #region Drawing Methods

        public void Draw()
        {
            if (!visible)
            {
                return;
            }

            // Border and colors are refreshed only after a change, but the buttons are drawn on
            // every call.
            if (dirty)
            {
                DrawWidgetBorder();
            }

            // Render buttons
            if (buttons != null)
            {
                foreach (MmiButton button in buttons)
                {
                    if (dirty)
                    {
                        button.Dirty = true;
                        button.BorderColor = Style.Instance.PopupSelectBorderColorDelegate;

                        // isValid, not isValidBounds, chooses between normal and error colors.
                        if (isValid)
                        {
                            button.BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                            button.TextColor = Style.Instance.PopupTextColorDelegate;
                        }
                        else
                        {
                            button.BackgroundColor = ErrorBackgroundColorDelegate;
                            button.TextColor = ErrorTextColorDelegate;
                        }
                    }
                    button.Draw();
                }
            }

            // Cleared only after every button has taken the dirty state, so the next call draws
            // without resetting colors.
            dirty = false;
        }

        #endregion

        #region Input Methods
        public bool DigitsWidgetKeyDown(KEY keyCode)
        {
            bool handled = true;
            int value;

            switch (keyCode)
            {
                case KEY.UP:
                    value = Convert.ToInt32(buttons[selected].Text, 16);
                    // With the decimal restriction on, the rightmost digit steps by five within
                    // 0..9 in both directions, so 3 becomes 8 and 8 becomes 3.
                    if (decimalRestriction && selected == 0)
                    {
                        value = (value + 5) % 10;
                    }
                    else
                    {
                        value++;
                    }

                    // Wraps past the top to minDigitValue. With a maximum of 9, UP on 9 gives 10,
                    // which exceeds the maximum and becomes the minimum.
                    if (value > maxDigitValue || value > 0xF)
                    {
                        value = minDigitValue;
                    }

                    // The candidate string is checked first, and the digit text changes only when
                    // the bounds check passes.
                    ValidateNewInput(value);
                    
                    if (isValidBounds)
                    {
                        buttons[selected].Text = value.ToString("X");
                    }

                    // Re-validates the string actually shown, so after a rejected step the flags
                    // describe the unchanged value rather than the rejected one.
                    ValidateOldInput(BuildNewValue());
                    dirty = true;
                    break;

                case KEY.DOWN:
                    value = Convert.ToInt32(buttons[selected].Text, 16);

                    if (decimalRestriction && selected == 0)
                    {
                        value = (value + 5) % 10;
                    }
                    else
                    {
                        value--;
                    }

                    // Wraps below the bottom to maxDigitValue. With a range of 0..9, DOWN on 0
                    // gives -1, which becomes 9.
                    if (value < minDigitValue)
                    {
                        value = maxDigitValue;
                    }

                    ValidateNewInput(value);

                    if (isValidBounds)
                    {
                        buttons[selected].Text = value.ToString("X");
                    }

                    ValidateOldInput(BuildNewValue());
                    dirty = true;
                    break;

                case KEY.LEFT:
                    buttons[selected].Selected = false;

                    // The index grows leftward on screen because the buttons are stored rightmost
                    // first, so LEFT uses +1 and RIGHT uses -1.
                    MoveToNextEditableDigit(1);

                    buttons[selected].Selected = true;

                    dirty = true;
                    break;

                case KEY.RIGHT:
                    buttons[selected].Selected = false;

                    MoveToNextEditableDigit(-1);

                    buttons[selected].Selected = true;

                    dirty = true;
                    break;

                case KEY.OK:
                case KEY.BACK:
                    // OK on an invalid value keeps the popup open and only marks it for redraw,
                    // while BACK closes regardless of validity.
                    if (keyCode == KEY.OK && !isValid)
                    {
                        dirty = true;
                    }
                    else
                    {
                        if (keyCode == KEY.OK)
                        {
                            // Update value from buttons
                            if (buttons != null)
                            {
                                // Only OK copies the edited digits into field; BACK leaves the
                                // previous value in place.
                                field = BuildNewValue();
                            }
                        }

                        OffScreen.Instance.RedrawAll = true;
                        // Sets the backing field directly rather than going through Visible, so
                        // the palette restore below repeats what that setter would have done.
                        visible = false;
                        dirty = true;

                        if (Style.Instance.Day)
                        {
                            Style.Instance.Palette = Style.ColorPalette.Day;
                        }
                        else
                        {
                            Style.Instance.Palette = Style.ColorPalette.Night;
                        }

                        Style.Instance.Blur = false;

                        // Reset valid flag as field is about to be destroyed
                        isValid = isValidBounds = true;
                    }
                        
                    break;

                default:
                    handled = false;
                    break;
            }

            return handled;
        }
        #endregion

        #region IDispose Methods
        protected override void Dispose(bool disposing)
        {
            // The flag makes sure the buttons are disposed only once, even if Dispose runs again;
            // the base Dispose is still called every time.
            if (!disposed)
            {
                if (disposing)
                {
                    if (buttons != null)
                    {
                        foreach (MmiButton button in buttons)
                        {
                            button.Dispose();
                        }

                        buttons.Clear();
                        buttons = null;
                    }
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Private Methods
      
        /// <summary>
        /// Draw the main boarder of the widget
        /// </summary>
        private void DrawWidgetBorder()
        {
        }

        private void UpdateButtonLayout()
        {
            // Calculate new button layout
            if (buttons == null)
            {
                return;
            }

            // Starts at the right end of the parent and steps left by each button's width. With
            // the parent at X 10 and width 200, two 20-pixel buttons land at X 190 and 170, and
            // Width becomes 40.
            Point location = this.parentLocation;
            location.X += this.parentSize.Width;          // Right end of field

            // Moves down one field height for each row above the one the popup covers.
            location.Y += screenIndex * Field.Height;     // As this is over parent popup 

            this.Width = 0;

            for (int j = 0; j < buttons.Count; j++)
            {
                location.X -= buttons[j].Width;

                buttons[j].Location = location;
                this.Width += buttons[j].Width;
            }
        }

        /// <summary>
        /// Builds the candidate by putting the new value at the selected index and prepending each
        /// character, so the result reads left to right like the field. Without ValidateInput
        /// nothing is checked, and the flags keep their last values.
        /// </summary>
        private void ValidateNewInput(int value)
        {
            if (ValidateInput == null)
            {
                return;
            }

            string newValue = "";

            for (int j = 0; j < buttons.Count; j++)
            {
                if (j == selected)
                {
                    newValue = value.ToString("X") + newValue;
                }
                else
                {
                    newValue = buttons[j].Text + newValue;
                }
            }

            isValid = ValidateInput(newValue);

            if (ValidateInputBounds != null)
            {
                isValidBounds = ValidateInputBounds(newValue);
            }
            else
            {
                // With no bounds callback, the general result also decides whether the step is
                // applied.
                isValidBounds = isValid;
            }


            // Mark the widget dirty, to force redraw
            dirty = true;
            // Redraws at once, so the updated colors show immediately.
            Draw();
        }

        private void ValidateOldInput(string testValue)
        {
            if (ValidateInput == null)
            {
                return;
            }

            isValid = ValidateInput(testValue);

            if (ValidateInputBounds != null)
            {
                isValidBounds = ValidateInputBounds(testValue);
            }
            else
            {
                isValidBounds = isValid;
            }


            // Mark the widget dirty, to force redraw
            dirty = true;
            Draw();
        }

        /// <summary>
        /// Prepending each button's text undoes the reverse storage: buttons holding "3", "A" and
        /// "1" give "1A3".
        /// </summary>
        private string BuildNewValue()
        {
            string value = string.Empty;

            foreach (MmiButton button in buttons)
            {
                value = button.Text + value;
            }

            return value;
        }

        /// <summary>
        /// Steps by increment and wraps around until a character parses as hex or the search
        /// returns to its start, where it stops. An index that runs past either end also throws
        /// inside the try and is caught, and the bounds check then wraps it. For example, with
        /// three buttons, +1 from index 2 reaches 3, then 4, then wraps to 0.
        /// </summary>
        private void MoveToNextEditableDigit(int increment)
        {
            int prevSelection = selected;

            selected += increment;

            while (prevSelection != selected)
            {
                try
                {
                    // If convert fails, then character is not an editable hex digit
                    Convert.ToInt32(buttons[selected].Text, 16);
                    break;
                }
                catch
                {
                }

                selected += increment;

                if (selected < 0)
                {
                    selected = buttons.Count - 1;
                }
                else if (selected >= buttons.Count)
                {
                    selected = 0;
                }
            }
        }

        #region Color Delegates
        /// <summary>
        /// Fixed colors, independent of the day or night palette, used for every button while the
        /// value is invalid.
        /// </summary>
        public Color GetErrorTextColor()
        {
            return Color.White;
        }

        public Color GetErrorBackgroundColor()
        {
            return Color.FromArgb(255, 4, 4);
        }
        #endregion

        #endregion

    }
}
