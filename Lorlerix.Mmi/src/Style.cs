/*
 * Keeps one shared styling object that holds a day flag, an error flag, a blur flag, the current
 * palette, the font sizes and a font name. Widgets are given GetColorDelegate values instead of
 * colors, and each delegate reads the palette when it is invoked, so a change through Day, Error
 * or Palette shows up on the next draw of anything holding those delegates. Day and Error each
 * rewrite the palette, while Palette overwrites it directly and has no getter. Popup colors are
 * chosen by the error palette or the day flag, not by Day, Night or Mute. The two font methods
 * register or unregister one TrueType file through native coredll calls.
 */
using System;
using System.Runtime.InteropServices;

using Lorlerix.Mmi.BaseClasses;


namespace Lorlerix.Mmi
{
    /// <summary>
    /// Singleton Style is the root class for all visual styling information for
    /// the whole system. This simple interface controls the colors and fonts 
    /// used to represent widgets and other visual objects. The static class is
    /// left rather unstructured for ease of modification and there are no
    /// internal safeguards so take care when changing any values.
    /// </summary>
    public sealed class Style
    {
        /// <summary>
        /// Created once during type initialization; because the constructor is private, Instance is
        /// the only way callers can reach a Style.
        /// </summary>
        private static readonly Style instance = new Style();

        #region Constructors

        /// <summary>
        /// The palette field is never assigned here, so it keeps the enum default 0, which is
        /// ColorPalette.Day. That matches day = true, and both accessors agree from the start.
        /// </summary>
        private Style()
        {            

            this.day = true;
            this.errorFlag = false;

            // These sizes are only read through their getters, and no setter exists, so they stay
            // fixed for the life of the process.
            this.smallFontSize = 16.0f;
            this.tinyFontSize = 14.0f;
            this.mediumFontSize = 20.0f;
            this.largeFontSize = 30.0f;
            this.fontName = "Arial";

            // Each delegate is bound to this instance's method, not to a color value. Calling it
            // later runs the palette checks again, which lets widgets keep one delegate across
            // palette changes.
            this.backgroundColorDelegate = this.GetBackgroundColor;
            this.foregroundColorDelegate = this.GetForegroundColor;
            this.textColorDelegate = this.GetTextColor;
            this.borderColorDelegate = this.GetButtonBorderColor;
            this.popupBackgroundColorDelegate = this.GetPopupBackgroundColor;
            this.popupTextColorDelegate = this.GetPopupTextColor;
            this.popupSelectColorDelegate = this.GetPopupSelectColor;
            this.popupSelectBorderColorDelegate = this.GetPopupSelectBorderColor;
            this.buttonErrorColorDelegate = this.GetButtonErrorColor;
            this.buttonWarningColorDelegate = this.GetButtonWarningColor;
            this.buttonGoodColorDelegate = this.GetButtonGoodColor;

        }

        #endregion    

        #region interface methods

        public static Style Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Setting Day always replaces the palette with Day or Night, including when Error or Mute
        /// was active; errorFlag is not touched. For example, Error = true then Day = false leaves
        /// errorFlag true but the palette Night.
        /// </summary>
        public bool Day
        {
            get { return this.day; }
            set
            {
                this.day = value;
                if (this.day == true)
                {
                    this.palette = ColorPalette.Day;
                }
                else
                {
                    this.palette = ColorPalette.Night;
                }
            }
        }

        /// <summary>
        /// Clearing the error never restores an earlier Mute palette; it picks Day or Night from
        /// the day flag alone.
        /// </summary>
        public bool Error
        {
            get { return this.errorFlag; }
            set
            {
                this.errorFlag = value;
                if (this.errorFlag == true)
                {
                    this.palette = ColorPalette.Error;
                }
                else
                {
                    if (this.day == true)
                    {
                        this.palette = ColorPalette.Day;
                    }
                    else
                    {
                        this.palette = ColorPalette.Night;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. It bypasses both flags, so a caller can set Mute or Error without day or
        /// errorFlag changing, and the Day and Error getters then no longer describe what is drawn.
        /// </summary>
        public ColorPalette Palette
        {
            set { this.palette = value; }
        }

        /// <summary>
        /// Only stored here; no code in this class reads the flag, so its effect depends entirely
        /// on callers.
        /// </summary>
        public bool Blur
        {
            get { return this.blur; }
            set { this.blur = value; }
        }

        //Colors pallette
        public GetColorDelegate BackgroundColorDelegate
        {
            get { return this.backgroundColorDelegate; }
        }

        public GetColorDelegate ForegroundColorDelegate
        {
            get { return this.foregroundColorDelegate; }
        }

        public GetColorDelegate TextColorDelegate
        {
            get { return this.textColorDelegate; }
        }

        public GetColorDelegate BorderColorDelegate
        {
            get { return this.borderColorDelegate; }
        }

        public GetColorDelegate PopupBackgroundColorDelegate
        {
            get { return this.popupBackgroundColorDelegate; }
        }

        public GetColorDelegate PopupTextColorDelegate
        {
            get { return this.popupTextColorDelegate; }
        }

        public GetColorDelegate PopupSelectColorDelegate
        {
            get { return this.popupSelectColorDelegate; }
        }

        public GetColorDelegate PopupSelectBorderColorDelegate
        {
            get { return this.popupSelectBorderColorDelegate; }
        }

        public GetColorDelegate ButtonGoodColorDelegate
        {
            get { return this.buttonGoodColorDelegate; }
        }

        public GetColorDelegate ButtonWarningColorDelegate
        {
            get { return this.buttonWarningColorDelegate; }
        }
        
         public GetColorDelegate ButtonErrorColorDelegate
        {
            get { return this.buttonErrorColorDelegate; }
        }

        // Fonts
        public string FontName
        {
            get { return this.fontName; }
        }

        public float TinyFontSize
        {
            get { return this.tinyFontSize; }
        }

        public float SmallFontSize
        {
            get { return this.smallFontSize; }
        }

        public float MediumFontSize
        {
            get { return this.mediumFontSize; }
        }

        public float LargeFontSize
        {
            get { return this.largeFontSize; }
        }
        #endregion
        

        #region Font Management
        /// <summary>
        /// Load a TrueType Font from a file
        /// </summary>
        /// <param name="lpName"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public extern static int AddFontResource(String lpName);
        
        /// <summary>
        /// Unload A TrueType Font from the system
        /// </summary>
        /// <param name="lpName"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public extern static int RemoveFontResource(String lpName);


        /// <summary>
        /// Passes the fixed path below to the native call; the int it returns is not checked, so
        /// callers get no result.
        /// </summary>
        public void AddVerdanaFont()
        {
            AddFontResource(verdana); //No extra char needed
        }

        /// <summary>
        /// Must name the same path as AddVerdanaFont for the native call to unregister the font
        /// that was added.
        /// </summary>
        public void RemoveVerdanaFont()
        {
            RemoveFontResource(verdana); //No extra char needed
        }
        #endregion Font Management

        #region Colour Management
        /// <summary>
        /// Color Pallette defines a set of colors to use in the application
        /// </summary>
        public enum ColorPalette
        {
            /// <summary>
            /// Day is member 0, which is why an unset palette field behaves as Day.
            /// </summary>
            Day,
            Night,
            /// <summary>
            /// Mute has its own background, foreground, text, border and arrow colors, but no popup
            /// or status-button colors; those getters fall back to day or night values.
            /// </summary>
            Mute,
            Error
        };
        #endregion Colour Management

        #region Text Methods

        /// <summary>
        /// An absolute device path, used by both font methods.
        /// </summary>
        private const String verdana = @"\Application\Lorlerix\config\verdana.ttf";

        private float smallFontSize;
        private float tinyFontSize ;
        private float mediumFontSize;
        private float largeFontSize;
        private string fontName;

        #endregion Text Methods

        #region Color Methods
        private bool day;
        private bool errorFlag;

        private GetColorDelegate backgroundColorDelegate;
        private GetColorDelegate foregroundColorDelegate;
        private GetColorDelegate textColorDelegate;

        private GetColorDelegate borderColorDelegate;

        private GetColorDelegate popupBackgroundColorDelegate;
        private GetColorDelegate popupTextColorDelegate;
        private GetColorDelegate popupSelectColorDelegate;
        private GetColorDelegate popupSelectBorderColorDelegate;

        private GetColorDelegate buttonGoodColorDelegate;
        private GetColorDelegate buttonWarningColorDelegate;
        private GetColorDelegate buttonErrorColorDelegate;

        private bool blur;

        /// <summary>
        /// Read by every color getter. It is written by the Day, Error and Palette setters.
        /// </summary>
        private ColorPalette palette;

        /// <summary>
        /// Day colors keep a black background with white content; only popups use a light
        /// background.
        /// </summary>
        private System.Drawing.Color dayBackgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color dayForegroundColor = System.Drawing.Color.White;
        private System.Drawing.Color dayTextColor = System.Drawing.Color.White;
        private System.Drawing.Color dayButtonBorderColor = System.Drawing.Color.White;

        private System.Drawing.Color dayPopupBackgroundColor = System.Drawing.Color.SeaShell;
        private System.Drawing.Color dayPopupTextColor = System.Drawing.Color.Black;
        private System.Drawing.Color dayPopupSelectColor = System.Drawing.Color.LightBlue;
        private System.Drawing.Color dayPopupSelectBorderColor = System.Drawing.Color.Black;

        /// <summary>
        /// Arrow colors are reached only by calling GetArrowColor; no delegate is built for them in
        /// the constructor.
        /// </summary>
        private System.Drawing.Color dayArrowColor = System.Drawing.Color.LightGray;

        private System.Drawing.Color dayButtonGoodColor = System.Drawing.Color.YellowGreen;
        private System.Drawing.Color dayButtonWarningColor = System.Drawing.Color.Orange;
        private System.Drawing.Color dayButtonErrorColor = System.Drawing.Color.Red;

        private System.Drawing.Color nightBackgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color nightForegroundColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color nightTextColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color nightButtonBorderColor = System.Drawing.Color.LightGray;

        private System.Drawing.Color nightPopupBackgroundColor = System.Drawing.Color.DarkBlue;
        private System.Drawing.Color nightPopupTextColor = System.Drawing.Color.Black;
        private System.Drawing.Color nightPopupSelectColor = System.Drawing.Color.LightBlue;
        private System.Drawing.Color nightPopupSelectBorderColor = System.Drawing.Color.Black;

        private System.Drawing.Color nightArrowColor = System.Drawing.Color.Gray;

        private System.Drawing.Color nightButtonGoodColor = System.Drawing.Color.DarkGreen;
        private System.Drawing.Color nightButtonWarningColor = System.Drawing.Color.DarkOrange;
        private System.Drawing.Color nightButtonErrorColor = System.Drawing.Color.DarkRed;

        private System.Drawing.Color muteBackgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color muteForegroundColor = System.Drawing.Color.DarkGray;
        private System.Drawing.Color muteTextColor = System.Drawing.Color.DarkGray;
        private System.Drawing.Color muteButtonBorderColor = System.Drawing.Color.DarkGray;

        private System.Drawing.Color muteArrowColor = System.Drawing.Color.DarkGray;

        /// <summary>
        /// Error text, border and every popup color except the popup background share the same RGB
        /// triple, so in the error palette text and borders look alike.
        /// </summary>
        private System.Drawing.Color ErrorBackgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color ErrorForegroundColor = System.Drawing.Color.LightGray;
        private System.Drawing.Color ErrorTextColor = System.Drawing.Color.FromArgb(255, 4, 4);
        private System.Drawing.Color ErrorButtonBorderColor = System.Drawing.Color.FromArgb(255, 4, 4);

        private System.Drawing.Color ErrorPopupBackgroundColor = System.Drawing.Color.Black;
        private System.Drawing.Color ErrorPopupTextColor = System.Drawing.Color.FromArgb(255, 4, 4);
        private System.Drawing.Color ErrorPopupSelectColor = System.Drawing.Color.FromArgb(255, 4, 4);
        private System.Drawing.Color ErrorPopupSelectBorderColor = System.Drawing.Color.FromArgb(255, 4, 4);

        private System.Drawing.Color ErrorArrowColor = System.Drawing.Color.Gray;

        /// <summary>
        /// The checks run in order Error, Day, Night, and any other value, which is only Mute,
        /// falls to the last branch. With palette Mute this returns Black, the same as Day and
        /// Night.
        /// </summary>
        public System.Drawing.Color GetBackgroundColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorBackgroundColor;
            }
            else if (this.palette == ColorPalette.Day)
            {
                return this.dayBackgroundColor;
            }
            else if (this.palette == ColorPalette.Night)
            {
                return this.nightBackgroundColor;
            }
            else
            {
                return this.muteBackgroundColor;
            }
        }

        public System.Drawing.Color GetForegroundColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorForegroundColor;
            }
            else if (this.palette == ColorPalette.Day)
            {
                return this.dayForegroundColor;
            }
            else if (this.palette == ColorPalette.Night)
            {
                return this.nightForegroundColor;
            }
            else
            {
                return this.muteForegroundColor;
            }
        }

        /// <summary>
        /// Same order as the background getter; with palette Night this returns LightGray, and with
        /// Mute it returns DarkGray.
        /// </summary>
        public System.Drawing.Color GetTextColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorTextColor;
            }
            else if (this.palette == ColorPalette.Day)
            {
                return this.dayTextColor;
            }
            else if (this.palette == ColorPalette.Night)
            {
                return this.nightTextColor;
            }
            else
            {
                return this.muteTextColor;
            }
        }

        public System.Drawing.Color GetButtonBorderColor()
        {
             if (this.palette == ColorPalette.Error)
            {
                return this.ErrorButtonBorderColor;
            }
            else if (this.palette == ColorPalette.Day)
            {
                return this.dayButtonBorderColor;
            }
            else if (this.palette == ColorPalette.Night)
            {
                return this.nightButtonBorderColor;
            }
            else
            {
                return this.muteButtonBorderColor;
            }
        }

        /// <summary>
        /// After the error check this tests the day flag, not the palette. So with palette Mute and
        /// day false the result is DarkBlue, and with Mute and day true it is SeaShell.
        /// </summary>
        public System.Drawing.Color GetPopupBackgroundColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorPopupBackgroundColor;
            }
            else if (this.day)
            {
                return this.dayPopupBackgroundColor;
            }
            else
            {
                return this.nightPopupBackgroundColor;
            }
        }

        /// <summary>
        /// Day and night both give black popup text, so only the error palette changes this color.
        /// </summary>
        public System.Drawing.Color GetPopupTextColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorPopupTextColor;
            }
            else if (this.day)
            {
                return this.dayPopupTextColor;
            }
            else
            {
                return this.nightPopupTextColor;
            }
        }

        /// <summary>
        /// Day and night give the same LightBlue, so only the error palette changes the selection
        /// color.
        /// </summary>
        public System.Drawing.Color GetPopupSelectColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorPopupSelectColor;
            }
            else if (this.day)
            {
                return this.dayPopupSelectColor;
            }
            else
            {
                return this.nightPopupSelectColor;
            }
        }

        /// <summary>
        /// Uses the same error-then-day-flag rule as the other popup getters. A palette set to
        /// Night while day is still true gives the day border here.
        /// </summary>
        public System.Drawing.Color GetPopupSelectBorderColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorPopupSelectBorderColor;
            }
            else if (this.day)
            {
                return this.dayPopupSelectBorderColor;
            }
            else
            {
                return this.nightPopupSelectBorderColor;
            }
        }

        /// <summary>
        /// Follows the full four-way rule like the background getter; for palette Error it returns
        /// Gray rather than the shared error RGB.
        /// </summary>
        public System.Drawing.Color GetArrowColor()
        {
            if (this.palette == ColorPalette.Error)
            {
                return this.ErrorArrowColor;
            }
            else if (this.palette == ColorPalette.Day)
            {
                return this.dayArrowColor;
            }
            else if (this.palette == ColorPalette.Night)
            {
                return this.nightArrowColor;
            }
            else
            {
                return this.muteArrowColor;
            }
        }

        /// <summary>
        /// The error palette reuses the day status colors, and both Night and Mute fall to the
        /// night branch. With palette Mute this returns DarkGreen, and with palette Error it
        /// returns YellowGreen.
        /// </summary>
        public System.Drawing.Color GetButtonGoodColor()
        {
            if (this.palette == ColorPalette.Error || this.palette == ColorPalette.Day)
            {
                return this.dayButtonGoodColor;
            }
            else
            {
                return this.nightButtonGoodColor;
            }
        }

        /// <summary>
        /// Same split as the good color: Error or Day give Orange, and Night or Mute give
        /// DarkOrange.
        /// </summary>
        public System.Drawing.Color GetButtonWarningColor()
        {
            if (this.palette == ColorPalette.Error || this.palette == ColorPalette.Day)
            {
                return this.dayButtonWarningColor;
            }
            else
            {
                return this.nightButtonWarningColor;
            }
        }

        /// <summary>
        /// Same split again: Error or Day give Red, and Night or Mute give DarkRed. The error
        /// palette therefore does not use the shared error RGB for status buttons.
        /// </summary>
        public System.Drawing.Color GetButtonErrorColor()
        {
            if (this.palette == ColorPalette.Error || this.palette == ColorPalette.Day)
            {
                return this.dayButtonErrorColor;
            }
            else
            {
                return this.nightButtonErrorColor;
            }
        }
        #endregion Color Methods
    }
}
