/*
 * Two-button L-band status menu. When OK is pressed, the first button opens module information and
 * the second opens device status; the new menu is shown with this one as its parent, and then this
 * one is hidden.
 */
namespace Lorlerix.Mmi.Lband
{
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Lband.Status;

    public class StatusMenu :
        ButtonsPathMenu
    {
        public StatusMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            this.Resource = new ResourceManager("Lorlerix.MMI.Lband.Status.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.SetButtons();
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            // Base handling runs first. With no buttons there is nothing to select, so the method
            // returns.
            if (this.Buttons == null)
                return;

            if ((KEY)e.KeyCode == KEY.OK)
            {
                MmiMenu nextMenu = null;

                if (this.Buttons[0].Selected)
                {
                    nextMenu = new Lorlerix.Mmi.Lband.Status.ModuleInfoMenu(this);
                }
                else if (this.Buttons[1].Selected)
                {
                    nextMenu = new Lorlerix.Mmi.Lband.Status.DeviceStatusMenu(this);
                }

                // With no button selected there is no navigation, and this menu stays shown.
                if (nextMenu != null)
                {
                    nextMenu.ShowMenu(this);
                    this.Hide();
                }
            }
        }

        private void SetButtons()
        {
            this.SetLastButton(2);

            this.Buttons[0].Text = this.LocaleGetString("ModuleInformation");
            this.Buttons[1].Text = this.LocaleGetString("DeviceStatus");
        }
    }
}
