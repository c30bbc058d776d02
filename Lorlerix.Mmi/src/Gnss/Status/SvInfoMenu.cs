/*
 * Status screen showing the NmrSV count for each of five constellations, with a View button that
 * opens SvViewMenu. Counts are re-read from the GNSS position on every paint and are all zero once
 * the position has timed out. Only the OemSixMCModel setting shows Galileo, BeiDou and QZSS
 * counts; otherwise those rows show "N/A". A watchdog status change requests the almanac and
 * repaints, and CloseMenu releases the button bitmap and both event subscriptions.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Status
{
    public class SvInfoMenu : DataMenu
    {
        /// <summary>
        /// Shown in the Galileo, BeiDou and QZSS rows when OemSixMCModel is off.
        /// </summary>
        private const string NotAvailable = "N/A";

        private MmiButton viewButton;
        private Bitmap blackButton;

        public SvInfoMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.MMI.Gnss.Status.SvInfo.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            ResourceManager bitmaps = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());
            // One bitmap serves as both the regular and the selected image, and CloseMenu disposes
            // it.
            blackButton = (Bitmap)bitmaps.GetObject("black_button");

            viewButton = new MmiButton();
            viewButton.Location = new Point(130, 200);
            viewButton.Size = new Size(80, 30);
            viewButton.FontSize = Style.Instance.SmallFontSize;
            viewButton.Text = "View";
            viewButton.RegularBitmap = blackButton;
            viewButton.SelectedBitmap = blackButton;
            viewButton.TextAlign = MmiButton.Align.Centre;
            viewButton.DrawUnselectedBorder = true;
            viewButton.SelectedBorderWidth = 2;
            viewButton.UnselectedBorderWidth = 2;
            viewButton.Selected = true;

            // The row order here fixes the indices 0 to 4 used in UpdateControls.
            this.DataWidget.SetFieldNames(new string[] { "GPS", "GLO", "GAL", "BDS", "QZSS" });
            this.DataWidget.Modifiable = false;
            this.DataWidget.Size = new Size(314, 150);

            // Fills the values once before the first paint.
            UpdateControls();

            this.GotFocus += new EventHandler(HandleRestoreFocus);
            ((IGNSSDevice)GnssDriver.Instance.GNSSDevice).WatchDog.StatusChanged += new EventHandler(HandleWatchDogStatusChanged);
        }

        public override void CloseMenu()
        {
            if (blackButton != null)
            {
                blackButton.Dispose();
            }
            base.CloseMenu();
            this.GotFocus -= new EventHandler(HandleRestoreFocus);
            ((IGNSSDevice)GnssDriver.Instance.GNSSDevice).WatchDog.StatusChanged -= new EventHandler(HandleWatchDogStatusChanged);
        }

        private void HandleWatchDogStatusChanged(object sender, EventArgs e)
        {
            ((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.ObsControl.RequestAlmanac();
            OffScreen.Instance.RedrawAll = true;
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Values are refreshed on each paint, so any invalidate shows the latest position
            // data.
            UpdateControls();
            DrawMenu();
            viewButton.Draw();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            // The base handler runs first. OK then opens the view only while the button is
            // enabled, which UpdateControls ties to the GPS and GLONASS counts.
            if ((KEY)e.KeyCode == KEY.OK && viewButton != null && viewButton.Enabled)
            {
                // This menu hides itself after showing the view. HandleRestoreFocus repaints it
                // when focus comes back.
                SvViewMenu viewMenu = new SvViewMenu(this);
                viewMenu.ShowMenu(this);
                this.Hide();
            }
        }

        private void HandleRestoreFocus(object sender, EventArgs e)
        {
            // Keeps exactly one subscription of this handler, so each focus event invalidates
            // once.
            this.GotFocus -= new EventHandler(HandleRestoreFocus);
            this.GotFocus += new EventHandler(HandleRestoreFocus);
            this.Invalidate();
        }

        private void UpdateControls()
        {
            int gpsCount = 0;
            int glonassCount = 0;
            int galileoCount = 0;
            int beidouCount = 0;
            int qzssCount = 0;

            // After a position timeout every count stays 0, so every count shows as 0 and the View
            // button is disabled.
            if (!PositionTimedOut)
            {
                IPosition position = ((IGNSSDevice)GnssDriver.Instance.GNSSDevice).Position;
                gpsCount = position.Constellation.GPS.NmrSV;
                glonassCount = position.Constellation.Glonass.NmrSV;
                galileoCount = position.Constellation.Galileo.NmrSV;
                beidouCount = position.Constellation.Beidou.NmrSV;
                qzssCount = position.Constellation.QZSS.NmrSV;
            }

            if (Lorlerix.Mmi.Configuration.Settings.Instance.OemSixMCModel)
            {
                this.DataWidget.SetFieldValue(0, gpsCount.ToString(), false);
                this.DataWidget.SetFieldValue(1, glonassCount.ToString(), false);
                this.DataWidget.SetFieldValue(2, galileoCount.ToString(), false);
                this.DataWidget.SetFieldValue(3, beidouCount.ToString(), false);
                this.DataWidget.SetFieldValue(4, qzssCount.ToString(), false);
            }
            else
            {
                this.DataWidget.SetFieldValue(0, gpsCount.ToString(), false);
                this.DataWidget.SetFieldValue(1, glonassCount.ToString(), false);
                this.DataWidget.SetFieldValue(2, NotAvailable, false);
                this.DataWidget.SetFieldValue(3, NotAvailable, false);
                this.DataWidget.SetFieldValue(4, NotAvailable, false);
            }

            // Only GPS and GLONASS count here. For example, GPS 0 and GLONASS 3 enable the button,
            // while Galileo counts alone never do.
            viewButton.Enabled = gpsCount + glonassCount > 0;
        }
    }
}
