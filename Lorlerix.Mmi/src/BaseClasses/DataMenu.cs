using System.Drawing;
using System.Windows.Forms;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// A menu that shows a list of named values (DataWidget) under the header, with a popup list
    /// (PopupWidget) and a digit editor (DigitsWidget) for changing one of them. Keys go to the
    /// popup or the digit editor while one is open, else to the data widget; keys none of them
    /// use (Back, Home, backlight) go to the path menu.
    /// </summary>
    public abstract class DataMenu : PathMenu
    {
        private bool disposed;
        private DataWidget dataWidget;
        private PopupWidget popupWidget;
        private DigitsWidget digitsWidget;
        private IncrementWidget incrementWidget;

        public DataMenu()
            : base()
        {
            InitializeWidgets();
        }

        public DataMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            InitializeWidgets();
        }

        public DataWidget DataWidget
        {
            get { return dataWidget; }
        }

        public PopupWidget PopupWidget
        {
            get { return popupWidget; }
        }

        public DigitsWidget DigitsWidget
        {
            get { return digitsWidget; }
        }

        public IncrementWidget IncrementWidget
        {
            get { return incrementWidget; }
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            KEY key = (KEY)(byte)e.KeyCode;
            bool handled;

            if (popupWidget.Visible)
            {
                handled = popupWidget.PopupWidgetKeyDown(key);
            }
            else if (digitsWidget.Visible)
            {
                handled = digitsWidget.DigitsWidgetKeyDown(key);
            }
            else
            {
                handled = dataWidget.DataWidgetKeyDown(key);
            }

            if (handled)
            {
                Lorlerix.Mmi.Backlight.Backlight.Instance.ResetAutoDimCountdown();
            }
            else
            {
                base.MenuKeyDown(sender, e);
            }

            if (!IsDisposed)
            {
                Invalidate();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    dataWidget.Dispose();
                    popupWidget.Dispose();
                    digitsWidget.Dispose();
                    incrementWidget.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The widgets fill the screen below the two header lines.
        /// </summary>
        private void InitializeWidgets()
        {
            int top;
            using (MmiButton sample = new MmiButton())
            {
                sample.FontSize = Style.Instance.SmallFontSize;
                top = 2 * sample.StandardHeight;
            }

            dataWidget = new DataWidget();
            dataWidget.Location = new Point(0, top);
            dataWidget.Size = new Size(ScreenWidth, ScreenHeight - top);

            popupWidget = new PopupWidget();
            popupWidget.ParentSize = dataWidget.PageSize;
            popupWidget.ParentLocation = dataWidget.PageLocation;

            digitsWidget = new DigitsWidget();
            digitsWidget.ParentSize = dataWidget.PageSize;
            digitsWidget.ParentLocation = dataWidget.PageLocation;

            incrementWidget = new IncrementWidget();
            incrementWidget.Location = dataWidget.Location;
            incrementWidget.Size = dataWidget.Size;
        }
    }
}
