/*
 * Shows a grid of buttons below the two header lines and routes keys to it. OK leaves at once when
 * there is a previous menu. Other keys go to GridWidget first, and only the keys it doesn't handle
 * reach PathMenu.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// A menu that shows a grid of buttons (GridWidget) under the header to pick one from. The
    /// arrows move the selection; OK returns to the previous menu once the subclass has taken
    /// the selected button.
    /// </summary>
    public abstract class GridMenu : PathMenu
    {
        private bool disposed;
        private GridWidget gridWidget;

        public GridMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            int top;
            using (MmiButton sample = new MmiButton())
            {
                sample.FontSize = Style.Instance.SmallFontSize;
                // Two button heights cover the header lines. For example, a standard height of 20
                // gives a top of 40, so the grid starts at 45 after the 5-pixel gap.
                top = 2 * sample.StandardHeight;
            }

            gridWidget = new GridWidget();
            gridWidget.Location = new Point(0, top + 5);
            gridWidget.Size = new Size(ScreenWidth, ScreenHeight - top - 5);
        }

        public GridWidget GridWidget
        {
            get { return gridWidget; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawMenu();
            gridWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            KEY key = (KEY)(byte)e.KeyCode;

            // OK is checked before the grid, so the grid widget never sees it here; with no
            // previous menu, OK falls through to the grid.
            if (key == KEY.OK && PreviousMenu != null)
            {
                DelPath();
                PreviousMenu.ShowMenu(this);
                CloseMenu();
                return;
            }

            if (gridWidget.GridWidgetKeyDown(key))
            {
                Lorlerix.Mmi.Backlight.Backlight.Instance.ResetAutoDimCountdown();
                // Only a key the grid handles resets the backlight countdown and repaints.
                Invalidate();
            }
            else
            {
                base.MenuKeyDown(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    gridWidget.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
