using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// The one back buffer every menu draws into: a 320x240 bitmap and its Graphics. A menu draws
    /// its parts into Gx, then copies the bitmap to the screen in OnPaint. RedrawAll asks the parts
    /// for a full redraw (background included); a full copy to the screen clears it.
    /// </summary>
    public sealed class OffScreen
    {
        public const int Width = 320;
        public const int Height = 240;

        private static readonly OffScreen instance = new OffScreen();

        private Bitmap bitmap;
        private Graphics gx;
        private bool redrawAll;

        static OffScreen()
        {
        }

        private OffScreen()
        {
            bitmap = new Bitmap(Width, Height);
            gx = Graphics.FromImage(bitmap);
            redrawAll = true;
        }

        public static OffScreen Instance
        {
            get { return instance; }
        }

        public Bitmap Bitmap
        {
            get { return bitmap; }
        }

        public Graphics Gx
        {
            get { return gx; }
        }

        public bool RedrawAll
        {
            get { return redrawAll; }
            set { redrawAll = value; }
        }

        /// <summary>
        /// Copies the whole buffer to the control being painted.
        /// </summary>
        public void DrawImage(PaintEventArgs e)
        {
            e.Graphics.DrawImage(bitmap, 0, 0);
            redrawAll = false;
        }

        /// <summary>
        /// Copies one rectangle of the buffer to the same place on the given surface.
        /// </summary>
        public void DrawImage(Graphics g, Rectangle rect)
        {
            using (g)
            {
                g.DrawImage(bitmap, rect, rect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Size of a text in the given font, as drawn into the buffer.
        /// </summary>
        public Size MmiMeasureString(string text, Font font)
        {
            SizeF size = gx.MeasureString(text, font);
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }
    }
}
