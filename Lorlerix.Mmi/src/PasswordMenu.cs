using System;
using Lorlerix.Mmi.BaseClasses;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace Lorlerix.Mmi
{
	public class PasswordMenu : PathMenu
	{
		private PasswordWidget passwordWidget;                 // Password Widget.
		private MmiMenu nextForm;                              // One option after Password Menu, does not belongs the path

		public PasswordMenu(MmiMenu previousMenu, MmiMenu nextForm)
			: base(previousMenu)
		{
			// The password state is shared, so it is cleared before each new entry.
			Password.Instance.Reset();

			// Initialize the localisation.
			Resource = new ResourceManager("Lorlerix.Mmi.Password.Strings", Assembly.GetExecutingAssembly());
			SetName(LocaleGetString("Name"));

			this.nextForm = nextForm;

			// Initialize widgets.
			passwordWidget = new PasswordWidget();
			passwordWidget.Location = new Point(3, 87);
			passwordWidget.Size = new Size(314, 150);
			passwordWidget.DigitSelected += new EventHandler(this.PasswordDigitSelected);
			passwordWidget.PasswordPassed += new EventHandler(this.PasswordPassed);
		}

		/// <summary>
		/// Close this menu and dispose of this object.
		/// </summary>
		public override void CloseMenu()
		{
			// Remove event handler.
			passwordWidget.DigitSelected -= new EventHandler(this.PasswordDigitSelected);

			// Dispose widgets.
			passwordWidget.Dispose();

			base.CloseMenu();
		}

		///////////////////////////////
		// Protected Member Functions.
		///////////////////////////////

		/// <summary>
		/// Invokes the virtual painting method
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Menu first, widget over it, then the off-screen image is copied to the screen in one
			// step.
			DrawMenu();

			// Draw the password widget.
			passwordWidget.Draw();

			// Dump off screen image.
			OffScreen.Instance.DrawImage(e);
		}

		///////////////////////////////
		// Private Member Functions.
		///////////////////////////////

		/// <summary>
		/// Handle key pressing events
		/// </summary>
		protected override void MenuKeyDown(object sender, KeyEventArgs e)
		{
			// if previous menu not null (not Home)
			if (PreviousMenu != null)
			{
				// on Home or Back the next form is closed
				switch ((KEY)(byte)e.KeyCode)
				{
					// nextForm was built before the password was entered and is not shown on this
					// path, so it is closed here; Back does the same.
					case KEY.HOME: // If the user press home key
						nextForm.CloseMenu();
						break;

					case KEY.BACK: // If the user press back key
						nextForm.CloseMenu();
						break;
				}
			}

			// Base handling runs after nextForm is closed, and the widget then gets the same key.
			base.MenuKeyDown(sender, e);

			passwordWidget.PasswordKeyDown((KEY)(byte)e.KeyCode);

			// Repaints so the widget shows the key just handled.
			base.Invalidate();
		}

		/// <summary>
		/// Invokes the digit entry screen
		/// </summary>
		private void PasswordDigitSelected(object sender, EventArgs e)
		{

			PasswordDigitMenu passwordDigitMenu = new PasswordDigitMenu(this);
			passwordDigitMenu.ShowMenu(this);
			// Hidden, not closed, so the digit menu can return to it.
			Hide();
		}

		/// <summary>
		/// Invokes the next form if the password is valid
		/// </summary>
		private void PasswordPassed(object sender, EventArgs e)
		{
			// The next form is shown with this menu as owner before this one closes; the password
			// is reset afterwards so it is not kept for the next entry.
			nextForm.ShowMenu(this);
			CloseMenu();
			Password.Instance.Reset();
		}
	}
}
