/*
 * Builds the IALA configuration menu from Mode, an optional Receiver button, Channel and Station.
 * SetButtons sizes the list from the hardware configuration and uses the proxy's operating mode to
 * decide whether Channel and Station can be reached. SetButtons reruns whenever the proxy raises
 * OperatingModeChanged; the constructor subscribes to that event and CloseMenu unsubscribes.
 * MenuKeyDown maps the selected button to a sub-menu using the same numButtons-based indices, so
 * both methods must agree on the layout.
 */
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Iala.Config;
using Lorlerix.Mmi.Proxies;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.LD5.Common;

namespace Lorlerix.Mmi.Iala
{
    /// <summary>
    /// Iala Configuration Menu
    /// </summary>
    public class ConfigMenu : ButtonsPathMenu
    {
        #region Private Variables
        /// <summary>
        /// Four buttons by default. SetButtons lowers this to 3 for hardware without the Receiver
        /// button, which shifts Channel and Station to indices 1 and 2.
        /// </summary>
        private int numButtons = 4;
        #endregion

        #region Constructor
        /// <summary>
        /// Iala Config Menu
        /// Constructor
        /// </summary>
        public ConfigMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Iala.Config.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            SetButtons();

            IalaDriver.Instance.Proxy.OperatingModeChanged += new DataUpdateHandler(Proxy_OperatingModeChanged);
        }
        #endregion

        /// <summary>
        /// Close Menu
        /// </summary>
        public override void CloseMenu()
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method. Without this, the proxy would keep calling into the closed menu.
            IalaDriver.Instance.Proxy.OperatingModeChanged -= new DataUpdateHandler(Proxy_OperatingModeChanged);
            base.CloseMenu();
        }

        /// <summary>
        /// Menu Key Down Event
        /// Navigates To another Sub Menu
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);
            if (this.Buttons == null)
                return;

            else if ((KEY)e.KeyCode == KEY.OK)
            {
                MmiMenu form = null;

                // With four buttons the layout is 0 Mode, 1 Receiver, 2 Channel, 3 Station. With
                // three it is 0 Mode, 1 Channel, 2 Station. That is why the Receiver test also
                // requires numButtons == 4; otherwise index 1 falls through to the Channel check.
                if (Buttons[0].Selected)
                    form = new ModeMenu(this);

                else if (Buttons[1].Selected && numButtons == 4)
                    form = new ReceiverMenu(this);

                else if (Buttons[numButtons-2].Selected)
                {
                    // The tuner opens only when at least one channel exists. Otherwise form stays
                    // null and this menu stays shown.
                    if (IalaDriver.Instance.Proxy.ChannelCount > 0)
                    {
                        // Channel 0 is monitored while the tune configuration is built and the
                        // ManualTune form is constructed; the monitors are stopped right
                        // afterwards.
                        IalaDriver.Instance.Proxy.StartChannelMonitor(0);

                        ManualTune.Configuration configuration = new ManualTune.Configuration();
                        configuration.ChannelCollection = IalaDriver.Instance.Proxy;
                        configuration.UpdateChannelIndex = 0;
                        // Passes a tuning range of 283.5 to 325.0 and bounds of 200.0 to 399.5,
                        // displayed in kHz with one decimal place (F1).
                        configuration.MinimumFrequency = 283.5;
                        configuration.MaximumFrequency = 325.0;
                        configuration.MinimumBoundsValue = 200.0;
                        configuration.MaximumBoundsValue = 399.5;
                        configuration.DisplayUnits = "kHz";
                        configuration.DisplayFormat = "F1";
                        configuration.TransmissionRates = new int[] {50,100,200};
                        form = new ManualTune(this, LocaleGetString("Channel"), configuration);

                        IalaDriver.Instance.Proxy.StopChannelMonitors(); // always stop the channel config monitor
                    }
                }

                else if (Buttons[numButtons-1].Selected)
                    form = new StationSelectionMenu(this);

                if (form != null)
                {
                    form.ShowMenu(this);
                    Hide();
                }              
            }
        }

        /// <summary>
        /// Overrides the default OnPaint event handler for the form
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Forces a full redraw so the Channel and Station border changes made by SetButtons
            // appear on screen.
            OffScreen.Instance.RedrawAll = true; //required as we are toggling 2 new buttons active/inactive
            base.OnPaint(e);
        }

        private void SetButtons()
        {
            // The comparison ignores case, so "manual" also counts as MANUAL mode.
            bool allowChannelAndStation = string.Compare(IalaDriver.Instance.Proxy.OperatingMode, "MANUAL", true) == 0; 

            if (HardwareVariant.Configuration == HardwareConfiguration.SingleSeptentrio ||
                HardwareVariant.Configuration == HardwareConfiguration.Lbr1Only)
            {
                numButtons=3;
            }
            SetLastButton(numButtons);

            // In non-manual mode only the first numButtons-2 buttons can be navigated to: Mode and
            // Receiver with four buttons, or Mode alone with three.
            if (allowChannelAndStation)
                SetLastEnabledButton(numButtons); // allow navigation to channel and station buttons
            else
                SetLastEnabledButton(numButtons - 2); // only allow mode and receiver buttons

            Buttons[0].Text = LocaleGetString("Mode");
            if (numButtons == 4)
            {
                Buttons[1].Text = LocaleGetString("Receiver");
            }            
            Buttons[numButtons-2].Text = LocaleGetString("Channel");
            Buttons[numButtons-1].Text = LocaleGetString("Station");

            // Border width 1 marks Channel and Station as usable. Width 0 hides their borders
            // while they cannot be reached.
            if (allowChannelAndStation)
            {
                // MANUAL MODE - show template borders on channel and station buttons                
                Buttons[numButtons - 2].UnselectedBorderWidth = 1; 
                Buttons[numButtons - 1].UnselectedBorderWidth = 1;
            }
            else
            {
                // NON-MANUAL MODE - hide template borders on channel and station buttons
                Buttons[numButtons - 2].UnselectedBorderWidth = 0;
                Buttons[numButtons - 1].UnselectedBorderWidth = 0;
            }
        }

        /// <summary>
        /// Runs on each operating-mode change: rebuilds the enabled range and borders, then
        /// repaints.
        /// </summary>
        private void Proxy_OperatingModeChanged()
        {            
            SetButtons();
            Refresh();
        }
    }
}
