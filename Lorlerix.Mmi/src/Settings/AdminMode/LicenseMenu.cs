using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings.AdminMode
{
    /// <summary>
    /// Implements the License menu for Admin mode
    /// </summary>
    public class LicenseMenu : PathMenu
    {
        #region Fields

        /// <summary>
        /// A license management widget
        /// </summary>
        private LicenseWidget licenseWidget;

        /// <summary>
        /// A notification widget
        /// </summary>
        private NotificationWidget notificationWidget;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="previousForm"></param>
        public LicenseMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            // The licence singleton is initialised before isValid is read further down.
            License.Instance.init();
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.License.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            licenseWidget = new LicenseWidget();
            licenseWidget.Location = new Point(3, 87);
            licenseWidget.Size = new Size(314, 150);
            licenseWidget.DigitSelected += new EventHandler(this.LicenseDigitSelected);
            licenseWidget.LicensePassed += new EventHandler(this.LicensePassed);

            notificationWidget = new NotificationWidget();
            notificationWidget.ParentLocation = new Point(0, 0);
            // The notification is sized to the whole menu, not to the licence widget.
            notificationWidget.ParentSize = base.Size;
            if (License.Instance.isValid == true)
            {
                // A valid licence opens the menu with the status message showing first.
                UpdateNotificationWidget();
            }
            else 
            {
                // Not required
                notificationWidget.Visible = false;
            }

        }
        #endregion Constructors

        #region Event Handling Methods

        /// <summary>
        /// Called when this form closes.  
        /// 
        /// It tidies up form fields (i.e. releases GDI 
        /// resources).
        /// </summary>
        public override void CloseMenu()
        {
            // Only DigitSelected is unsubscribed; the LicensePassed handler stays attached to the
            // widget until it is disposed.
            licenseWidget.DigitSelected -= new EventHandler(this.LicenseDigitSelected);
            licenseWidget.Dispose();
            base.CloseMenu();
        }

        /// <summary>
        /// The on paint method for this menu
        /// </summary>
        /// <param name="e">PainEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            DrawMenu();

            licenseWidget.Draw();
            notificationWidget.Draw();

            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        /// Method to handle key down events
        /// </summary>
        /// <param name="sender">the object which sent this event, as declared by the delegate type for this event.</param>
        /// <param name="e">Specifies the parameters for this event.</param>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // While the notification is showing, any key simply dismisses it and is passed neither
            // to the menu nor to the widget.
            if (notificationWidget.Visible == true)
            {
                notificationWidget.Visible = false;
                return;
            }

            base.MenuKeyDown(sender, e);
            // The key code is cast straight to KEY, which assumes both enumerations share their
            // values.
            licenseWidget.LicenseKeyDown((KEY)e.KeyCode);
            Invalidate();
        }
        /// <summary>
        /// Handles the LicenseDigitSelected event
        /// creates a new LicenseDigitMenu - sets it to show
        /// then hides this menu
        /// </summary>
        /// <param name="sender">the event sending object</param>
        /// <param name="e">system EventArgs</param>
        private void LicenseDigitSelected(object sender, EventArgs e)
        {
            // Create the Oem6 license digit menu
            LicenseDigitMenu licenseDigitMenu = new LicenseDigitMenu(this);
            // Show it so that it is tied back to this menu
            licenseDigitMenu.ShowMenu(this);
            // Hide this menu
            Hide();
        }

        /// <summary>
        /// Action method for when a license is passed to the widget
        /// Creates an enable heading alignment command
        /// </summary>
        /// <param name="sender">the event sending object</param>
        /// <param name="e">system EventArgs</param>
        private void LicensePassed(object sender, EventArgs e)
        {
            // Create the heading alignment command
            LicenseCommand command = new LicenseCommand(IXMETRA.Timer.UI, Proxies.Oem6OptionsMessageControl.ControlInstance, true);

            // The command removes itself from the manager when it completes, so it must be added
            // before Start.
            CommandManager.Instance.Add(command);

            // Start the command
            command.Start();
        }

        #endregion Event Hnadling Methods

        #region Methods

        /// <summary>
        /// Update the notification widget with the title and instuctions
        /// and make it visible
        /// </summary>
        private void UpdateNotificationWidget()
        {
            notificationWidget.SetMessage(new string[] {
                    LocaleGetString("LicenseStatus"),
                    "",
                    LocaleGetString("PressTick")});
            notificationWidget.Visible = true;
            Invalidate();
        }

        #endregion Methods
    }
}
