using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IXMETRA;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Gnss.Config;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Popup that edits a heading offset one digit at a time. Buttons are held least significant
    /// character first, so index 0 is the last hundredths digit and the sign button is always last.
    /// </summary>
    public class HeadingOffsetWidget : BaseWidget
    {
        private bool disposed = false;
        private bool dirty = true;
        private List<MmiButton> buttons;
        
        /// <summary>
        /// Only the adapter's HeadingOffset is read or written.
        /// </summary>
        private Degree headingOffset;
        private Gnss.Config.HeadingAdapter adapter;

        //Index that keeps track of if heading or pitch is being modified
        private int index;

        /// <summary>
        /// Only HEADING builds digits from the adapter; any other index starts from "000.00" and is
        /// never written back on OK.
        /// </summary>
        private const int HEADING = 0;
        private const int PITCH = 1;

        //Defines the value of the most and least significant digit value for each section
        private const int MaxDigitValue = 9;
        private const int MinDigitValue = 0;

        //Define defaults for the value of the integer and decimal parts
        private const int MaxIntPartValue = 180;
        private const int MaxDecPartValue = 99;
        /// <summary>
        /// Used as the lower bound for both the integer and decimal parts, so a part is never
        /// rejected for being too small once leading zeros are trimmed.
        /// </summary>
        private const int MinPartValue = -180;

        //Defines a list that allows changing/adding in the future to different number of parts
        //MaxIntPartValue controls the maximum value the integer part may be changed to
        private int[] minIntParts = new int[2];
        /// <summary>
        /// Entry [0] bounds the integer part and entry [1] the decimal part in ValidateOffset, so
        /// both need values even though they are named "int".
        /// </summary>
        private int[] maxIntParts = new int[2];

        //Defines a list that allows changing/adding in the future to different number of parts
        //MaxDecPartValue controls the maximum value the decimal part may be changed to
        private int[] minDecParts = new int[1];
        /// <summary>
        /// Not read by ValidateOffset, which checks the decimal part against maxIntParts[1]
        /// instead.
        /// </summary>
        private int[] maxDecParts = new int[1];

        //Defines the index of which button object is visible
        private int selected;

        private int screenIndex;
        private Size parentSize;
        private Point parentLocation;

        private bool visible;

        /*
         * Data validity parameter and variable
         */
        //Internal variable that sets and possibly clears for error indication.
        private bool isValid = true;

        private GetColorDelegate errorTextColorDelegate;
        private GetColorDelegate errorBackgroundColorDelegate;

        private GetColorDelegate ErrorTextColorDelegate
        {
            get { return this.errorTextColorDelegate; }
        }

        private GetColorDelegate ErrorBackgroundColorDelegate
        {
            get { return this.errorBackgroundColorDelegate; }
        }

        #region Constructors
        public HeadingOffsetWidget()
        {
            errorTextColorDelegate = GetErrorTextColor;
            errorBackgroundColorDelegate = GetErrorBackgroundColor;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Showing the widget mutes and blurs the rest of the screen; hiding it restores the day or
        /// night palette but leaves Blur as it was.
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }
            set
            {
                           
                this.visible = value;
                this.dirty = true;
                OffScreen.Instance.RedrawAll = true;
                
                if (value == true)
                {
                    Style.Instance.Palette = Style.ColorPalette.Mute;
                    Style.Instance.Blur = true;
                }
                else
                {
                    if (Style.Instance.Day == true)
                    {
                        Style.Instance.Palette = Style.ColorPalette.Day;
                    }
                    else
                    {
                        Style.Instance.Palette = Style.ColorPalette.Night;
                    }
                }
            }
        }

        public int ScreenIndex
        {
            get { return this.screenIndex; }
            set
            {
                this.screenIndex = value;
                this.UpdateButtonLayout();
            }
        }

        public Size ParentSize
        {
            get { return this.parentSize; }
            set
            {
                this.parentSize = value;
                this.UpdateButtonLayout();
            }
        }

        public Point ParentLocation
        {
            get { return this.parentLocation; }
            set
            {
                this.parentLocation = value;
                this.UpdateButtonLayout();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Rebuilds the button list from the adapter's current offset. Must be called before Draw
        /// or any key handling, which index into the buttons without a null check.
        /// </summary>
        public void SetHdgOffset(HeadingAdapter adapter, int index)
        {
            this.adapter = adapter;
            this.index = index;

            //Default values that can be changed by the program as necessary
            for (int i = 0; i < 2; i++)
            {
                maxIntParts[i] = MaxIntPartValue;
                minIntParts[i] = MinPartValue;
            }
            for (int i = 0; i < 1; i++)
            {
                maxDecParts[i] = MaxDecPartValue;
                minDecParts[i] = MinPartValue;
            }
            #region Set Address Parts
        
            //-----ORIENTATION-----//
            //Get heading offset from Heading Adapter
            Degree hdgoffset = this.adapter.HeadingOffset;
            // Stores the offset as a magnitude with a separate sign flag, so a negative value in
            // the adapter is replaced by its absolute value as a side effect of opening the
            // widget.
            if (hdgoffset.Value < 0)
            {
                this.adapter.HeadingOffset *= -1;
                adapter.HeadingIsNegative = true;
            }
            else
            {
                adapter.HeadingIsNegative = false;
            }

            //Round heading offset off to 2 digit percision
            double hdgOffsetNew = (Convert.ToDouble(String.Format("{0:f2}", this.adapter.HeadingOffset.Value)));
            //Set Heading Offset to a string
            string offset;
            
            switch (this.index)
            {
            case (HEADING):
                offset = hdgOffsetNew.ToString();
                break;
            default:
                offset = string.Empty;
                break;
            }
            //Default if unable to read from string
            if (string.IsNullOrEmpty(offset))
                offset = "000.00";
            // ExpandAddress needs a "." because it reads parts[1]; a whole number such as 45
            // becomes "45.00".
            if (!offset.Contains("."))
                offset += ".00";
            // Pads to three integer and two decimal digits, e.g. "5.1" becomes "005.10", giving
            // six characters and so six buttons plus the sign.
            string offsetBuffer = ExpandAddress(offset);

            this.buttons = new List<MmiButton>();

            //Code to create the +/- button for heading and pitch offset rotations
	        MmiButton btm = new MmiButton();
            btm.FontSize = Style.Instance.SmallFontSize;
	        btm.BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
	        btm.TextColor = Style.Instance.PopupTextColorDelegate;
	        btm.BorderColor = Style.Instance.PopupSelectBorderColorDelegate;
	        btm.TextAlign = MmiButton.Align.Centre;
	        btm.BlurEnabled = false;
            if (this.adapter.HeadingIsNegative == true)
                btm.Text = "-";
            else
                btm.Text = "+";   

            #region Export

            //-----EXPORT-----//

            //Build the array of buttons
            for (int i = 0; i < offsetBuffer.Length; i++)
            {
                this.buttons.Add(new MmiButton());
                this.buttons[i].FontSize = Style.Instance.SmallFontSize;

                //Append the buffer
                this.buttons[i].Text = offsetBuffer[offsetBuffer.Length - i - 1].ToString();

                // The decimal point gets half the width so the digits sit close around it.
                if (buttons[i].Text == ".")
                {
                    this.buttons[i].TextMarginWidth = 0;
                    this.buttons[i].Width = buttons[i].Width / 2;
                }

                this.buttons[i].BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
		        this.buttons[i].TextColor = Style.Instance.PopupTextColorDelegate;
		        this.buttons[i].BorderColor = Style.Instance.PopupSelectBorderColorDelegate;
		        this.buttons[i].TextAlign = MmiButton.Align.Centre;
		        this.buttons[i].BlurEnabled = false;
            }

            //Add the button to the end of the layout
            this.buttons.Add(btm);

            //Set the final button as being selected
            this.selected = (this.buttons.Count) - 1;
            this.buttons[this.selected].Selected = true;

            this.UpdateButtonLayout();
            #endregion Export
            #endregion Set Address Parts
        
        }

        /// <summary>
        /// partIndex is 1-based, so 1 sets the integer part bound and 2 the decimal part bound.
        /// </summary>
        public void SetMinPart(int partIndex, int minValue)
        {
            this.minIntParts[partIndex - 1] = minValue;
        }
        public void SetMaxPart(int partIndex, int maxValue)
        {
            this.maxIntParts[partIndex - 1] = maxValue;
        }

        public void Draw()
        {
            if (this.visible == false)
            {
                return;
            }

            if (this.dirty == true)
            {
                this.DrawWidgetBorder();
            }

            if (buttons != null)
            {
                foreach (MmiButton button in buttons)
                {
                    if (this.dirty == true)
                    {
                        button.Dirty = true;
                        button.BorderColor = Style.Instance.PopupSelectBorderColorDelegate;

                        if (this.isValid == true)
                        {
                            button.BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                            button.TextColor = Style.Instance.PopupTextColorDelegate;
                        }
                        else
                        {
                            button.BackgroundColor = this.GetErrorBackgroundColor;
                            button.TextColor = this.GetErrorTextColor;
                        }
                    }

                    button.Draw();
                }
            }

            // Cleared after drawing so colours are reset only on the pass after a change.
            this.dirty = false;
        }

        public void HeadingOffsetWidgetKeyDown(KEY keyCode)
        {
            switch (keyCode)
            {
                //Process key up
                case KEY.UP:
                    try
                    {
                        // The sign and "." fail to convert and land in the catch. Only the sign
                        // toggles there; "." is skipped by the LEFT and RIGHT handling so it is
                        // not normally selected.
                        int value = Convert.ToInt32(buttons[selected].Text);
                        value = value + 1;
                        if (value > MaxDigitValue)
                            value = MinDigitValue;
                        buttons[selected].Text = (value).ToString();
                        this.dirty = true;
                    }
                    catch //Since "." is part of the max button array, it cannot convert to 0, and so gets stuck up here
                    {
                        try { if (buttons[selected].Text == "+") { buttons[selected].Text = "-"; this.adapter.HeadingIsNegative = true; } else { buttons[selected].Text = "+"; this.adapter.HeadingIsNegative = false; } } catch { } 
                    }
                    // Validity is rechecked after every change, so an out-of-range value turns
                    // every button to the error colours on the next draw.
                    isValid = this.ValidateOffset(this.BuildNewValue());
                    break;

                //Process key down
                case KEY.DOWN:
                    try
                    {
                        int value = Convert.ToInt32(buttons[selected].Text);
                        value = value - 1;
                        if (value < MinDigitValue)
                            value = MaxDigitValue;
                        buttons[selected].Text = (value).ToString();
                    }
                    catch
                    {
                        if (buttons[selected].Text == "+") { buttons[selected].Text = "-"; this.adapter.HeadingIsNegative = true; } else { buttons[selected].Text = "+"; this.adapter.HeadingIsNegative = false; }
                    }
                    dirty = true;
                    isValid = this.ValidateOffset(this.BuildNewValue());
                    break;

                //Process key left
                case KEY.LEFT:
                    this.buttons[this.selected].Selected = false;
                    // LEFT moves toward higher indices because the buttons are stored rightmost
                    // first; it wraps from the sign button to the last digit.
                    this.selected++;
                    if (this.selected == this.buttons.Count)
                        this.selected = 0;
                    // Steps over the decimal point. The point is never at either end, so one extra
                    // step cannot run past the list.
                    if (this.buttons[this.selected].Text == ".")
                    {
                        this.selected++;
                    }
                    this.buttons[selected].Selected = true;
                    break;

                //Process key right
                case KEY.RIGHT:
                    this.buttons[this.selected].Selected = false;
                    this.selected--;
                    if (this.selected < 0)
                        this.selected = this.buttons.Count - 1;
                    if (this.buttons[this.selected].Text == ".")
                    {
                        this.selected--;
                    }
                    this.buttons[selected].Selected = true;
                    break;

                //Process key ok
                case KEY.OK:
                case KEY.BACK:
                    // OK with an invalid value does nothing, so the widget stays open showing the
                    // error. BACK always closes and discards the edit.
                    if (keyCode == KEY.OK && !this.isValid)
                    {
                        //Do not set heading offset and don't close widget
                        //Force staying in the widget with the error screen
                        break;
                    }
                    if (keyCode == KEY.OK)
                    {
                        if (buttons != null)
                        {
                            string offsetNew = string.Empty;
                            foreach (MmiButton button in buttons)
                            {
                                // Prepending rebuilds left-to-right text from the reversed button
                                // order, e.g. "+", "0", "4", "5", ".", "2", "0" gives "+045.20".
                                offsetNew = button.Text + offsetNew;
                            }

                            //Add yet another fault-prevention step here
                            if (Convert.ToDouble(offsetNew) > 180.01 && Convert.ToDouble(offsetNew) <= 180.99)
                                offsetNew = "180.00";

                            Degree hdgOffsetTemp;
                            switch (this.index)
                            {
                            case (HEADING):
                                // If parsing fails, the adapter receives whatever TryParse left in
                                // hdgOffsetTemp.
                                Degree.TryParse(offsetNew, out hdgOffsetTemp);
                                this.adapter.HeadingOffset = hdgOffsetTemp;
                                break;
                            default: 
                                break;
                            }
                        }
                    }

                    // Closing restores the palette and clears Blur and the error flag, undoing
                    // what the Visible setter did on opening.
                    OffScreen.Instance.RedrawAll = true;

                    this.visible = false;
                    this.dirty = true;

                    if (Style.Instance.Day == true)
                    {
                        Style.Instance.Palette = Style.ColorPalette.Day;
                    }
                    else
                    {
                        Style.Instance.Palette = Style.ColorPalette.Night;
                    }
                    Style.Instance.Blur = false;
                    //Clear the error flag after clearing the error screen
                    this.isValid = true;

                    break;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns true only when each part is within its bounds and the whole value is at most 180
        /// in magnitude. Any exception from parsing counts as invalid.
        /// </summary>
        private bool ValidateOffset(string input)
        {
            try
            {
                List<string> buffer = input.Split(new Char[] { '.' }).ToList();

                if (this.index == 0 || this.index == 1)
                {
                    //Check between allowable minimum and maximum value
                    for (int i = 0; i < buffer.Count; i++)
                    {
                        //Termination if entering 2 or more zeros results in input being 0
                        buffer[i] = buffer[i].TrimStart(new Char[] { '0' });
                        if (buffer[i].Length == 0)
                            buffer[i] = "0";

                        int test = Convert.ToInt32(buffer[i]);
                        // The integer part is compared with maxIntParts[0] and the decimal part
                        // with maxIntParts[1]; a third part would run off the array into the
                        // catch.
                        if (test > this.maxIntParts[i] || test < this.minIntParts[i])
                            return false;
                    }

                    //Set bounds on address heading offset
                    double hdgOffsetNew = Double.Parse(String.Join(".", buffer.ToArray()));
            
                    //Max HWACC value of rotation - between -180 and 180
                    if (Math.Abs(Convert.ToDouble(hdgOffsetNew)) > 180)
                        return false;
            
                    //If it did not fail or return false by now, it is valid!
                    return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Same reversal as on OK: the result is text the way it appears on screen, sign first.
        /// </summary>
        private string BuildNewValue()
        {
            string ValueString = string.Empty;

            //You need to descend through the button list instead of ascending to properly build the heading offset string
            foreach (MmiButton button in this.buttons)
            {
                ValueString = button.Text + ValueString;
            }
            return ValueString;
        }
        #endregion

        #region Disposal Management
        /// <summary>
        /// Dispose and release resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.buttons != null)
                    {
                        foreach (Lorlerix.Mmi.BaseClasses.MmiButton button in this.buttons)
                        {
                            button.Dispose();
                        }

                        this.buttons.Clear();
                        this.buttons = null;
                    }
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Drawing Methods

        private void DrawWidgetBorder()
        {
        }

        #endregion Drawing Methods

        #region Layout Management
        /// <summary>
        /// Lays the buttons out right to left from the parent's right edge, one Field.Height row
        /// per ScreenIndex. Index 0 ends up rightmost, which is why the list is stored reversed.
        /// </summary>
        private void UpdateButtonLayout()
        {
            if (buttons == null)
            {
                return;
            }

            Point location = this.parentLocation;
            location.X += this.parentSize.Width;
            location.Y += this.screenIndex * Field.Height;

            this.Width = 0;

            foreach (MmiButton button in buttons)
            {
                location.X -= button.Width;
                button.Location = location;
                this.Width += button.Width;
            }
        }
        #endregion Layout Management

        #region Helper Methods
        /// <summary>
        /// Expects exactly one "." and at most three integer and two decimal digits; a longer part
        /// gives a negative padding count and throws.
        /// </summary>
        private static string ExpandAddress(string shortAddress)
        {
            List<string> parts = shortAddress.Split(new Char[] { '.' }).ToList();

            //Build full HWACC offset for running calculations on
            //Append zeros to the left
            parts[0] = new string('0', 3 - parts[0].Length) + parts[0];

            //Append zeros to the right
            parts[1] = parts[1] + new string('0', 2 - parts[1].Length);

            return String.Join(".", parts.ToArray());
        }
        /// <summary>
        /// Turns "005.10" into "5.10" in spirit, but the decimal part loses leading zeros too, so
        /// "000.05" becomes "0.5".
        /// </summary>
        private static string ShrinkAddress(string longAddress)
        {
            List<string> parts = longAddress.Split(new Char[] { '.' }).ToList();

            for (int i = 0; i < parts.Count; i++)
            {
                int temp = Convert.ToInt32(parts[i]);
                parts[i] = temp.ToString(); //Removes any extraneous zeros (this ignores the zero if it is equal to "0")
            }

            return String.Join(".", parts.ToArray());
        }
        public Color GetErrorTextColor()
        {
            return Color.White;
        }

        public Color GetErrorBackgroundColor()
        {
            return Color.FromArgb(255, 4, 4);  //Red
        }
        #endregion Helper Methods
    }
}
