/*
 * Shows the settings menu as six buttons. On OK it opens the submenu for the selected button,
 * passing this menu as the previous menu, and hides itself.
 */
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    public class SettingsMenu : ButtonsPathMenu
    {
        public SettingsMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Settings.Strings", System.Reflection.Assembly.GetExecutingAssembly());

            this.SetName(LocaleGetString("Name"));

            this.SetButtons();
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            if (Buttons == null)
            {
                return;
            }

            KEY key = (KEY)e.KeyCode;
            if (key == KEY.OK)
            {
                // next stays null when no listed button is selected, or for administration mode,
                // which is opened separately below.
                MmiMenu next = null;
                if (Buttons[0].Selected)
                {
                    next = new Settings.RoutingMenu(this);
                }
                else if (Buttons[1].Selected)
                {
                    next = new NetworkMenu(this);
                }
                else if (Buttons[2].Selected)
                {
                    next = new Settings.RebootMenu(this);
                }
                else if (Buttons[3].Selected)
                {
                    // Administration mode is reached through a PasswordMenu that receives the
                    // admin menu; the password menu is shown directly and next is left null.
                    Settings.AdminModeMenu secureAdminMode = new Settings.AdminModeMenu(this);
                    PasswordMenu enterPassword = new PasswordMenu(this, secureAdminMode);
                    enterPassword.ShowMenu(this);
                    this.Hide();
                }
                else if (Buttons[4].Selected)
                {
                    next = new Settings.MiscellaneousMenu(this);
                }
                else if (Buttons[5].Selected)
                {
                    next = new Settings.DiskModeMenu(this);
                }

                if (next != null)
                {
                    next.ShowMenu(this);
                    this.Hide();
                }
            }
        }

        private void SetButtons()
        {
            // These button indexes must match the checks in MenuKeyDown: 0 Routing, 1 Network, 2
            // Reboot, 3 administration mode, 4 Miscellaneous and 5 DiskMode.
            SetLastButton(6);
            Buttons[0].Text = LocaleGetString("Routing");
            Buttons[1].Text = LocaleGetString("Network");
            Buttons[2].Text = LocaleGetString("Reboot");
            Buttons[3].Text = LocaleGetString("AdministrationMode");
            Buttons[4].Text = LocaleGetString("Miscellaneous");
            Buttons[5].Text = LocaleGetString("DiskMode");
            Buttons[5].ForceTextSplit = true;
        }
    }
}
