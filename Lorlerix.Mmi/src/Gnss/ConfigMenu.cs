/*
 * Top GNSS configuration menu with five buttons, each opening one sub-menu. The base class handles
 * key navigation first. On OK, the selected button's sub-menu is created with this menu as the
 * form it was opened from, shown, and this menu is hidden.
 */
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Gnss.Config;

namespace Lorlerix.Mmi.Gnss
{
    /// <summary>
    /// GNSS configuration menu: NMEA output, SBAS, PPS, heading offset and constellation channel.
    /// </summary>
    public class ConfigMenu : ButtonsPathMenu
    {
        public ConfigMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Config.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            SetButtons();
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);
            // There is nothing to open before the buttons exist.
            if (this.Buttons == null)
                return;

            if ((KEY)e.KeyCode == KEY.OK)
            {
                // The button index order must match SetButtons.
                MmiMenu form = null;

                if (Buttons[0].Selected)
                    form = new NmeaMenu(this);

                else if (Buttons[1].Selected)
                    form = new SBASConfigMenu(this);

                else if (Buttons[2].Selected)
                    form = new PPSMenu(this);

                else if (Buttons[3].Selected)
                    form = new HeadingConfigMenu(this);

                else if (Buttons[4].Selected)
                    form = new ChannelConfig(this);

                // When no button is selected, the menu stays as it is.
                if (form != null)
                {
                    // The sub-menu is shown before this menu hides.
                    form.ShowMenu(this);
                    Hide();
                }
            }
        }

        private void SetButtons()
        {
            // Five buttons, indices 0 to 4; the labels below and the tests in MenuKeyDown rely on
            // this count.
            SetLastButton(5);
            Buttons[0].Text = LocaleGetString("Nmea");
            Buttons[1].Text = LocaleGetString("SBAS");
            Buttons[2].Text = LocaleGetString("PPS");
            Buttons[3].Text = LocaleGetString("Heading");
            Buttons[4].Text = LocaleGetString("Channel");
        }
    }
}
