/*
 * Draws two filled arrow triangles near the right edge of the widget's area onto the shared
 * off-screen graphics, but only while visible.
 */
using System.Drawing;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Up and down arrows beside a value that can be stepped. Drawn only while Visible.
    /// </summary>
    public class IncrementWidget : BaseWidget
    {
        private bool visible;

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Draw paints nothing while hidden, so each change flags a full redraw to bring
                // the screen into line.
                OffScreen.Instance.RedrawAll = true;
            }
        }

        public void Draw()
        {
            if (!visible)
            {
                return;
            }

            // Example: at Y 0 with height 40, middle is 20. The up arrow spans Y 5 to 15 and the
            // down arrow Y 25 to 35, each 10 pixels wide and starting 15 pixels from the right
            // edge.
            int x = Location.X + Width - 15;
            int middle = Location.Y + (Height / 2);
            Point[] up = { new Point(x, middle - 5), new Point(x + 5, middle - 15), new Point(x + 10, middle - 5) };
            Point[] down = { new Point(x, middle + 5), new Point(x + 5, middle + 15), new Point(x + 10, middle + 5) };

            using (SolidBrush arrow = new SolidBrush(Style.Instance.GetArrowColor()))
            {
                OffScreen.Instance.Gx.FillPolygon(arrow, up);
                OffScreen.Instance.Gx.FillPolygon(arrow, down);
            }
        }
    }
}
