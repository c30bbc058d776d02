/*
 * Pops up an editor for one IPv4 value of a network adapter (IP address, subnet mask or gateway)
 * as a row of single-character buttons. SetAddress reads the value, pads each octet to three
 * digits and creates one button per character. The buttons are stored in reverse so that index 0
 * is the rightmost, and UpdateButtonLayout places them leftwards from the parent's right edge.
 * IpAddressWidgetKeyDown changes digits, moves the selection and revalidates after each change; on
 * OK it writes the shortened value back to the adapter. Draw paints in normal or error colours,
 * and showing or hiding the widget swaps the shared Style palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Network;

namespace Lorlerix.Mmi
{  
    /// <summary>
    /// UI widget To show IP Address,Suubnet Mask and IP Address Gateway
    /// </summary>
    public class IpAddressWidget : BaseWidget
    {
        #region Private Variables
        /// <summary>
        /// Each button holds one decimal digit, so UP and DOWN cycle through 0..9.
        /// </summary>
        private const int MaxDigitValue = 9;
        private const int MinDigitValue = 0;
        /// <summary>
        /// Default per-octet limits. SetAddress resets minParts and maxParts to these before
        /// applying the limits for the chosen field.
        /// </summary>
        private const int MaxPartValue = 255;
        private const int MinPartValue = 0;
        private bool disposed = false;
        private List<MmiButton> buttons;
        /// <summary>
        /// Set when visibility, text or validity changes. Draw then reassigns every button's
        /// colours, forces each to repaint, and clears the flag.
        /// </summary>
        private bool dirty = true;
        /// <summary>
        /// Result of the latest validation. False paints the buttons in error colours and makes OK
        /// do nothing.
        /// </summary>
        private bool isValid = true;
        private Adapter adapter;
        private int index;
        /// <summary>
        /// Inclusive per-octet limits indexed 0..3 from the left. They are used only when
        /// validating an IP address or gateway.
        /// </summary>
        private int[] minParts = new int[4]; // Defalut value is 0
        private int[] maxParts = new int[4]; // Defalut value is 255
        /// <summary>
        /// Index into buttons of the character being edited. Because the list is reversed, a higher
        /// index is further to the left.
        /// </summary>
        private int selected;
        private Size parentSize;
        private Point parentLocation;
        private bool visible;
        /// <summary>
        /// Row offset: the buttons are placed screenIndex field heights below the parent location.
        /// </summary>
        private int screenIndex;
        private GetColorDelegate errorTextColorDelegate;
        private GetColorDelegate errorBackgroundColorDelegate;
        /// <summary>
        /// Matches only contiguous subnet masks; the pattern is built in the constructor.
        /// </summary>
        private Regex subnetMaskRE;
        #endregion

        #region Public Properties
        /// <summary>
        /// Visible Attribute
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                dirty = true;
                // Requests a full off-screen repaint so the palette change appears everywhere.
                OffScreen.Instance.RedrawAll = true;
                
                // Showing the widget mutes the shared palette and turns blur on. Hiding it
                // restores the day or night palette but leaves Blur unchanged; the OK/BACK path in
                // IpAddressWidgetKeyDown clears Blur.
                if (value == true)
                {
                    // Mute the face colours so that the pop-up squares and border stand out
                    Style.Instance.Palette = Style.ColorPalette.Mute;
                    Style.Instance.Blur = true;
                }
                else
                {
                    if (Style.Instance.Day)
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
      
        /// <summary>
        /// Screen Index
        /// </summary>
        public int ScreenIndex
        {
            get
            {
                return screenIndex;
            }
            set
            {
                screenIndex = value;
                // Each of these setters re-places the buttons. Before SetAddress has created the
                // buttons, the re-placement returns without doing anything.
                UpdateButtonLayout();
            }
        }

        /// <summary>
        /// Parent Size
        /// </summary>
        public Size ParentSize
        {
            get
            {
                return parentSize;
            }
            set
            {
                parentSize = value;
                UpdateButtonLayout();
            }
        }

        /// <summary>
        /// Parent Location
        /// </summary>
        public Point ParentLocation
        {
            get
            {
                return parentLocation;
            }
            set
            {
                parentLocation = value;
                UpdateButtonLayout();
            }
        }
        #endregion

        private GetColorDelegate ErrorTextColorDelegate
        {
            get
            {
                return errorTextColorDelegate;
            }
        }
        private GetColorDelegate ErrorBackgroundColorDelegate
        {
            get
            {
                return errorBackgroundColorDelegate;
            }
        }
        #region Constructor
        /// <summary>
        /// IP Address Widget
        /// 4 Buttons with numeric values are created
        /// </summary>
        public IpAddressWidget()
        {
             errorTextColorDelegate = new GetColorDelegate(GetErrorTextColor);
             errorBackgroundColorDelegate = new GetColorDelegate(GetErrorBackgroundColor);

            // Valid mask octets, each a run of leading 1 bits: 255, 254, 252, down to 128, or 0.
            string octet = "(255|254|252|248|240|224|192|128|0)";
            string octet255 = @"(255\.)";
            subnetMaskRE = new Regex(
                @"^((" + octet255 + "{3}" + octet + ")|(" + octet255 + "{2}" + octet + @"\.0)|(" + octet255 + octet + @"(\.0){2})|(" + octet + @"(\.0){3}))$");
        }
        #endregion

        /// <summary>
        /// Set Address
        /// </summary>
        public void SetAddress(Adapter adapter,int index)
        {
            this.adapter = adapter;
            this.index = index;
            int i;

            // The limits are reset on every call, so SetMinPart and SetMaxPart only take effect
            // when called after SetAddress.
            for (i = 0; i < 4; i++)
            {
                maxParts[i] = MaxPartValue;
                minParts[i] = MinPartValue;
            }

            
            string shortAddress;
            switch(this.index) 
            {
            case 0: // IP Address
                shortAddress = adapter.IpAddress;
                // For an IP address or gateway the first octet must be 1..223 and the last at
                // least 1; the middle octets stay at 0..255.
                maxParts[0] = 223;
                minParts[0] = 1;
                minParts[3] = 1;
                break;
            case 1: // Subnet Mask
                shortAddress = adapter.SubnetMask;
                break;
            case 2: // Gateway
                shortAddress = adapter.Gateway;
                maxParts[0] = 223;
                minParts[0] = 1;
                minParts[3] = 1;
                break;
            default:
                shortAddress = string.Empty;
                break;
            }

            // A value that has not been set starts the editor at 0.0.0.0.
            if (string.IsNullOrEmpty(shortAddress))
            {
                shortAddress = "0.0.0.0";
            }
            string longAddress = ExpandAddress(shortAddress);

            buttons = new List<MmiButton>();
            
            for (i = 0; i < longAddress.Length; i++)
            {
                buttons.Add(new MmiButton());
                buttons[i].FontSize = Style.Instance.SmallFontSize;
                buttons[i].Text = longAddress[longAddress.Length-i-1].ToString();
                if (buttons[i].Text == ".")
                {
                    // Dot buttons are half width with no margin. The key handling steps over them,
                    // so they are never edited.
                    buttons[i].TextMarginWidth = 0;
                    buttons[i].Width = buttons[i].Width / 2;
                }
                buttons[i].BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                buttons[i].TextColor = Style.Instance.PopupTextColorDelegate;
                buttons[i].BorderColor = Style.Instance.PopupSelectBorderColorDelegate;
                buttons[i].TextAlign = MmiButton.Align.Centre;
                buttons[i].BlurEnabled = false;
            }
            // Starts the cursor on the leftmost digit.
            selected = buttons.Count-1;
            buttons[selected].Selected = true;
            UpdateButtonLayout();
        }

        /// <summary>
        /// Set Minimum Part
        /// </summary>
        public void SetMinPart(int partIndex, int minValue)
        {
            // partIndex is 1-based, so part 1 is the leftmost octet.
            minParts[partIndex-1]=minValue;            
        }

        /// <summary>
        /// Set Maximum Part
        /// </summary>
        public void SetMaxPart(int partIndex, int maxValue)
        {
            maxParts[partIndex-1]=maxValue;
        }

        /// <summary>
        /// Draw
        /// </summary>
        public void Draw()
        {
            if (!visible)
            {
                return;
            }

            // Colours are reassigned only while dirty; otherwise each button draws with the
            // colours it already has.
            if (dirty)
            {
                DrawWidgetBorder();
            }

            if (buttons != null)
            {
                foreach (MmiButton button in buttons)
                {
                    if (dirty)
                    {
                        button.Dirty = true;
                        button.BorderColor = Style.Instance.PopupSelectBorderColorDelegate;
                        if (isValid)
                        {
                            button.BackgroundColor = Style.Instance.PopupBackgroundColorDelegate;
                            button.TextColor = Style.Instance.PopupTextColorDelegate;
                        }
                        else
                        {
                            // Invalid input paints every button white on red through the wrapper
                            // methods below.
                            button.BackgroundColor = new GetColorDelegate(GetErrorBackgroundColor);
                            button.TextColor = new GetColorDelegate(GetErrorTextColor);
                        }
                    }
                    button.Draw();
                }
            }
            dirty = false;
        }

        /// <summary>
        /// Widget Key Pressed
        /// </summary>
        public void IpAddressWidgetKeyDown(KEY keyCode)
        {
            int i;
            switch (keyCode)
            {
                case KEY.UP:
                    // Digits wrap from 9 to 0. The whole address is rebuilt and revalidated after
                    // each change.
                    i = Convert.ToInt32(buttons[selected].Text);
                    i++;
                    if (i > MaxDigitValue)
                    {
                        i = MinDigitValue;
                    }
                    buttons[selected].Text = i.ToString();
                    dirty = true;
                    isValid = ValidateAddress(BuildNewValue());
                break;
                case KEY.DOWN:
                    // Digits wrap from 0 to 9.
                    i = Convert.ToInt32(buttons[selected].Text);
                    i--;
                    if (i < 0)
                    {
                        i = MaxDigitValue;
                    }
                    buttons[selected].Text = i.ToString();
                    dirty = true;
                    isValid = ValidateAddress(BuildNewValue());
                break;
                case KEY.LEFT:
                    buttons[selected].Selected = false;
                    // LEFT raises the index because the buttons are stored right to left. Past the
                    // leftmost digit it wraps to 0, the rightmost digit. A dot, at index 3, 7 or
                    // 11, is stepped over by one extra increment.
                    selected++;
                    if (selected == buttons.Count)
                    {
                        selected = 0;
                    }
                    if (buttons[selected].Text == ".")
                    {
                        selected++;
                    }
                    buttons[selected].Selected = true;
                break;
                case KEY.RIGHT:
                    buttons[selected].Selected = false;
                    // RIGHT lowers the index, wraps from 0 to the leftmost digit, and steps over
                    // dots the same way.
                    selected--;
                    if (selected <0)
                    {
                        selected = buttons.Count-1;
                    }
                     if (buttons[selected].Text == ".")
                    {
                        selected--;
                    }
                    buttons[selected].Selected = true;
                break;
                case KEY.OK:      //Fall through
                case KEY.BACK:
                    // OK does nothing while the value is invalid. BACK always closes the widget
                    // without saving.
                    if (keyCode == KEY.OK && isValid == false)
                    {
                        break;
                    }
                    if (keyCode == KEY.OK && buttons != null)
                    {
                        string longAddress = string.Empty;
                        // Prepending each text undoes the reversed storage and gives the address
                        // in reading order.
                        foreach (MmiButton button in buttons)
                        {
                            longAddress = button.Text  + longAddress;
                        }
                        string shortAddress = ShrinkAddress(longAddress);

                        // An all-zero address is stored as an empty string, the same value that
                        // SetAddress turns back into 0.0.0.0.
                        if (shortAddress == "0.0.0.0")
                        {
                            shortAddress = "";
                        }

                        switch (index)
                        {
                        case 0: // IP Address
                            adapter.IpAddress = shortAddress;
                            break;
                        case 1: //Subnet Mask
                            adapter.SubnetMask = shortAddress;
                            break;
                        case 2: //Gateway
                            adapter.Gateway = shortAddress;
                            break;
                        default:
                            break;
                        }
                    }
                    
                    // Closing restores the day or night palette, turns blur off and clears the
                    // error state, so the next opening starts as valid.
                    OffScreen.Instance.RedrawAll = true;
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
                    isValid = true;
                break;
                default:
                break;
            }
        }

        private bool ValidateAddress(string input)
        {
            bool ret;
            try
            {
                // Parts are compared as numbers after stripping leading zeros; for example, 010
                // becomes 10 and 000 becomes 0.
                List<string> addressParts = input.Split('.').ToList();
                int i;
                int a;

                if (index == 0 || index == 2) //  IP Address or Gateway
                {
                    for (i = 0; i < addressParts.Count; i++)
                    {
                        addressParts[i] = addressParts[i].TrimStart('0');
                        if (addressParts[i].Length == 0)
                        {
                            addressParts[i] = "0";
                        }

                        a = Convert.ToInt32(addressParts[i]);

                        if (i == 0 && a == 127)
                        {
                            return false;
                        }
                        if (a > maxParts[i] || a < minParts[i])
                        {
                            return false;
                        }
                    }

                    // Parse throws on a malformed result, and the catch below turns that into
                    // false.
                    System.Net.IPAddress.Parse(string.Join(".", addressParts.ToArray()));
                    return true;
                }
                else
                {
                    for (i = 0; i < addressParts.Count; i++)
                    {
                        addressParts[i] = addressParts[i].TrimStart('0');
                        if (addressParts[i].Length == 0)
                        {
                            addressParts[i] = "0";
                        }
                        a = Convert.ToInt32(addressParts[i]);

                        // Subnet parts are checked only against the default 0..255 range here;
                        // contiguity is checked by the regex.
                        if (a > MaxPartValue || a < MinPartValue)
                        {
                            return false;
                        }
                    }
                    return subnetMaskRE.IsMatch(string.Join(".", addressParts.ToArray()));
                }
            }
            catch (Exception)
            {
                // Any conversion or parse failure counts as an invalid address.
                ret = false;
            }

            return ret;
            
        }

        /// <summary>
        /// Joins the button texts in reading order, dots included, so the result can be validated.
        /// </summary>
        private string BuildNewValue()
        {
            string longAddress = string.Empty;
            foreach (MmiButton button in buttons)
            {
                longAddress = button.Text  + longAddress;
            }
            return longAddress;
        }

        #region Dispose
        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (buttons != null)
                    {
                        // Disposes the buttons this widget created and drops the list, so Draw and
                        // UpdateButtonLayout skip them afterwards.
                        foreach (MmiButton button in buttons)
                        {
                            button.Dispose();
                        }
                        buttons.Clear();
                        buttons = null;
                    }
                }
                
                // Note disposing has been done.
                disposed = true;

            }
            base.Dispose(disposing);
        }
        #endregion

        private void DrawWidgetBorder()
        {
            // Keep this empty
        }

        private void UpdateButtonLayout()
        {
            if (buttons == null)
            {
                return;
            }
            
            // The rightmost button is placed flush with the parent's right edge, and each
            // following button sits further left by its own width. For example, a parent at X 0
            // with width 320 and a 20-wide digit puts buttons[0] at X 300.
            Point location = parentLocation;
            location.X += parentSize.Width;
            location.Y += screenIndex * Field.Height;
            
            // Width ends as the sum of all button widths, with each dot counting half a digit.
            Width = 0;

            foreach (MmiButton button in buttons)
            {
                location.X -= button.Width;
                button.Location = location;
                Width += button.Width;
            }

        }

        private static string ExpandAddress(string shortAddress)
        {
            // Left-pads each part with zeros to three characters.
            List<string> addressParts = shortAddress.Split('.').ToList();
            for (int i = 0; i < addressParts.Count; i++)
            {
                addressParts[i] = new string('0', 3 - addressParts[i].Length) + addressParts[i];
            }
            return string.Join(@".", addressParts.ToArray());
        }

        private static string ShrinkAddress(string longAddress)
        {
            List<string> addressParts = longAddress.Split('.').ToList();
            for (int i = 0; i < addressParts.Count; i++)
            {
                int a = Convert.ToInt32(addressParts[i]);
                addressParts[i] = a.ToString();
            }
            return string.Join(@".", addressParts.ToArray());
        }

        //We could have used the following delegate methods directly by creating an instance of the 
        //delegate, and calling the delagate method for MmiButton colors
        //But, when the instance is made dirty ,incorrect color propertied are being used
        //Debugging was hard and hence added these wrapper methods
        //Anyway, the below methods will be called for sure and we will exactly know which one we are calling
        public Color GetErrorTextColor()
        {
            return Color.White;
        }

        public Color GetErrorBackgroundColor()
        {
            // The error background is red, RGB 255, 4, 4.
            return Color.FromArgb(255, 4, 4);
        }
    }
}
