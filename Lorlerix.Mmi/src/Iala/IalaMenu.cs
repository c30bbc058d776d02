/*
 * MF beacon menu with three buttons: Status, Configuration and Help. On OK, the selected button's
 * menu is created with this menu as its parent and shown, and this menu is hidden.
 */
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Iala
{
	/// <summary>
	/// The MF beacon menu opened from Home: the beacon status pages, its configuration and help.
	/// </summary>
	public class IalaMenu : ButtonsPathMenu
	{
		public IalaMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			Resource = new ResourceManager("Lorlerix.Mmi.Iala.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			SetButtons();
		}

		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			base.MenuKeyDown(sender, e);

			// While the buttons do not exist, OK does nothing.
			if (Buttons == null) return;

			if ((KEY)e.KeyCode == KEY.OK)
			{
				MmiMenu menu = null;

				if (Buttons[0].Selected)
				{
					menu = new StatusMenu(this);
				}
				else if (Buttons[1].Selected)
				{
					menu = new ConfigMenu(this);
				}
				else if (Buttons[2].Selected)
				{
					menu = new Help(this);
				}

				// When no button is selected, this menu stays showing.
				if (menu != null)
				{
					menu.ShowMenu(this);
					Hide();
				}
			}
		}

		private void SetButtons()
		{
			// Three buttons, indices 0 to 2, matching the tests in MenuKeyDown.
			SetLastButton(3);

			Buttons[0].Text = LocaleGetString("Status");
			Buttons[1].Text = LocaleGetString("Configuration");
			Buttons[2].Text = LocaleGetString("Help");
		}
	}
}
