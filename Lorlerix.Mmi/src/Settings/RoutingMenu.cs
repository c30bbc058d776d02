/*
 * Shows a menu with one button per COM port, opens a ComMenu for a port that answered, and keeps
 * the button states in step with what the router reported. The constructor queries the router for
 * ports 1 to 3, reads their current routing, and loads the routing configuration from XML,
 * removing devices by name for certain hardware configurations. The same port array and
 * configuration object are passed to every ComMenu opened from here.
 */
using System;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Configuration;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.Settings.Routing;
using Lorlerix.LD5.Common;

namespace Lorlerix.Mmi.Settings
{
    public class RoutingMenu : ButtonsPathMenu
    {
        private ComPort[] comPorts;
        RoutingConfig routingConfig;

        public RoutingMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Settings.Routing.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            comPorts = new ComPort[3];

            // Up to five attempts per port, with a 100 ms pause after each failure. A port that
            // never answers costs about half a second and leaves a null entry.
            for (int portNumber = 0; portNumber < 3; portNumber++)
            {
                ComPort com = new ComPort();

                for (int retries = 0; retries < 5; retries++)
                {
                    try
                    {
                        // Ports are numbered from 1, while the array is indexed from 0.
                        com.Number = portNumber + 1;

                        if (RouterProxy.Instance.GetCom(com))
                        {
                            //Get current routing
                            RouterProxy.Instance.GetModuleSocket(com);
                            comPorts[portNumber] = com;
                            break;
                        }
                        else
                        {
                            comPorts[portNumber] = null;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    catch (Exception)
                    {
                        comPorts[portNumber] = null;
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            routingConfig = IXMETRA.Utility.LoadFromXML<RoutingConfig>(Configuration.Settings.Instance.RoutingFilePath);
            // The devices removed depend on the hardware configuration. A removal that throws is
            // ignored, and any removals after it in that case are skipped.
            try
            {
                switch (HardwareVariant.Configuration)
                {
                    case HardwareConfiguration.LD3:
                        routingConfig.DeleteDevice("IALA");
                        break;
                    case HardwareConfiguration.LD3REF:
                        routingConfig.DeleteDevice("IALA");
                        break;
                    case HardwareConfiguration.Receiver:
                        routingConfig.DeleteDevice("IALA");
                        routingConfig.DeleteDevice("GNSS");
                        routingConfig.DeleteDevice("RTCM In");
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }

            SetButtons();
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            // Buttons are checked only after the base class has handled the key.
            if (Buttons == null)
            {
                return;
            }

            if (e.KeyCode == Keys.Enter)
            {
                MmiMenu menu = null;

                // Only a button that is enabled, meaning its port answered, opens a ComMenu, and
                // the button's index selects the port.
                if (Buttons[0].Selected && Buttons[0].Enabled)
                {
                    menu = new ComMenu(this, comPorts, 0, routingConfig);
                }
                else if (Buttons[1].Selected && Buttons[1].Enabled)
                {
                    menu = new ComMenu(this, comPorts, 1, routingConfig);
                }
                else if (Buttons[2].Selected && Buttons[2].Enabled)
                {
                    menu = new Routing.ComMenu(this, comPorts, 2, routingConfig);
                }

                if (menu != null)
                {
                    // The new menu is shown before this one hides, and it receives this menu as
                    // its previous form.
                    menu.ShowMenu(this);
                    Hide();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Refresh linking status
            SetButtons();
            
            base.OnPaint(e);
        }

        private void SetButtons()
        {
            SetLastButton(3);
            Buttons[0].Text = LocaleGetString("COM1");
            Buttons[1].Text = LocaleGetString("COM2");
            Buttons[2].Text = LocaleGetString("COM3");

            // A button is enabled only when its port entry is non-null, so ports that failed every
            // attempt stay greyed out on each repaint.
            int numberOfDisplayedPorts = 3;
            SetLastEnabledButton(numberOfDisplayedPorts);
            for (int buttonNo = 0; buttonNo < Math.Min(numberOfDisplayedPorts, 3); buttonNo++)
            {
                Buttons[buttonNo].Enabled = (comPorts[buttonNo] != null);
            }
        }

        private bool ExtRtcmConfigured
        {
            get
            {
                return (comPorts[0] != null && comPorts[0].ModuleSocket == Lorlerix.Mmi.Configuration.Settings.Instance.ExternalRtcmPort) ||
                    (comPorts[1] != null && comPorts[1].ModuleSocket == Lorlerix.Mmi.Configuration.Settings.Instance.ExternalRtcmPort) ||
                    (comPorts[2] != null && comPorts[2].ModuleSocket == Lorlerix.Mmi.Configuration.Settings.Instance.ExternalRtcmPort);

            }
        }

    }
}
