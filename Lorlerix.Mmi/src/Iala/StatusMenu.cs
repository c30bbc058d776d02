using System.Resources;
using System.Reflection;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Iala.Status;
using System.Windows.Forms;

namespace Lorlerix.Mmi.Iala
{
	public class StatusMenu : ButtonsPathMenu
	{
		///////////////////////////
		// PUBLIC DATA
		///////////////////////////
		/// <summary>
		/// StatusMenu Constructor
		/// </summary>
		public StatusMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			// Initialize the localisation.
			Resource = new ResourceManager("Lorlerix.Mmi.Iala.Status.Strings", Assembly.GetExecutingAssembly());
			// Resource must be assigned before this, since the name is looked up through it.
			SetName(LocaleGetString("Name"));

			// Initialise the Button property
			SetButtons();
		}

		///////////////////////////
		// PRIVATE DATA
		///////////////////////////

		/// <summary>
		/// Handle key pressing events
		/// </summary>
		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			//-- put focus
			base.MenuKeyDown(sender, e);

			// Check if no forms item we need to stop the function 
			if (Buttons == null) return;

			// User press the Key
			switch ((KEY)(byte)e.KeyCode)
			{
				// The key code is cut to its low byte before it is compared with KEY values.
				case KEY.OK: // If the user press OK
					{
						// Stays null when no button is selected, and then OK does nothing.
						MmiMenu menu = null;

						// if the user select the Module Information
						if (Buttons[0].Selected)
						{
							// Button indexes here must match the texts set in SetButtons.
							menu = new ModuleInfoMenu(this);
						}
						// if the user select the Device status
						else if (Buttons[1].Selected)
						{
							menu = new DeviceStatusMenu(this);
						}

						// Process the selected opition
						if (menu != null)
						{
							// The new menu gets this one as its previous form; this menu is only
							// hidden, not closed, so it can be shown again.
							menu.ShowMenu(this);
							Hide();
						}

					} // End OK
					break;
			}
		}

		/// <summary>
		/// Place the buttons and their strings to there positions
		/// </summary>
		private void SetButtons()
		{
			SetLastButton(2);

			// Module Information
			Buttons[0].Text = LocaleGetString("ModuleInfo");

			// Device status
			Buttons[1].Text = LocaleGetString("DeviceStatus");
		}
	}
}
