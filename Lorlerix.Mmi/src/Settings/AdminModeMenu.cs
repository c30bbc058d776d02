/*
 * Admin menu that shows five of the base grid's buttons and opens a submenu for the selected one
 * when ENTER is pressed. SetButtons fixes the count and captions, and MenuKeyDown maps each button
 * index to a submenu, so the two must keep the same order.
 */
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings
{
    /// <summary>
    /// Arrow-key movement comes from ButtonsPathMenu; this class only adds captions and the ENTER
    /// action.
    /// </summary>
    public class AdminModeMenu : ButtonsPathMenu
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="previousForm"></param>
        public AdminModeMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.Strings", Assembly.GetExecutingAssembly());

            SetName(LocaleGetString("Name"));

            SetButtons();
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            // Buttons is null once the base menu has been disposed, so the ENTER handling below
            // stops there.
            if (Buttons == null)
                return;



            if (e.KeyCode == (Keys)KEY.ENTER)
            {
                MmiMenu nMenu = null;

                if (Buttons[0].Selected)
                {
                    nMenu = new Lorlerix.Mmi.Settings.AdminMode.SystemSoftwareMenu(this);
                }
                else if (Buttons[1].Selected)
                {
                    nMenu = new Lorlerix.Mmi.Settings.AdminMode.CommissionMenu(this);
                }
                else if (Buttons[2].Selected)
                {
                    nMenu = new Lorlerix.Mmi.Settings.AdminMode.FactoryResetMenu(this);
                }
                else if (Buttons[3].Selected)
                {
                    nMenu = new Lorlerix.Mmi.Settings.AdminMode.FirmwareUpdateMenu(this);
                }
                else if (Buttons[4].Selected)
                {
                    nMenu = new Lorlerix.Mmi.Settings.AdminMode.LicenseMenu(this);
                }

                // The submenu is shown with this menu as its parent, and this menu is hidden, not
                // closed, so it still exists when a submenu such as FirmwareUpdateMenu calls
                // PreviousMenu.ShowMenu to come back.
                if (nMenu != null)
                {
                    nMenu.ShowMenu(this);
                    this.Hide();

                }
            }


           
        }

        private void SetButtons()
        {
            Configuration.Settings.LD5Mode opMode = Configuration.Settings.Instance.OperatingMode;

            // Five shows indexes 0 to 4, hides 5 and 6, and sets the enabled count to five, so the
            // arrow keys cycle over exactly these captions.
            SetLastButton(5);
            Buttons[0].Text = LocaleGetString("SystemSoftware");
            Buttons[1].Text = LocaleGetString("Commission");
            Buttons[2].Text = LocaleGetString("FactoryReset");
            Buttons[3].Text = LocaleGetString("FirmwareUpdate");
            Buttons[4].Text = LocaleGetString("License");
        }

    }
}
