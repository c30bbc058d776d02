/*
 * Asks the user to confirm a system reboot with No and Yes buttons. On Yes it arms a fallback
 * timer, shows a progress notification, and sends a save-configuration-and-reset script through
 * separate Commissioners to the GNSS receiver (when present) and to the L-band demodulator.
 * CurrentlyResetting counts the scripts still running: each start adds one and each completion
 * handler removes one. When the count reaches zero, the device reboots immediately. No returns to
 * the previous menu and closes this one.
 */
using System;
using System.Text;
using System.Resources;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using System.Threading;
using System.IO;
using Lorlerix.API.Device;
using Lorlerix.LD5.Common;

namespace Lorlerix.Mmi.Settings
{
    /// <summary>
    /// Reboot System Menu
    /// </summary>
    public class RebootMenu : ButtonsPathMenu
    {
        #region Private Variables
        private MmiButton confirmButton;

        /// <summary>
        /// Number of reset scripts started and not yet completed. When it reaches zero,
        /// CompleteCommissioning triggers the reboot.
        /// </summary>
        private int CurrentlyResetting;
        /// <summary>
        /// Each commissioner is kept so its completion handler can unsubscribe, and is set to null
        /// once its script completes.
        /// </summary>
        private Commissioner asterxCommissioner;
        private Commissioner oem6Commissioner;
        private Commissioner lbandCommissioner;
        private NotificationWidget notificationWidget;
        #endregion

        #region Constructor
        /// <summary>
        /// Reboot Menu Constructor
        /// </summary>
        public RebootMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.Reboot.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));
            SetButtons();

            confirmButton = new MmiButton();
            // Message area placed above the No and Yes buttons, which sit at y 190.
            confirmButton.Location = new Point(10, 90);
            confirmButton.Text = LocaleGetString("message");
            confirmButton.TextAlign = MmiButton.Align.Centre;
            confirmButton.Size = new Size(300, 100);


            // The notification is anchored at the top-left and sized to the whole menu. It stays
            // hidden until Yes is chosen.
            notificationWidget = new NotificationWidget();
            notificationWidget.ParentLocation = new Point(0, 0);
            notificationWidget.ParentSize = Size;
        }
        #endregion

        /// <summary>
        /// Close Menu
        /// </summary>
        public override void CloseMenu()
        {
            if (confirmButton != null)
            {
                // The confirm button is created here rather than through Buttons, so this menu
                // disposes it.
                confirmButton.Dispose();
            }

            base.CloseMenu();
        }

        /// <summary>
        /// Overrides the default OnPaint event handler for the form
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Marked dirty so the message is redrawn after the base menu on every paint. The
            // notification is drawn last so it sits on top before the buffer goes to the screen.
            confirmButton.Dirty = true;
            confirmButton.Draw();
            notificationWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        /// Menu Key Down
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);
            if (this.Buttons == null)
                return;
            else if ((KEY)e.KeyCode == KEY.OK)
            {
                #region NO
                // No: removes this menu from the path, shows the previous menu and closes this
                // one.
                if (Buttons[0].Selected)
                {
                    DelPath();
                    this.PreviousMenu.ShowMenu(this);
                    CloseMenu();
                }
                #endregion


                #region YES
                else if (Buttons[1].Selected)
                {
                    try
                    {
                        // The counter is reset before any script starts, because each completion
                        // decrements it.
                        CurrentlyResetting = 0;
                        // Schedules DoReboot after 20000 so the device still reboots if a script
                        // never reports completion.
                        IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(DoReboot), 20000);
                        // With GNSS present, two scripts run (receiver and L-band); otherwise only
                        // the L-band script runs.
                        if (HardwareVariant.GnssPresent)
                            UpdateNotificationWidget("Waiting for 2 of 2");
                        else
                            UpdateNotificationWidget("Waiting for 1 of 1");

                        notificationWidget.Visible = true;

                        // With GNSS present the counter reaches 2; the first completion leaves 1
                        // and only updates the message, and the second leaves 0 and reboots.
                        ResetOem6();

                        ResetLBand();


                    }
                    catch 
                    {
                    }
                }
                #endregion
            }
        }

        private void ResetAsteRx()
        {
            if (HardwareVariant.GnssPresent == false)
                return;

            CurrentlyResetting++;
            asterxCommissioner = new Commissioner(GnssDriver.Instance.GNSSDevice.Device, "AsteRx Device");
            asterxCommissioner.CommissioningComplete += new EventHandler(OnAsteRxCommissioningComplete);
            asterxCommissioner.StartScript(GetResetScript());
        }

        private void ResetOem6()
        {
            if (HardwareVariant.GnssPresent == false)
                return;

            // The counter is incremented before StartScript, so a completion from this script
            // cannot bring it below the number still running.
            CurrentlyResetting++;
            // OEM6 Script 
            // Start the pair of commands to save the configuration and reset receiver
            oem6Commissioner = new Commissioner(GnssDriver.Instance.GNSSDevice.Device, "Oem6 Device");
            oem6Commissioner.CommissioningComplete += new EventHandler(OnOem6CommissioningComplete);
            oem6Commissioner.StartScript(GetResetScript());
        }

        private void ResetLBand()
        {
            CurrentlyResetting++;
            // L-Band Script
            lbandCommissioner = new Commissioner((IDeviceDirect)Proxies.LBandDriver.Instance.Demodulator, "LBand Device");
            lbandCommissioner.CommissioningComplete += new EventHandler(OnLBandCommissioningComplete);
            lbandCommissioner.StartScript(GetResetScript());
        }

        private CommandScript GetResetScript()
        {
            // Runs two commands in order, SAVECONFIG then RESET, each expecting its own name in
            // the response. Each has a minimum interval of 10000 and a command timeout of 3,
            // within an overall script timeout of 15000.
            string fixedScript =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<script timeout=\"15000\">" +
                "  <command mininterval=\"10000\" timeout=\"3\">" +
                "     <message>SAVECONFIG</message>" +
                "     <response>SAVECONFIG</response>" +
                "  </command>" +
                "  <command mininterval=\"10000\" timeout=\"3\">" +
                "     <message>RESET</message>" +
                "     <response>RESET</response>" +
                "  </command>" +
                "</script>";
            // The XML is ASCII-encoded into a stream for the NMEA script loader. Each call builds
            // a fresh script, so each commissioner gets its own.
            MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(fixedScript));
            NMEACommissioningScript  script = new NMEACommissioningScript ();
            return script .LoadFromXML(stream);
        }

        private void OnAsteRxCommissioningComplete(object sender, EventArgs args)
        {
            asterxCommissioner.CommissioningComplete -= OnAsteRxCommissioningComplete;
            asterxCommissioner = null;
            CurrentlyResetting--;
            CompleteCommissioning();
        }

        private void OnOem6CommissioningComplete(object sender, EventArgs args)
        {
            // Detaches the handler and releases the commissioner, then counts this script as done.
            oem6Commissioner.CommissioningComplete -= OnOem6CommissioningComplete;
            oem6Commissioner = null;
            CurrentlyResetting--;
            CompleteCommissioning();
        }

        private void OnLBandCommissioningComplete(object sender, EventArgs args)
        {
            lbandCommissioner.CommissioningComplete -= OnLBandCommissioningComplete;
            lbandCommissioner = null;
            CurrentlyResetting--;
            CompleteCommissioning();
        }

        private void CompleteCommissioning()
        {
            // The message shows how many scripts are still running. While any remain, this only
            // updates the notification.
            UpdateNotificationWidget(String.Format("Waiting for {0} of 2", CurrentlyResetting));
            if (CurrentlyResetting > 0)
                return;

            // After the last script completes, this hides the notification, forces a full repaint,
            // and reboots without waiting for the timer.
            notificationWidget.Visible = false;
            OffScreen.Instance.RedrawAll = true;
            Invalidate();
            // OK No more waiting On, so reboot
            DoReboot(null, null);

        }

        private void DoReboot(object sender, EventArgs args)
        {
            // Both the fallback timer and the final completion reach the native reboot through
            // this method.
            RebootNativeMethods.Reboot();
        }

        private void UpdateNotificationWidget(String message)
        {
            // The notification shows two fixed lines followed by the progress line, then a repaint
            // is requested.
            string[] lines = { "Stopping cards.", "Please wait...", message };
            notificationWidget.SetMessage(lines);
            Invalidate();
        }
        /// <summary>
        /// Set Buttons
        /// </summary>
        private void SetButtons()
        {
            // Creates two buttons: index 0 is No on the left and index 1 is Yes on the right,
            // matching the checks in MenuKeyDown.
            SetLastButton(2);

            Buttons[0].Text = LocaleGetString("No");
            Buttons[0].Location = new Point(30, 190);
            Buttons[0].Size = new Size(100, 40);

            Buttons[1].Text = LocaleGetString("Yes");
            Buttons[1].Location = new Point(190, 190);
            Buttons[1].Size = new Size(100, 40);
        }
    }

}
