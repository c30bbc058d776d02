/*
 * Shows a two-button menu whose labels come from the Lband string resources. When OK is pressed,
 * the selected button opens the status menu or the configuration menu, which is shown with this
 * menu as its parent, and then this menu hides.
 */
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
	/// <summary>
	/// The L-band menu opened from Home: the L-band status pages and the L-band configuration.
	/// </summary>
	public class LbandMenu : ButtonsPathMenu
	{
		public LbandMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			Resource = new ResourceManager("Lorlerix.Mmi.Lband.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			SetButtons();
		}

		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			base.MenuKeyDown(sender, e);

			if (Buttons == null) return;

			if ((KEY)e.KeyCode == KEY.OK)
			{
				MmiMenu menu = null;

				if (Buttons[0].Selected)
				{
					menu = new Lband.StatusMenu(this);
				}
				else if (Buttons[1].Selected)
				{
					menu = new Lband.ConfigMenu(this);
				}

				// If neither button is selected, no menu is built and the key press changes
				// nothing.
				if (menu != null)
				{
					menu.ShowMenu(this);
					// ShowMenu comes before Hide so that the next menu is up before this one
					// leaves the screen.
					Hide();
				}
			}
		}

		private void SetButtons()
		{
			SetLastButton(2);

			Buttons[0].Text = LocaleGetString("Status");
			Buttons[1].Text = LocaleGetString("Configuration");
		}
	}
}
