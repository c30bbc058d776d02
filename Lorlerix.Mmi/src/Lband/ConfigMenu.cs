using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Lband.Config;

namespace Lorlerix.Mmi.Lband
{
	public class ConfigMenu : ButtonsPathMenu
	{
		// Constructor
		public ConfigMenu(MmiMenu previousForm)
			: base(previousForm)
		{
			// Initialize the localisation.
			Resource = new ResourceManager("Lorlerix.Mmi.Lband.Config.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			// Initialise the Button property
			SetButtons();
		}

		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			//-- put focus
			base.MenuKeyDown(sender, e);

			// Check if no forms item we need to stop the function 
			if (Buttons == null) return;

			// User press the Key
			switch ((KEY)(byte)e.KeyCode)
			{
				case KEY.OK: // If the user press OK
				{
					MmiMenu menu = null;

					// if the user selects the the RtcmSelectionMenu
					if (Buttons[MenuButtonID.RtcmStreamStations].Selected)
					{
						menu = new RtcmSelectionMenu(this);
					}
					// if the user selects the Beam Selection Menu
					else if (Buttons[MenuButtonID.BeamSelection].Selected)
					{
						menu = new BeamSelectionMenu(this);
					}
					// if the user selects the Receiver Menu
					else if (Buttons[MenuButtonID.Receiver].Selected)
					{
						menu = new ReceiverMenu(this);
					}
					// Otherwise, no more options

					// Process the selected opition
					if (menu != null)
					{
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
			SetLastButton(MenuButtonID.Receiver + 1);

			Buttons[MenuButtonID.RtcmStreamStations].Text = LocaleGetString("RtcmReference");
			Buttons[MenuButtonID.BeamSelection].Text = LocaleGetString("BeamSelection");
			Buttons[MenuButtonID.Receiver].Text = LocaleGetString("Receiver");

		}


		///////////////////////////
		// PRIVATE DATA
		///////////////////////////

		/// <summary>
		/// Our Button enumeration, sets the button positions.
		/// </summary>
		private static class MenuButtonID
		{
			public const int RtcmStreamStations = 0;
			public const int BeamSelection = 1;
			public const int Receiver = 2;
		}
	}
}
