/*
 * Grid of 26 letter buttons, a to z, each 35 by 35 and drawn in the medium font. Pressing OK
 * copies the selected letter into the password's currently selected button before the base key
 * handling runs.
 */
namespace Lorlerix.Mmi
{
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.Mmi.BaseClasses;

    public class PasswordDigitMenu :
        GridMenu
    {
        public PasswordDigitMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Password.PasswordDigit.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            Point buttonOrigin = this.GridWidget.Location;

            this.GridWidget.Location = buttonOrigin;
            this.GridWidget.ButtonSize = new Size(35, 35);

            for (char c = 'a'; c <= 'z'; c++)
            {
                MmiButton button = new MmiButton();
                button.FontSize = Style.Instance.MediumFontSize;
                button.Text = c.ToString();
                this.GridWidget.AddField(button);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.DrawMenu();
            this.GridWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // The copy happens only when a previous menu exists. It runs before base.MenuKeyDown,
            // so the letter is stored before the base handler acts on the key.
            if (this.PreviousMenu != null)
            {
                KEY k = (KEY)e.KeyCode;

                if (k == KEY.OK && this.GridWidget != null)
                {
                    Password.Instance.SelectedButton.Text = this.GridWidget.SelectedButton.Text;
                }
            }

            base.MenuKeyDown(sender, e);
        }
    }
}
