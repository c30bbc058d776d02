/*
 * Shows a three-button menu for NMEA output and opens the chosen submenu when OK is pressed. The
 * first two buttons open a sentence filter menu for the COM1 or COM2 port, found through the GNSS
 * device's control object, each with its own localized title. The third button opens the NMEA
 * configuration menu. Button labels come from the resource strings loaded in the constructor, so
 * the resource manager must be set before SetButtons runs.
 */
namespace Lorlerix.Mmi.Gnss.Config
{
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.API.GNSSDevice;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;
    using Lorlerix.NBFLogger;

    public class NmeaMenu :
        ButtonsPathMenu
    {
        public NmeaMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            this.Resource = new ResourceManager("Lorlerix.MMI.Gnss.Config.NmeaMenu.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.SetButtons();
        }

        /// <summary>
        /// The base handler runs first on every key. Only OK leads to navigation, and the selected
        /// button decides where it goes.
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            if (this.Buttons == null)
                return;

            if ((KEY)e.KeyCode == KEY.OK)
            {
                MmiMenu nextMenu = null;

                if (this.Buttons[0].Selected)
                {
                    nextMenu = new NmeaFilterMenu(this, GnssDriver.Instance.GNSSDevice.Control.Port.Find("COM1"), LocaleGetString("NmeaFilterTitleA"));
                }
                else if (this.Buttons[1].Selected)
                {
                    nextMenu = new NmeaFilterMenu(this, GnssDriver.Instance.GNSSDevice.Control.Port.Find("COM2"), LocaleGetString("NmeaFilterTitleB"));
                }

                else if (this.Buttons[2].Selected)
                {
                    nextMenu = new NmeaConfigMenu(this);
                }

                // With no button selected nothing opens and this menu stays visible. Otherwise the
                // new menu is shown with this one as its parent, and then this one is hidden.
                if (nextMenu != null)
                {
                    nextMenu.ShowMenu(this);
                    this.Hide();
                }
            }
        }

        private void SetButtons()
        {
            this.Buttons[0].Text = this.LocaleGetString("NmeaSentenceFilterA");
            this.Buttons[1].Text = this.LocaleGetString("NmeaSentenceFilterB");
            this.Buttons[2].Text = this.LocaleGetString("NmeaConfig");

            this.SetLastButton(3);
        }
    }
}
