/*
 * Paints a help page: the path menu header, then HelpMessage wrapped into the area below the two
 * header lines. Setting HelpMessage invalidates the control, so the new text shows on the next
 * paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// A page of help text (HelpMessage) under the header. Back and Home leave it.
    /// </summary>
    public abstract class HelpMenu : PathMenu
    {
        private string helpMessage = string.Empty;

        public HelpMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            SetName("Help");
        }

        public string HelpMessage
        {
            get { return helpMessage; }
            set
            {
                helpMessage = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawMenu();

            int top;
            using (MmiButton sample = new MmiButton())
            {
                sample.FontSize = Style.Instance.SmallFontSize;
                // The header height is two standard small-font button heights, the same offset
                // DataMenu and GridMenu use.
                top = 2 * sample.StandardHeight;
            }

            // Leaves a 5-pixel margin on each side. For example, ScreenWidth 240, ScreenHeight 320
            // and top 40 give a 230×270 box at (5, 45).
            Rectangle textArea = new Rectangle(5, top + 5, ScreenWidth - 10, ScreenHeight - top - 10);
            using (SolidBrush background = new SolidBrush(Style.Instance.GetBackgroundColor()))
            using (SolidBrush text = new SolidBrush(Style.Instance.TextColorDelegate()))
            using (Font font = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
            {
                // The whole area below the header is cleared first, so nothing of a longer
                // previous message stays visible.
                OffScreen.Instance.Gx.FillRectangle(background, 0, top, ScreenWidth, ScreenHeight - top);
                OffScreen.Instance.Gx.DrawString(helpMessage, font, text, textArea);
            }

            OffScreen.Instance.DrawImage(e);
        }
    }
}
