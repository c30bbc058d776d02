/*
 * Measures and draws a column of strings aligned at one tab position. Add is called with every
 * string first, widening the space needed before and after the tab according to the mode. Draw
 * then places each string relative to the tab x, and DrawFromLeft treats x as the column's left
 * edge. Changing Mode or calling Reset clears the measurements.
 */
using System;
using System.Drawing;

namespace IXMETRA
{
    public class TextTab
    {
        private TextTabMode mode;
        private float before;
        private float after;

        public TextTab()
        {
            mode = TextTabMode.Left;
            this.Reset();
        }

        public void Reset()
        {
            before = 0;
            after = 0;
        }

        public void Add(Graphics g, Font font, string text)
        {
            if (String.IsNullOrEmpty(text))
                return;
            
            SizeF size = Utility.MeasureString(g, text, font);

            switch (mode)
            {
                case TextTabMode.Centre:
                    // Centre only resizes when the text is wider than the whole current span, and
                    // then splits it evenly: with before and after both 30, an 80-wide string sets
                    // each to 40.
                    if (size.Width > after + before)
                    {
                        after = (float)(0.5 * size.Width);
                        before = size.Width - after;
                    }
                    break;
                case TextTabMode.Right:
                    if (size.Width > before)
                        before = size.Width;
                    break;
                case TextTabMode.Point:
                    {
                        // The text is split at the index from Utility.PointDisplayEnd: the part
                        // before it counts toward before, and the rest counts toward after.
                        int endIndex = Utility.PointDisplayEnd(text);
                        // Index 0 puts the whole string after the tab, as in Left mode; an index
                        // at the end puts it all before, as in Right mode.
                        if (endIndex == 0)
                        {
                            if (size.Width > after)
                                after = size.Width;
                        }
                        else if (endIndex == text.Length)
                        {
                            if (size.Width > before)
                                before = size.Width;
                        }
                        else
                        {
                            float b = Utility.StringWidthF(g, text.Substring(0, endIndex), font);
                            // The after part is the full measured width less the prefix width, so
                            // both sides come from measurements in the same font.
                            float a = (float)(size.Width - b);
                            if (b > before)
                                before = b;
                            if (a > after)
                                after = a;
                        }
                    }
                    break;
                case TextTabMode.Left:
                default:
                    if (size.Width > after)
                        after = size.Width;
                    break;
            }
        }

        public void AddPadding(double extra)
        {
            // Padding grows both sides equally, so Width grows by twice extra.
            before += (float)extra;
            after += (float)extra;
        }

        public void Draw(Graphics g, Font font, IColour colour, float x, float y, string text)
        {
            if (String.IsNullOrEmpty(text))
                return;
            double width;
            switch (mode)
            {
                case TextTabMode.Centre:
                    width = Utility.StringWidth(g, text, font);
                    // Putting half the width left of x centres the string on the tab.
                    Utility.DrawString(g, text, font, colour.Brush,
                        x - width / 2.0, y);
                    break;
                case TextTabMode.Right:
                    width = Utility.StringWidth(g, text, font);
                    Utility.DrawString(g, text, font, colour.Brush,
                        x - width, y);
                    break;
                case TextTabMode.Point:
                    {
                        int endIndex = Utility.PointDisplayEnd(text);
                        if (endIndex == 0)
                        {
                            Utility.DrawString(g, text, font, colour.Brush, x, y);
                        }
                        else if (endIndex == text.Length)
                        {
                            width = Utility.StringWidth(g, text, font);
                            Utility.DrawString(g, text, font, colour.Brush,
                               x - width, y);
                        }
                        else
                        {
                            string before = text.Substring(0, endIndex);
                            double beforeWidth = Utility.StringWidth(g, before, font);
                            // Shifting left by the prefix width puts the split index exactly at x,
                            // matching the split used in Add.
                            Utility.DrawString(g, text, font, colour.Brush,
                                x - beforeWidth, y);
                        }
                    }
                    break;
                case TextTabMode.Left:
                default:
                    Utility.DrawString(g, text, font, colour.Brush, x, y);
                    break;
            }
        }

        public void DrawFromLeft(Graphics g, Font font, IColour colour, float x, float y, string text)
        {
            // Adding before turns the column's left edge into the tab position, since before is
            // the widest extent any measured string reaches left of the tab.
            this.Draw(g, font, colour, x + before, y, text);
        }

        public TextTabMode Mode
        {
            get { return mode; }
            // Measurements taken under one mode do not apply to another, so setting Mode clears
            // them.
            set { mode = value; Reset(); }
        }

        public float Before { get { return before; } }
        public float After { get { return after; } }
        public float Offset { get { return before; } }
        public float Width { get { return before + after; } }
    }
}
