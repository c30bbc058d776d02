using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using System.Resources;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss
{
	/// <summary>
	/// The is the GNSS Menu. It allows the operator to view the GNSS status, 
	/// change the GNSS configuration and view the GNSS help.
	/// </summary>
	public class GnssMenu : ButtonsPathMenu
	{
		/// <summary>
		/// Specify the previous form.
		/// </summary>
		/// <param name="previousForm"></param>
		public GnssMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Strings", System.Reflection.Assembly.GetExecutingAssembly());

			SetName(LocaleGetString("Name"));
			SetButtons();
		}

		/// <summary>
		/// This event overrides the ButtonsPathMenu MenuKeyDown event to process the operators response before the button event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			// The base handler runs first so that selection movement is applied before ENTER is
			// checked against the selected button.
			base.MenuKeyDown(sender, e);
			
			// Without buttons there is nothing to select, so key handling stops here.
			if(Buttons == null)
			{
				return;
			}


			if((KEY)e.KeyCode == KEY.ENTER)
			{
				MmiMenu menu = null;
				// The button order here must match SetButtons: 0 is Status, 1 is Configuration and
				// 2 is Help.
				if(Buttons[0].Selected)
				{
					menu =  new StatusMenu(this);
				}
				else if(Buttons[1].Selected)
				{					
                    menu = new ConfigMenu(this);
				}
				else if(Buttons[2].Selected)
				{
					menu = new Help(this);
				}
               
                // This menu is hidden, not closed, so the child menu can return to it. Focus
                // restore is turned off while the child menu is shown.
                if (menu != null)
				{
					EnableRestoreFocus(false);
					menu.ShowMenu(this);
					Hide();
				}
			}
		}

        /// <summary>
        /// Sets the properties of the buttons.
        /// </summary>
        private void SetButtons()
        {
            //Set up last button
            SetLastButton(3); // starting from 0 there are four buttons

            //Button 1
            Buttons[0].Text = LocaleGetString("Status");

            //Button 2
            Buttons[1].Text = LocaleGetString("Configuration");

            //Button 3
            Buttons[2].Text = LocaleGetString("Help");
        }
	}
}
