namespace Lorlerix.Mmi.BaseClasses
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Button drawn onto the off-screen bitmap
    /// </summary>
    public class MmiButton : IDisposable
    {
        /// <summary>
        /// Course alignments for text fields in buttons
        /// </summary>
        public enum Align
        {
            /// <summary>
            /// Align left side
            /// </summary>
            Left,

            /// <summary>
            /// Center text
            /// </summary>
            Centre,

            /// <summary>
            /// Align right side
            /// </summary>
            Right
        }

        /// <summary>
        /// Gets default H- and W-margin for text in buttons
        /// </summary>
        public static int DefaultMargin
        {
            get { return defaultMargin; }
        }

        /// <summary>
        /// Private variables
        /// </summary>
        private static int defaultMargin = 4;

        /// <summary>
        /// Instance variables
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// The static margin is initialised before any instance exists, so new buttons start with
        /// 4.
        /// </summary>
        private int textMarginHeight = MmiButton.DefaultMargin;
        private int textMarginWidth = MmiButton.DefaultMargin;
        private int selectMarginHeight;
        private int selectMarginWidth;
        private Bitmap regularBitmap;
        private Bitmap selectedBitmap;
        private Bitmap pressedBitmap;
        private bool visible = true;
        private bool enabled = true;
        private Size size;
        private Point location;
        private string text;
        private float fontSize;
        private string fontName;
        private FontStyle fontType;
        private bool fixedSize;
        private Align textAlign;
        private bool selected;
        private int unselectedBorderWidth;
        private int selectedBorderWidth;
        private bool drawUnselectedBorder;
        private bool drawSelectedBorder;
        private GetColorDelegate backgroundColorDelegate;
        private GetColorDelegate textColorDelegate;
        private GetColorDelegate borderColorDelegate;

        // Control height for standard button corresponds to height of string text in standard font!

        // Value indicates if button needs redraw
        private bool dirty;

        /// <summary>
        /// Value indicates is button area of specified style shall be filled
        /// </summary>
        private bool fill;

        /// <summary>
        /// Indicates if blurring is used for button text
        /// </summary>
        private bool blurEnabled;

        /// <summary>
        /// Value indicates if transparent blurred text is enabled
        /// </summary>
        private bool transparent;

        /// <summary>
        /// true if there is an unerased oldText
        /// </summary>
        private bool mustEraseOldText;

        /// <summary>
        /// old text rect used for erasing before drawing if the text changes
        /// </summary>
        private Rectangle eraseOldTextRect;

        /// <summary>
        /// Constructor
        /// </summary>
        public MmiButton()
        {
            this.ForceTextSplit = false;

            fill = true;
            dirty = true;
            // Blurred text also requires Style.Instance.Blur to be set.
            blurEnabled = true;
            transparent = false;

            // Style.Instance must exist before any button is constructed.
            fontName = Style.Instance.FontName;

            fontSize = Style.Instance.SmallFontSize;
            fontType = FontStyle.Regular;

            textAlign = Align.Centre;

            textColorDelegate = Style.Instance.TextColorDelegate;
            backgroundColorDelegate = Style.Instance.BackgroundColorDelegate;

            unselectedBorderWidth = 2;
            selectedBorderWidth = 2;
            drawUnselectedBorder = false;
            // By default only the selected state draws a border.
            drawSelectedBorder = true;
            borderColorDelegate = Style.Instance.BorderColorDelegate;

            eraseOldTextRect.X = 0;
            eraseOldTextRect.Y = 0;
            eraseOldTextRect.Width = 0;
            eraseOldTextRect.Height = 0;
        }

        ~MmiButton()
        {
            // Called only by the finaliser. Dispose() suppresses it.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets or sets transparency (sets Button to transparent over his background)
        /// </summary>
        public bool TransParent
        {
            get { return this.transparent; }
            set { this.transparent = value; }
        }

        /// <summary>
        /// Gets standard height
        /// </summary>
        public int StandardHeight
        {
            // This is the measured height of the sample string plus a margin above and below. With
            // 16 px text and margin 4, it gives 24.
            get { return this.StandardTextHeight + (2 * textMarginHeight); }
        }

        /// <summary>
        /// Gets or sets height of vertical margin for text in standard buttons
        /// </summary>
        public int TextMarginHeight
        {
            get { return textMarginHeight; }
            set { textMarginHeight = value; }
        }

        /// <summary>
        /// Gets or sets width of horizontal margin for text in standard buttons
        /// </summary>
        public int TextMarginWidth
        {
            get { return textMarginWidth; }
            set { textMarginWidth = value; }
        }

        /// <summary>
        /// Gets or sets height of vertical margin for the selection border
        /// </summary>
        public int SelectMarginHeight
        {
            get { return selectMarginHeight; }
            set { selectMarginHeight = value; }
        }

        /// <summary>
        /// Gets or sets width of horizontal margin for the selection border
        /// </summary>
        public int SelectMarginWidth
        {
            get { return selectMarginWidth; }
            set { selectMarginWidth = value; }
        }

        /// <summary>
        /// Set background color. Does not affect selected bitmap.
        /// </summary>
        public GetColorDelegate BackgroundColor
        {
            set
            {
                backgroundColorDelegate = value;
                dirty = true;
            }
        }

        /// <summary>
        /// Set text color
        /// </summary>
        public GetColorDelegate TextColor
        {
            set
            {
                textColorDelegate = value;
                dirty = true;
            }
        }

        /// <summary>
        /// Set border color
        /// </summary>
        public GetColorDelegate BorderColor
        {
            set
            {
                borderColorDelegate = value;
                dirty = true;
            }
        }

        public Bitmap RegularBitmap
        {
            get { return regularBitmap; }
            set { regularBitmap = value; dirty = true; }
        }

        public Bitmap SelectedBitmap
        {
            get { return selectedBitmap; }
            // Unlike RegularBitmap, this setter does not mark the button dirty. The change shows
            // only after Dirty is set or a full redraw happens. The same holds for Location,
            // TextAlign, Visible and the font setters.
            set { selectedBitmap = value; }
        }

        public Bitmap PressedBitmap
        {
            get { return pressedBitmap; }
            set { pressedBitmap = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                dirty = true;
                // Enabling resets the text and border colours to the Style defaults, so colours
                // set earlier through TextColor or BorderColor are lost.
                if (enabled)
                {
                    textColorDelegate = Style.Instance.TextColorDelegate;
                    borderColorDelegate = Style.Instance.BorderColorDelegate;
                }
                else
                {
                    textColorDelegate = new GetColorDelegate(this.GetButtonDisabledColour);
                    borderColorDelegate = new GetColorDelegate(this.GetButtonDisabledColour);
                }
            }
        }

        /// <summary>
        /// Gets or sets if button is selected
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; dirty = true; }
        }

        public Size Size
        {
            get { return size; }
            set { size = value; fixedSize = true; }
        }

        public int Height
        {
            get { return size.Height; }
            set { size.Height = value; fixedSize = true; }
        }

        public int Width
        {
            get { return size.Width; }
            set { size.Width = value; fixedSize = true; }
        }

        public Point Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Gets or sets how text is aligned (left, centre, right)
        /// </summary>
        public Align TextAlign
        {
            get { return textAlign; }
            set { textAlign = value; }
        }

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    dirty = true;

                    // Once Size, Width or Height has been set, fixedSize stays true. After that,
                    // text changes neither resize the button nor erase the old text.
                    if (!fixedSize)
                    {
                        // erase Text if it has changed and is visible
                        if (visible)
                        {
                            mustEraseOldText = true;
                        }

                        // The width is measured in the regular style, but StandardHeight uses
                        // fontType. With text 60 px wide and the default margin of 4, the width
                        // becomes 68.
                        using (Font f = new Font(fontName, fontSize, FontStyle.Regular))
                        {
                            Size sz = OffScreen.Instance.MmiMeasureString(text, f);

                            this.size.Height = this.StandardHeight;
                            this.size.Width = sz.Width + (2 * textMarginWidth);
                        }
                    }
                }
            }
        }

        ///<summary>
        /// Gets or sets value indicating if to split text in code
        ///</summary>
        public bool ForceTextSplit { get; set; }

        /// <summary>
        /// Gets or sets size of font for text in 
        /// button.
        /// </summary>
        public float FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }

        /// <summary>
        /// Gets or sets font name for text in button.
        /// </summary>
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }

        /// <summary>
        /// Gets or sets font type (regular, italic, bold) for text in 
        /// button.
        /// </summary>
        public FontStyle FontType
        {
            get { return fontType; }
            set { fontType = value; }
        }

        /// <summary>
        /// Gets or sets value stating if button has border if not selected
        /// </summary>
        public bool DrawUnselectedBorder
        {
            get { return drawUnselectedBorder; }
            set { drawUnselectedBorder = value; }
        }

        /// <summary>
        /// Gets or sets value stating if button has border if selected
        /// </summary>
        public bool DrawSelectedBorder
        {
            get { return drawSelectedBorder; }
            set { drawSelectedBorder = value; }
        }

        /// <summary>
        /// Gets or sets width of border around selected button.
        /// </summary>
        public int SelectedBorderWidth
        {
            get { return selectedBorderWidth; }
            set { selectedBorderWidth = value; }
        }

        /// <summary>
        /// Gets or sets width of border around unselected button.
        /// </summary>
        public int UnselectedBorderWidth
        {
            get { return unselectedBorderWidth; }
            set { unselectedBorderWidth = value; }
        }

        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }

        public bool Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        public bool BlurEnabled
        {
            get { return blurEnabled; }
            set { blurEnabled = value; }
        }

        private int StandardTextHeight
        {
            get
            {
                int retVal = 0;

                using (Font f = new Font(fontName, fontSize, fontType))
                {
                    // A fixed sample string is measured so that the height does not depend on the
                    // button's text. A new Font is created on every read.
                    retVal = OffScreen.Instance.MmiMeasureString("STRING", f).Height;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Draw button on screen according to graphical context gx
        /// </summary>
        public void Draw()
        {
            // An invisible button returns with dirty left unchanged, so it is drawn once it
            // becomes visible again.
            if (!visible)
            {
                return;
            }

            // A full redraw requested by OffScreen overrides a clean state.
            if (!dirty && !OffScreen.Instance.RedrawAll)
            {
                // There is no need to redraw
                return;
            }

            // The area under the button is copied into regularBitmap only once, while
            // regularBitmap is still null. FillButton then repaints it as the background, which
            // makes the button look transparent. This must happen before anything is drawn into
            // the area. A later move or resize does not refresh the copy.
            if (transparent && regularBitmap == null)
            {
                // save background in bitmap
                regularBitmap = new Bitmap(this.Width, this.Height);
                using (Graphics g = Graphics.FromImage(regularBitmap))
                {
                    g.DrawImage(
                        OffScreen.Instance.Bitmap, 
                        new Rectangle(0, 0, this.Width, this.Height), 
                        new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height), 
                        GraphicsUnit.Pixel);
                }
            }

            // This runs only after a text change on a button without a fixed size. It repaints the
            // rectangle from the previous Draw, because the new size may be smaller. Before the
            // first Draw that rectangle is empty, so nothing is filled.
            if (mustEraseOldText)
            {
                // erase previous text before drawing the new text, because the new
                // text could be shorter than the old text and bits of the old text would
                // be left over
                Region eraseRegion = null;

                try
                {
                    eraseRegion = new Region(this.eraseOldTextRect);

                    mustEraseOldText = false;
                    OffScreen.Instance.Gx.Clip = eraseRegion;
                    this.FillButton(this.eraseOldTextRect);
                }
                finally
                {
                    if (eraseRegion != null)
                    {
                        eraseRegion.Dispose();
                    }
                }
            }

            {
                // set clip area for drawing operations to button area only
                Rectangle buttonRectangle = new Rectangle(this.Location.X, this.Location.Y, this.size.Width, this.size.Height);

                // save button rect for later erasing
                eraseOldTextRect = buttonRectangle;

                Region region = null;

                try
                {
                    region = new Region(buttonRectangle);
                    // Clipping to the button rectangle cuts off text that is wider or taller than
                    // the button, and text from words that do not fit.
                    OffScreen.Instance.Gx.Clip = region;

                    // Compose button
                    this.FillButton(buttonRectangle);

                    switch (textAlign)
                    {
                        case Align.Left:
                            LeftText();
                            break;

                        case Align.Centre:
                            CentreText();
                            break;

                        case Align.Right:
                            RightText();
                            break;
                    }

                    int borderWidth;
                    if (selected)
                    {
                        borderWidth = selectedBorderWidth;
                    }
                    else
                    {
                        borderWidth = unselectedBorderWidth;
                    }

                    if (borderWidth > 0)
                    {
                        // Draw border if required for the current selection state
                        if ((!this.selected && this.drawUnselectedBorder) || (this.selected && this.drawSelectedBorder))
                        {
                            // The pen is centred on the rectangle outline, so the rectangle is
                            // moved in by half the width to keep the stroke inside the button.
                            // With width 2 the rectangle starts 1 px in and is 2 px smaller. An
                            // odd width such as 3 uses offset 1.
                            int offset = borderWidth / 2;

                            using (Pen pen = new Pen(Style.Instance.GetButtonBorderColor(), borderWidth))
                            {
                                OffScreen.Instance.Gx.DrawRectangle(
                                    pen,
                                    this.Location.X + offset + selectMarginWidth, location.Y + offset + selectMarginHeight,
                                    this.Width - borderWidth - (2 * selectMarginWidth), this.Height - borderWidth - (2 * selectMarginHeight));
                            }
                        }
                    }

                    // clear clip
                    OffScreen.Instance.Gx.ResetClip();
                }
                finally
                {
                    if (region != null)
                    {
                        region.Dispose();
                    }
                }

                // This is reached only if drawing did not throw, so a failed draw leaves the
                // button dirty and it is redrawn next time.
                dirty = false;
            }
        }

        ///<summary>
        /// Draw Graphics directly onto screen
        ///</summary>
        ///<param name="screenObject"> Screen Object to Draw button onto(usually screen)</param>
        public void DrawImmediate(Control screenObject)
        {
            // Nothing is drawn unless the control has focus. The button is composed off-screen
            // first, then only its rectangle is copied to the control.
            if (screenObject.Focused)
            {
                Draw();
                OffScreen.Instance.DrawImage(
                    screenObject.CreateGraphics(),
                    new Rectangle(this.Location.X, this.Location.Y, Width, Height));
            }
        }

        /// <summary>
        /// Dispose Method (disposes unmanaged resources)
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose Method (disposes unmanaged resources)
        /// </summary>
        /// <param name="disposing">true if dispose commenced explicitly</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Draw background colour on the entire button with either its
        /// background colour or its bitmap (if one exists)
        /// </summary>
        private void FillButton(Rectangle buttonRect)
        {
            // the point of this is to ensure that the correct colour/bitmap is drawn
            // over the old text for a given state (i.e. selected/not selected) - erasing
            // might otherwise result in unwanted borders on the bitmaps or incorrect colours 
            // if a button is set from selected to not and has a different background colour

            // draw background colour
            if (fill)
            {
                using (SolidBrush b = new SolidBrush(backgroundColorDelegate()))
                {
                    OffScreen.Instance.Gx.FillRectangle(b, buttonRect);
                }
            }

            // A selected button falls back to the regular bitmap. Either bitmap is stretched to
            // the rectangle, over the fill colour if Fill is set.
            if (Selected)
            {
                // if button is selected, try to draw the selected bitmap. if the selected one doesn't exist,
                // use the regular bitmap
                if (selectedBitmap != null)
                {
                    Rectangle bitmapSource = new Rectangle(0, 0, selectedBitmap.Width, selectedBitmap.Height);
                    OffScreen.Instance.Gx.DrawImage(selectedBitmap, buttonRect, bitmapSource, GraphicsUnit.Pixel);
                }
                else if (regularBitmap != null)
                {
                    Rectangle bitmapSource = new Rectangle(0, 0, regularBitmap.Width, regularBitmap.Height);
                    OffScreen.Instance.Gx.DrawImage(regularBitmap, buttonRect, bitmapSource, GraphicsUnit.Pixel);
                }
            }
            else
            {
                // if the button is not selected, draw the regular bitmap
                if (regularBitmap != null)
                {
                    Rectangle bitmapSource = new Rectangle(0, 0, regularBitmap.Width, regularBitmap.Height);
                    OffScreen.Instance.Gx.DrawImage(regularBitmap, buttonRect, bitmapSource, GraphicsUnit.Pixel);
                }
            }
        }

        ///<summary>
        /// Print text left aligned on button (one line only, no splitting of text)
        ///</summary>
        private void LeftText()
        {
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Near;

                // xpos/ypos: left upper corner of text
                int xpos = (this.Location.X + textMarginWidth);
                int ypos = (this.Location.Y + textMarginHeight);

                // Draw text (possibly blurred background)
                if (Style.Instance.Blur && blurEnabled)
                {
                    // Draw blurred text
                    DrawBlurredText(text, xpos, ypos, format);
                }
                else
                {
                    // Draw normal text
                    DrawSharpText(text, xpos, ypos, format);
                }
            }
        }

        ///<summary>
        /// Print text right aligned on button (one line only, no splitting of text)
        ///</summary>
        private void RightText()
        {
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Far;

                // xpos/ypos: left upper corner of text
                int xpos = this.Location.X;
                int ypos = (this.Location.Y + textMarginHeight);

                // Draw text (possibly blurred background)
                if (Style.Instance.Blur && blurEnabled)
                {
                    // Draw blurred text
                    DrawBlurredText(text, xpos, ypos, format);
                }
                else
                {
                    // Draw normal text
                    DrawSharpText(text, xpos, ypos, format);
                }
            }
        }

        /// <summary>
        /// Print text centred on button, split into lines as needed
        /// </summary>
        private void CentreText()
        {
            List<string> textLines;

            if (Text == null)
            {
                return;
            }

            if (ForceTextSplit)
            {
                // Every word goes on its own line, whatever the width.
                textLines = new List<string>(Text.Split(' '));
            }
            else
            {
                textLines = GetTextLines();
            }

            using (Font textFont = new Font(this.FontName, this.FontSize, this.FontType))
            {
                Size mmiSize = OffScreen.Instance.MmiMeasureString(textLines[0], textFont);

                // all lines have same height
                int totalHeight = textLines.Count * mmiSize.Height;

                // vertical position of first line of text
                int yTextPos = ((this.Size.Height - totalHeight) / 2) + this.Location.Y;

                // horizontal position of first line of text
                foreach (string line in textLines)
                {
                    mmiSize = OffScreen.Instance.MmiMeasureString(line, textFont);

                    // Each line is centred on its own measured width.
                    int xTextPos = ((this.Size.Width - mmiSize.Width) / 2) + this.Location.X;

                    // Draw text (possibly blurred background)
                    if (Style.Instance.Blur && blurEnabled)
                    {
                        // Draw blurred text
                        DrawBlurredText(line, xTextPos, yTextPos, null);
                    }
                    else
                    {
                        // Draw normal text
                        DrawSharpText(line, xTextPos, yTextPos, null);
                    }

                    // next line...
                    yTextPos += mmiSize.Height;
                }
            }
        }

        ///<summary>
        /// Print text non-blurred on button
        ///</summary>
        ///<param name="text"> Text to print</param>
        ///<param name="xpos"> x-position for text</param>
        ///<param name="ypos"> y-position for texy</param>
        ///<param name="format"> string format for text (or null)</param>
        private void DrawSharpText(string text, int xpos, int ypos, StringFormat format)
        {
            using (Font textFont = new Font(FontName, FontSize, FontType))
            {
                using (SolidBrush textBrush = new SolidBrush(textColorDelegate()))
                {
                    if (format == null)
                    {
                        // Draw text at (xpos, ypos)
                        OffScreen.Instance.Gx.DrawString(text, textFont, textBrush, xpos, ypos);
                    }
                    else
                    {
                        // Draw formated text
                        RectangleF r = new RectangleF(xpos, ypos, size.Width - textMarginWidth, size.Height);
                        OffScreen.Instance.Gx.DrawString(text, textFont, textBrush, r, format);
                    }
                }
            }
        }

        ///<summary>
        /// Print text blurred on button
        ///</summary>
        ///<param name="text"> Text to print</param>
        ///<param name="xpos"> x-position for text</param>
        ///<param name="ypos"> y-position for texy</param>
        ///<param name="format"> string format for text (or null)</param>
        private void DrawBlurredText(string text, int xpos, int ypos, StringFormat format)
        {
            // Blur text in button by using orignal text color and object background
            Color textColor = textColorDelegate();
            // The background colour for the blend is read from one pixel at the middle of the
            // button's size, offset from the text origin and clamped to the last row and column of
            // the off-screen bitmap. Because FillButton has already run, this pixel shows the
            // button's own fill or bitmap, not what was under it before.
            int xpos2 = xpos + (size.Width / 2);
            int ypos2 = ypos + (size.Height / 2);

            Bitmap backgroundImage = OffScreen.Instance.Bitmap;
            if (xpos2 >= backgroundImage.Width - 1)
            {
                xpos2 = backgroundImage.Width - 1;
            }

            if (ypos2 >= backgroundImage.Height - 1)
            {
                ypos2 = backgroundImage.Height - 1;
            }

            // Start blurred text
            Color pixel = OffScreen.Instance.Bitmap.GetPixel(xpos2, ypos2);

            int r, g, b;
            // Color for main text
            r = ((int)(0.7 * textColor.R)) + ((int)(0.3 * pixel.R));
            g = ((int)(0.7 * textColor.G)) + ((int)(0.3 * pixel.G));
            b = ((int)(0.7 * textColor.B)) + ((int)(0.3 * pixel.B));
            Color middleColor = Color.FromArgb(r, g, b);

            // Color for border of text
            r = ((int)(0.4 * textColor.R)) + ((int)(0.6 * pixel.R));
            g = ((int)(0.4 * textColor.G)) + ((int)(0.6 * pixel.G));
            b = ((int)(0.4 * textColor.B)) + ((int)(0.6 * pixel.B));
            Color borderColor = Color.FromArgb(r, g, b);

            using (Font textFont = new Font(FontName, FontSize, FontType))
            {
                using (SolidBrush middleBrush = new SolidBrush(middleColor))
                {
                    using (SolidBrush borderBrush = new SolidBrush(borderColor))
                    {
                        if (format == null)
                        {
                            // Three passes: edge colour 2 px left, main colour at the position,
                            // then edge colour 2 px right. The last pass is drawn over the main
                            // one, which spreads the glyphs over 4 px.
                            xpos-=2;
                            OffScreen.Instance.Gx.DrawString(text, textFont, borderBrush, xpos, ypos);
                            xpos+=2;

                            OffScreen.Instance.Gx.DrawString(text, textFont, middleBrush, xpos, ypos);

                            xpos+=2;

                            OffScreen.Instance.Gx.DrawString(text, textFont, borderBrush, xpos, ypos);
                        }
                        else
                        {
                            // Draw formated text
                            RectangleF r2 = new RectangleF(xpos, ypos, size.Width - textMarginWidth, size.Height);
                            r2.X -= 2;
                            OffScreen.Instance.Gx.DrawString(text, textFont, borderBrush, r2, format);

                            r2.X += 2;
                            OffScreen.Instance.Gx.DrawString(text, textFont, middleBrush, r2, format);

                            r2.X += 2;
                            OffScreen.Instance.Gx.DrawString(text, textFont, borderBrush, r2, format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private helper function for proper text splitting in text lines
        /// according to button width
        /// </summary>
        /// <returns>Split text in lines</returns>
        private List<string> GetTextLines()
        {
            // First split in words
            string[] words = Text.Split(' ');
            List<string> lines = new List<string>();

            // Start with first word
            string textLine = words[0];
            using (Font textFont = new Font(this.FontName, this.FontSize, this.FontType))
            {
                for (int i = 1; i < words.Length; i++)
                {
                    Size mmiSize = OffScreen.Instance.MmiMeasureString(textLine, textFont);
                    Size mmiSize2 = OffScreen.Instance.MmiMeasureString(" " + words[i], textFont);

                    // Greedy wrapping against the full button width, with no text margin. A single
                    // word wider than the button stays alone on its own line and is clipped.
                    // Consecutive spaces produce empty words, which add a space.
                    if (mmiSize.Width + mmiSize2.Width > size.Width)
                    {
                        // New word exceeds max width of button.
                        // Hence, put away the existing textLine...
                        lines.Add(textLine);

                        // ...and start a new line with current word
                        textLine = words[i];
                    }
                    else
                    {
                        // Word can be append to existing textline
                        textLine = textLine + " " + words[i];
                    }
                }
            }

            // Last line gets added...
            lines.Add(textLine);

            return lines;
        }

        /// <summary>
        /// Used for both text and border while the button is disabled.
        /// </summary>
        private Color GetButtonDisabledColour()
        {
            return Color.Gray;
        }
    }
}
