/*
 * Asks the user to confirm commissioning with No and Yes buttons below a large message button. OK
 * on No returns to the previous menu; OK on Yes calls StartCommissioning on the home menu and
 * returns there. Both paths remove this menu's path entry and close it.
 */
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings.AdminMode
{
    public class CommissionMenu : ButtonsPathMenu
    {
        private BaseClasses.MmiButton confirmButton;

        public CommissionMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Settings.AdminMode.Commission.Strings", System.Reflection.Assembly.GetExecutingAssembly());

            this.SetName(LocaleGetString("Name"));
			
            this.SetButtons();

            // This button is not added to Buttons and serves only as a drawn message panel.
            confirmButton = new BaseClasses.MmiButton();
            confirmButton.Location = new System.Drawing.Point(10, 90);
            confirmButton.Text = LocaleGetString("message");
            confirmButton.TextAlign = BaseClasses.MmiButton.Align.Centre;
            confirmButton.Size = new System.Drawing.Size(300, 100);
        }

        public override void CloseMenu()
        {
            if (confirmButton != null)
            {
                confirmButton.Dispose();
            }
            base.CloseMenu();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            // The button is marked dirty on every paint so it is redrawn over the base menu before
            // the off-screen image is shown.
            confirmButton.Dirty = true;
            confirmButton.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The base handler runs first; the OK handling below then reads which button is
            // selected.
            base.MenuKeyDown(sender, e);

            if (Buttons == null)
            {
                return;
            }

            KEY key = (KEY)e.KeyCode;
            if (key == KEY.OK)
            {
                if (Buttons[0].Selected)
                {
                    this.DelPath();
                    PreviousMenu.ShowMenu(this);
                    this.CloseMenu();
                }
                else if (Buttons[1].Selected)
                {
                    ((HomeMenu)MmiMenu.HomeMenu).StartCommissioning();
                    this.DelPath();
					MmiMenu.HomeMenu.ShowMenu(this);
					this.CloseMenu();
                }
            }
        }

        private void SetButtons()
        {
            // There are two buttons, both 100 by 40: index 0 is No on the left and index 1 is Yes
            // on the right.
            SetLastButton(2);
            Buttons[0].Text = LocaleGetString("No");
            Buttons[0].Location = new System.Drawing.Point(30, 190);
            Buttons[0].Size = new System.Drawing.Size(100, 40);
            Buttons[1].Text = LocaleGetString("Yes");
            Buttons[1].Location = new System.Drawing.Point(190, 190);
            Buttons[1].Size = new System.Drawing.Size(100, 40);
        }
    }
}
