/*
 * Presents a grid of sixteen hexadecimal characters, A to F then 0 to 9, for picking one digit of
 * a license number. The constructor fills the grid with 35 by 35 buttons in that order. On OK, the
 * chosen character is copied into the button currently selected on the shared License instance,
 * and then the base grid menu handles the key. OnPaint draws the menu frame and the grid
 * off-screen, then copies that image to the screen.
 */
using System.Resources;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using System.Windows.Forms.VisualStyles;

namespace Lorlerix.Mmi
{   /// <summary>
    /// Menu to configure License Number
    /// </summary>
    public class LicenseDigitMenu : GridMenu
    {

        #region COnstructor
        /// <summary>
        /// License Digit Menu
        /// Constructor
        /// </summary>
        public LicenseDigitMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {

            Resource = new ResourceManager("Lorlerix.Mmi.License.LicenseDigit.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));          
            
            Point p = GridWidget.Location;
            GridWidget.Location = p;
            GridWidget.ButtonSize = new Size(35, 35);

            // Letters are added before digits, so the grid order is A..F followed by 0..9.
            for (char c = 'A'; c <= 'F'; c++)
            {
                MmiButton button = new MmiButton();
                button.FontSize = Style.Instance.MediumFontSize;
                button.Text = c.ToString();
                GridWidget.AddField(button);
            }

            for (char c = '0'; c <= '9'; c++)
            {
                MmiButton button = new MmiButton();
                button.FontSize = Style.Instance.MediumFontSize;
                button.Text = c.ToString();
                GridWidget.AddField(button);
            }
        }
        #endregion
        #region Overriden Methods
        /// <summary>
        /// Menu On Paint
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            DrawMenu();

            GridWidget.Draw();
            // Copies the off-screen buffer to the form; nothing drawn above appears until this
            // runs.
            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        /// OK Button Pressed
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // The character is copied only when the menu has a previous menu and a grid. The key
            // is always passed on to the base class afterwards.
            if (PreviousMenu != null)
            {
                KEY hashKey = (KEY)e.KeyCode;
                if (hashKey == KEY.OK && GridWidget != null)
                {                
                    License.Instance.SelectedButton.Text = GridWidget.SelectedButton.Text;
                }
            }
            base.MenuKeyDown(sender, e);
        }

        #endregion
    }

}
