/*
 * Lays out and drives a password entry screen built on the shared Password singleton, which
 * supplies the digit buttons, the current selection and the pass check. Draw centres the digit
 * buttons in a row with short dashes between them, puts the apply button at the bottom and, after
 * a failed attempt, shows a failure message. PasswordKeyDown moves focus between the digits and
 * the apply button. OK on the apply button either raises PasswordPassed or sets the failure flag
 * read by the next Draw, and OK on a digit raises DigitSelected. Dispose resets the shared
 * password.
 */
#region using
using System;
using System.Text;
using Lorlerix.Mmi.BaseClasses;
using System.Drawing;
using System.Reflection;
using System.Resources;
#endregion  using

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Displays the password widget
    /// </summary>
    public class PasswordWidget : BaseWidget
    {
        /// <summary>
        /// Makes Dispose do the password reset and the button release only once.
        /// </summary>
        private bool disposed = false;
        
        private MmiButton applyButton = new MmiButton();

        /// <summary>
        /// Set by a failed check and cleared when UP returns focus to the digits; Draw only shows
        /// the failure text while it is true.
        /// </summary>
        private bool showPasswordFailed = false;
        private string applyString;
        private string passwordFailedString;
        /// <summary>
        /// Pixel gap between adjacent digit buttons; it also sets the length of each dash and
        /// widens the centred row.
        /// </summary>
        private int spacerSize = 20;

        /// <summary>
        /// Initializes the widget
        /// </summary>
        public PasswordWidget()
        {
            // Password strings
            ResourceManager rm = new ResourceManager("Lorlerix.Mmi.Widgets.Strings", Assembly.GetExecutingAssembly());
            applyString = rm.GetString("Apply", 
                System.Globalization.CultureInfo.CurrentCulture);
            passwordFailedString = rm.GetString("PasswordFailed", 
                System.Globalization.CultureInfo.CurrentCulture);
        }

        #region events
        /// <summary>
        /// Event sent when the current digit is selected
        /// </summary>
        public event EventHandler DigitSelected;
        /// <summary>
        /// Event sent when the password is passed
        /// </summary>
        public event EventHandler PasswordPassed;
        #endregion events

        #region drawing

        /// <summary>
        /// Draws the widget
        /// </summary>
        public void Draw()
        {
            // Centre the widget in X and Y
            int masterWidth = Password.Instance.Width + (4 * spacerSize);
            // Example: with Width 314, Password.Instance.Width 200 and spacerSize 20, masterWidth
            // is 280, so X is (314 - 280) / 2 = 17; Y is fixed at 90.
            Point location = Location;
            location.X = (Width - masterWidth) / 2;
            location.Y = 90;

            // False for the first button, so dashes appear only between buttons, never before the
            // first.
            bool drawSpacer = false;
            using (Pen p = new Pen(Style.Instance.GetTextColor(), 4))
            {
                foreach (MmiButton button in Password.Instance)
                {
                    if (drawSpacer == true)
                    {
                        // draw a spacer
                        OffScreen.Instance.Gx.DrawLine(p,
                             location.X + 4,
                             location.Y + button.Height / 2,
                             location.X + spacerSize - 4,
                             location.Y + button.Height / 2);


                        // The dash is inset 4 px at each end and drawn at the button's vertical
                        // middle, so with a 20 px gap it runs from X+4 to X+16.
                        location.X += spacerSize;
                    }

                    // The slot is assigned before drawing, and X then advances by this button's
                    // width for the next one.
                    button.Location = location;
                    location.X += button.Width;
                    button.Draw();
                    drawSpacer = true;
                }
            }

            DrawApplyButton();


            if (showPasswordFailed == true)
            {
                using (Font font = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
                using (SolidBrush brush = new SolidBrush(Style.Instance.GetTextColor()))
                {
                    // The measured width centres the message horizontally within the widget; it is
                    // drawn 80 px above the widget's bottom edge.
                    Size length = OffScreen.Instance.MmiMeasureString(passwordFailedString, font);
                    OffScreen.Instance.Gx.DrawString(passwordFailedString, font, brush,
                        ((Width - length.Width) / 2) + Location.X, Height - 80 + Location.Y);
                }
            }
        }

        #endregion drawing

        #region keydown

        /// <summary>
        /// Handle key presses
        /// </summary>
        /// <param name="keyCode">key pressed</param>
        public void PasswordKeyDown(KEY keyCode)
        {
            switch (keyCode)
            {
                case KEY.RIGHT:
                    Password.Instance.SelectNextDigit();
                    break;

                case KEY.LEFT:
                    Password.Instance.SelectPreviousDigit();
                    break;

                case KEY.UP:
                    // UP only acts while the apply button has focus; it reselects whichever digit
                    // Password.Instance reports as selected and hides the failure text.
                    if (applyButton.Selected)
                    {
                        // Going from the apply button back to the passwords
                        applyButton.Selected = false;
                        Password.Instance.SelectedButton.Selected = true;
                        showPasswordFailed = false;
                    }
                    break;

                case KEY.DOWN:
                    // DOWN deselects the current digit and focuses the apply button; pressing it
                    // again while apply is focused does nothing.
                    if (!applyButton.Selected)
                    {
                        // Going from a digit to the apply button
                        applyButton.Selected = true;
                        Password.Instance.SelectedButton.Selected = false;
                    }
                    break;

                case KEY.OK:
                    if (applyButton.Selected)
                    {
                        // Expects a PasswordPassed subscriber to be attached, because the event is
                        // invoked directly; a failed check leaves focus on the apply button.
                        if (Password.Instance.Passed() == true)
                        {
                            PasswordPassed(this, EventArgs.Empty);
                        }
                        else
                        {
                            showPasswordFailed = true;
                        }
                    }
                    else
                    {
                        // Expects a DigitSelected subscriber to be attached, for the same reason.
                        DigitSelected(this, EventArgs.Empty);
                    }
                    break;

                default:
                    break;
            }
        }

        #endregion KeyDown

        #region internal methods

        /// <summary>
        /// Dispose actual implementation
        /// </summary>
        /// <param name="disposing">managed resources should be released</param>
        protected override void Dispose(bool disposing)
        {
            // Clears the digits in the shared Password so they are not left for the next user of
            // the singleton; base.Dispose still runs on every call.
            if (disposed == false)
            {
                // reset the password to zero, just to cover our cracks
                Password.Instance.Reset();
                // release managed resources
                if (applyButton != null)
                {
                    applyButton.Dispose();
                    applyButton = null;
                }
                // set disposed flag
                disposed = true;
            }

            base.Dispose(disposing);
        }

        private void DrawApplyButton()
        {
            applyButton.FontSize = Style.Instance.SmallFontSize;
            applyButton.Text = applyString;
            applyButton.TextAlign = MmiButton.Align.Centre;

            Point location = Location;
            // Centres the button horizontally and places it 5 px above the bottom edge, offset by
            // Location; for example, Width 314 and a button width of 80 give X += 117.
            location.X += (Width - applyButton.Width) / 2;
            location.Y += Height - applyButton.Height - 5;
            applyButton.Location = location;
            applyButton.Draw();
        }

        #endregion internal methods
    }
}
