/*
 * Draws the shared License digit buttons in a centred row joined by short lines, an apply button
 * and a pass or fail message onto the OffScreen graphics. It also turns key codes into selection
 * moves and events. Left and right move the digit selection inside License. Up and down switch the
 * selection between the current digit and the apply button. OK either checks the key through
 * License.Instance.Passed() or raises DigitSelected. Key handling only sets flags; the next Draw
 * call shows them.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Resources;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
  /// <summary>
  /// Widget for the license key pad.
  /// </summary>
  public class LicenseWidget : BaseWidget
  {
    #region Private Fields

    private bool disposed;
    private MmiButton applyButton = new MmiButton();
    private int spacerSize = 20;
    private bool showLicenseFailed;
    private bool showLicensePassed;
    private string applyString = string.Empty;
    private string licenseFailedString = string.Empty;
    private string licensePassedString = string.Empty;

    #endregion

    #region Constructor

    // Info: Declare a constructor with no arguments to prevent the Visual Studio's Form Designer 
    // from generating an 'InitializeComponent' method.
    public LicenseWidget()
    {
      // Strings are looked up once here with the current culture, so a later culture change shows
      // only in a new widget.
      ResourceManager resource = new ResourceManager("Lorlerix.Mmi.Widgets.Strings", Assembly.GetExecutingAssembly());
      this.applyString = resource.GetString("Apply", System.Globalization.CultureInfo.CurrentCulture);
      this.licenseFailedString = resource.GetString("LicenseFailed", System.Globalization.CultureInfo.CurrentCulture);
      this.licensePassedString = resource.GetString("LicensePassed", System.Globalization.CultureInfo.CurrentCulture);
    }

    #endregion

    #region Events

    public event System.EventHandler DigitSelected;
    public event System.EventHandler LicensePassed;

    #endregion

    #region Public Methods

    public void Draw()
    {
      Point location = this.Location;
      // The row width is the digit area plus five spacers, which suggests six buttons with a gap
      // between each pair. For example, a License width of 200 in a 320-wide widget gives a width
      // of 300, so X starts at 10.
      int width = License.Instance.Width + 5 * spacerSize;
      location.X = (Width - width) / 2;
      location.Y = 90;

      // Despite its name, this flag is false only for the first button, so no spacer or connector
      // is placed before it.
      bool firstTime = false;
      using (Pen linePen = new Pen(Style.Instance.GetTextColor(), 4))
      {
        foreach (MmiButton button in License.Instance)
        {
          if (firstTime)
          {
            // The connector is inset 4 pixels from each end of the spacer and drawn at the
            // button's vertical middle.
            OffScreen.Instance.Gx.DrawLine(linePen, location.X + 4, location.Y + (button.Height / 2), location.X + spacerSize - 4, location.Y + (button.Height / 2));
            location.X += spacerSize;
          }
          button.Location = location;
          // Each button is placed at the running X, which then moves past it, so the next spacer
          // starts at its right edge.
          location.X += button.Width;
          button.Draw();
          firstTime = true;
        }
      }

      DrawApplyButton();

      // The message is centred horizontally and placed 80 pixels above the widget's bottom edge.
      if (showLicenseFailed)
      {
        using (Font textFont = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
        using (SolidBrush textBrush = new SolidBrush(Style.Instance.GetTextColor()))
        {
          Size sizeOfText = OffScreen.Instance.MmiMeasureString(this.licenseFailedString, textFont);
          OffScreen.Instance.Gx.DrawString(this.licenseFailedString, textFont, textBrush, (Width - sizeOfText.Width) / 2 + Location.X, Height - 80 + Location.Y);
        }
      }
      if (showLicensePassed)
      {
        using (Font textFont = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
        using (SolidBrush textBrush = new SolidBrush(Style.Instance.GetTextColor()))
        {
          Size sizeOfText = OffScreen.Instance.MmiMeasureString(this.licensePassedString, textFont);
          OffScreen.Instance.Gx.DrawString(this.licensePassedString, textFont, textBrush, (Width - sizeOfText.Width) / 2 + Location.X, Height - 80 + Location.Y);
        }
      }
    }

    public void LicenseKeyDown(KEY keyCode)
    {
      switch (keyCode)
      {
        case KEY.RIGHT:
          License.Instance.SelectNextDigit();
          break;
        case KEY.LEFT:
          License.Instance.SelectPreviousDigit();
          break;
        case KEY.UP:
          // Up does something only from the apply button. It returns the selection to License's
          // current digit and hides any pass or fail message.
          if (applyButton.Selected)
          {
            applyButton.Selected = false;
            License.Instance.SelectedButton.Selected = true;
            showLicenseFailed = false;
            showLicensePassed = false;
          }
          break;
        case KEY.DOWN:
          // Down moves the highlight to the apply button and clears it from the current digit.
          if (!applyButton.Selected)
          {
            applyButton.Selected = true;
            License.Instance.SelectedButton.Selected = false;
          }
          break;
        case KEY.OK:
          // With a digit selected, OK is handed to subscribers instead of being checked.
          if (applyButton.Selected)
          {
            if (License.Instance.Passed())
            {
              showLicensePassed = true;
              LicensePassed(this, EventArgs.Empty);
            }
            else
            {
              showLicenseFailed = true;
            }
          }
          else
          {
            DigitSelected(this, EventArgs.Empty);
          }
          break;
      }
    }
    #endregion

    #region Protected Methods
    protected override void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        // License is a shared instance, so it is reset here. The disposed flag keeps repeated
        // Dispose calls from resetting it twice.
        License.Instance.Reset();
        if (applyButton != null)
        {
          applyButton.Dispose();
          applyButton = null;
        }
        this.disposed = true;
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Private Methods

    private void DrawApplyButton()
    {
      // The font, text and position are set again on every draw. The button sits centred, 5 pixels
      // above the widget's bottom edge.
      applyButton.FontSize = Style.Instance.SmallFontSize;
      applyButton.Text = "Apply";
      applyButton.TextAlign = MmiButton.Align.Centre;

      Point location = this.Location;
      location.X += (Width - applyButton.Width) / 2;
      location.Y += Height - applyButton.Height - 5;
      applyButton.Location = location;

      applyButton.Draw();
    }
    #endregion
  }
}
