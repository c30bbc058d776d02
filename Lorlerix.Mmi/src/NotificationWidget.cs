/*
 * Draws a bordered message box of text lines centred vertically in a parent area, while the rest
 * of the screen is shown blurred and muted. Setting Visible switches Style's blur and colour
 * palette for the whole display and forces a full redraw. Draw returns at once while hidden. When
 * visible, it sizes the box to the widest line and to as many lines as fit in the parent height.
 * It then positions the box by TextAlignment and rebuilds one borderless MmiButton per line.
 */
using System.Drawing;
using System.Collections.Generic;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Summary description for NotificationWidget.
    /// </summary>
    public class NotificationWidget : BaseWidget
    {
        #region private members
        /// <summary>
        /// Pixel width of the box outline; the box grows by this on every side.
        /// </summary>
        private int borderWidth = 4;
        private bool visible = false;
        private bool disposed = false;

        private List<string> message = new List<string>();
        private Size parentSize;
        private Point parentLocation;
        /// <summary>
        /// Per-line buttons rebuilt on every Draw and owned by this widget.
        /// </summary>
        private  List<Lorlerix.Mmi.BaseClasses.MmiButton> buttonList = new List<Lorlerix.Mmi.BaseClasses.MmiButton>();
        private Lorlerix.Mmi.BaseClasses.MmiButton.Align textAlignment =
            Lorlerix.Mmi.BaseClasses.MmiButton.Align.Centre;
        #endregion

        #region Public accessors

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                // Showing or hiding changes the whole screen, so everything must be redrawn.
                OffScreen.Instance.RedrawAll = true;

                Style.Instance.Blur = value;

                if (value == true)
                {
                    // While shown, the background uses the muted palette; hiding restores Day or
                    // Night from Style.Instance.Day.
                    Style.Instance.Palette = Style.ColorPalette.Mute;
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

        public Size ParentSize
        {
            get
            {
                return parentSize;
            }
            
            set
            {
                parentSize = value;
            }
        }

        public Point ParentLocation
        {
            get
            {
                return parentLocation;
            }

            set
            {
                parentLocation = value;
            }
        }
        public void SetMessage(params string[] messageLines)
        {
            // Replaces the message with the given lines; a single string argument binds to the
            // other overload, which appends instead.
            message = new List<string>(messageLines);
        }

        public void SetMessage(string messageLine)
        {
            message.Add(messageLine);
        }

        public Lorlerix.Mmi.BaseClasses.MmiButton.Align TextAlignment
        {
            get { return textAlignment; }
            set { textAlignment = value; }
        }
        #endregion

        #region Draw Methods
        /// <summary>
        /// Main draw method
        /// </summary>
        public void Draw()
        {
            if (visible == false)
            {
                return;
            }

            if (message == null)
            {
                return;
            }

            int lineCap; // Maximum number of lines

            // Lines beyond what fits in the parent height are not drawn.
            int fieldsOnPage = parentSize.Height / Lorlerix.Mmi.BaseClasses.Field.Height;

            if (message.Count < fieldsOnPage)
            {
                lineCap = message.Count;
            }
            else
            {
                lineCap = fieldsOnPage;
            }

            // Calculate box size
            this.Height = (lineCap * Lorlerix.Mmi.BaseClasses.Field.Height) + (borderWidth * 2);
            // Width is rebuilt from zero on each draw. The widest line plus DefaultMargin on both
            // sides sets it, and the border is added after.
            this.Width = 0;
            int measure;


            using (var font = new Font(Style.Instance.FontName,
                Style.Instance.SmallFontSize, FontStyle.Regular))
            {
                foreach (string line in message)
                {
                    measure = OffScreen.Instance.MmiMeasureString(line, font).Width +
                        (Lorlerix.Mmi.BaseClasses.MmiButton.DefaultMargin * 2);
                    if (measure > this.Width)
                    {
                        this.Width = measure;
                    }
                }
            }

            this.Width += borderWidth * 2;

            Point nextLocation = parentLocation;
            // Centres the line block vertically in the parent. Example: parent height 200 and
            // three 40-pixel lines start 40 below parentLocation.Y; the border extends the box 4
            // pixels past the lines on each side.
            nextLocation.Y += (parentSize.Height - (lineCap * Lorlerix.Mmi.BaseClasses.Field.Height)) / 2;

            // Calculate X Position based on alignment
            switch (textAlignment)
            {
                case Lorlerix.Mmi.BaseClasses.MmiButton.Align.Centre:
                    // Horizontal position is measured from 0, not from parentLocation.X.
                    nextLocation.X = (this.parentSize.Width - this.Width) / 2;
                    break;
                case Lorlerix.Mmi.BaseClasses.MmiButton.Align.Right:
                    nextLocation.X = this.parentSize.Width - this.Width;
                    break;
                case Lorlerix.Mmi.BaseClasses.MmiButton.Align.Left:
                    nextLocation.X = 0;
                    break;
                default:
                    break;
            }

            this.Location = nextLocation;

            // Draw background and border
            using (SolidBrush popupBackground = new SolidBrush(Style.Instance.GetPopupSelectColor()))
            {

                using (Pen popupBorder = new Pen(Style.Instance.GetButtonBorderColor(), borderWidth))
                {
                    OffScreen.Instance.Gx.FillRectangle(popupBackground, this.Location.X, this.Location.Y,
                    this.Width, this.Height);
                    // A pen is stroked centred on its path, so insetting by half the border width
                    // keeps the 4-pixel outline inside the filled rectangle.
                    int offset = borderWidth / 2;
                    OffScreen.Instance.Gx.DrawRectangle(popupBorder, this.Location.X + offset, this.Location.Y + offset,
                        this.Width - borderWidth, this.Height - borderWidth);
                }
            }
            // Draw buttons
            foreach (Lorlerix.Mmi.BaseClasses.MmiButton button in buttonList)
            {
                // Buttons from the previous draw are disposed before new ones are made, so only
                // the current lines are held.
                button.Dispose();
            }
            buttonList.Clear();

            int fieldWidth = this.Width - (borderWidth * 2);
            nextLocation = this.Location;
            nextLocation.X += borderWidth;
            nextLocation.Y += borderWidth;            

            // Lines start inside the border and stack one Field.Height apart, each spanning the
            // inner width.
            for (int i = 0; i < lineCap; i++)
            {
                Lorlerix.Mmi.BaseClasses.MmiButton button = new Lorlerix.Mmi.BaseClasses.MmiButton();
                button.FontSize = Style.Instance.SmallFontSize;
                button.TextAlign = textAlignment;
                button.BackgroundColor = Style.Instance.BackgroundColorDelegate;
                button.TextColor = Style.Instance.ForegroundColorDelegate;
                // No borders or blur on the line buttons, so they read as plain text on the box
                // background.
                button.DrawSelectedBorder = false;
                button.DrawUnselectedBorder = false;
                button.BlurEnabled = false;

                buttonList.Add(button);
                button.Text = message[i];
                button.Height = Lorlerix.Mmi.BaseClasses.Field.Height;
                button.Width = fieldWidth;
                button.Location = nextLocation;
                button.Draw();

                nextLocation.Y += Lorlerix.Mmi.BaseClasses.Field.Height;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes any line buttons still held from the last Draw.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (buttonList != null)
                    {
                        foreach (Lorlerix.Mmi.BaseClasses.MmiButton button in this.buttonList)
                        {
                            button.Dispose();
                        }
                        buttonList.Clear();
                        buttonList = null;
                    }
                }

                this.disposed = true;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
