/*
 * Shows the first network adapter's addressing mode, IP address, subnet mask and gateway, with an
 * Edit button that opens NetworkFieldMenu for that adapter. A UI timer callback fires every
 * REFRESH_RATE seconds, fetches the adapter again and invalidates the form, and each paint copies
 * the adapter's values into the read-only data widget. The timer is removed before the edit menu
 * opens and armed again when the form regains focus. If no adapter is found, at construction or on
 * a tick, a message box appears and the menu closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using static IXMETRA.Timer;
using Lorlerix.Mmi.Network;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    public class NetworkMenu : DataMenu
    {
        MmiButton editButton;

        /// <summary>
        /// Seconds between refreshes, passed through TimeSpan.FromSeconds.
        /// </summary>
        private const double REFRESH_RATE = 1.0;
        private Bitmap blackButton;
        private bool dhcpEnabled;

        Adapter adapter;

        public NetworkMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.Network.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            ResourceManager lib = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

            blackButton = (Bitmap)lib.GetObject("black_button");

            editButton = new MmiButton();
            editButton.Size = new Size(68, 33);
            editButton.FontSize = Style.Instance.SmallFontSize;
            editButton.Text = "Edit";
            editButton.RegularBitmap = blackButton;
            editButton.SelectedBitmap = blackButton;
            editButton.TextAlign = MmiButton.Align.Centre;
            editButton.DrawUnselectedBorder = true;
            editButton.SelectedBorderWidth = 5;
            editButton.UnselectedBorderWidth = 2;
            editButton.Selected = true;
            // btnLocation reads the form's Width and Height, so Size must be set first; a
            // 320-pixel-wide form gives X = (320 - 68) / 2 = 126.
            editButton.Location = btnLocation();

            DataWidget.SetFieldNames(new string[] { "Mode", "IP Address", "Subnet Mask", "Gateway" });
            DataWidget.Modifiable = false;
            DataWidget.ApplyButton.Visible = false;
            Size s = new Size(314, 150);
            DataWidget.Size = s;

            getAdapter();
            if (adapter == null)
            {
                MessageBox.Show("No network adapters detected");
                CloseMenu();
                return;
            }

            GotFocus += new EventHandler(HandleRestoreFocus);

            // The callback arms itself again on each tick, so this single call starts a repeating
            // refresh.
            UI.SetToFireAfter(RefreshData, TimeSpan.FromSeconds(REFRESH_RATE));
        }

        private void getAdapter()
        {
            NetworkAdapters netAdapter = new NetworkAdapters();

            // Only the first adapter is used; an empty list leaves adapter null, which callers
            // treat as "no adapter".
            if (netAdapter != null && netAdapter.Count > 0)
            {
                adapter = netAdapter[0];
            }
            else
            {
                adapter = null;
            }
        }

        private Point btnLocation()
        {
            Point ret = new Point();
            ret.X = (Width - editButton.Width) / 2;
            // The button sits 28 pixels above the bottom edge of the form.
            ret.Y = Height - editButton.Height - 28;
            return ret;
        }

        public override void CloseMenu()
        {
            GotFocus -= HandleRestoreFocus;
            UI.Remove(RefreshData);

            if(blackButton != null)
            {
                blackButton.Dispose();
            }

            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (OffScreen.Instance.RedrawAll)
                OffScreen.Instance.Gx.Clear(Style.Instance.GetBackgroundColor());

            // The values are read from the adapter on every paint, not only on timer ticks.
            RefreshData();

            DrawMenu();
            DataWidget.Draw();
            editButton.Draw();

            OffScreen.Instance.DrawImage(e);
        }

        private void RefreshData()
        {
            try
            {
                dhcpEnabled = adapter.Dhcp;

                // In DHCP mode the properties are shown; in static mode the Get methods supply the
                // values.
                if (dhcpEnabled)
                {
                    DataWidget.SetFieldValue(0, "DHCP", false);
                    DataWidget.SetFieldValue(1, adapter.IpAddress, false);
                    DataWidget.SetFieldValue(2, adapter.SubnetMask, false);
                    DataWidget.SetFieldValue(3, adapter.Gateway, false);
                }
                else
                {
                    DataWidget.SetFieldValue(0, "Static", false);
                    DataWidget.SetFieldValue(1, adapter.GetIpAddress(), false);
                    DataWidget.SetFieldValue(2, adapter.GetSubnetMask(), false);
                    DataWidget.SetFieldValue(3, adapter.GetGateway(), false);
                }
            }
            catch { }
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            if ((KEY)(byte)e.KeyCode == KEY.OK)
            {
                // Refreshing stops while the editor is open; HandleRestoreFocus starts it again
                // when this form gets focus back.
                UI.Remove(RefreshData);
                try
                {
                    NetworkFieldMenu fieldMenu = new NetworkFieldMenu(this, adapter);
                    fieldMenu.ShowMenu(this);
                    Hide();
                }
                catch (Exception)
                {
                }
            }
        }

        private void HandleRestoreFocus(object sender, EventArgs e)
        {
            UI.SetToFireAfter(RefreshData, TimeSpan.FromSeconds(REFRESH_RATE));
        }

        /// <summary>
        /// Tick handler: fetching the adapter on every tick means a removed adapter closes the menu
        /// within one refresh period.
        /// </summary>
        private void RefreshData(object sender, EventArgs args)
        {
            getAdapter();
            if (adapter == null)
            {
                MessageBox.Show("No network adapters detected");
                CloseMenu();
                return;
            }

            // Armed again only when an adapter exists, so after CloseMenu no further tick is
            // scheduled.
            UI.SetToFireAfter(RefreshData, TimeSpan.FromSeconds(REFRESH_RATE));

            Invalidate();
        }
    }
}
