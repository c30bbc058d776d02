/*
 * Displays the GNSS receiver's mask settings as a read-only list of fields. Two flags choose which
 * field names the constructor sets. UpdateControls fills in values from the device's control
 * object, once at construction and again on every paint. The menu subscribes to value-change
 * events for the elevation and SNR masks, and for the DOP mask when its flag is set; each event
 * only invalidates the form so that OnPaint re-reads the values. CloseMenu detaches the same
 * handlers under the same DOP-flag condition, so the device stops calling into a closed menu.
 */
namespace Lorlerix.Mmi.Gnss.Status
{
    using System;
    using System.Resources;
    using System.Windows.Forms;
    using IXMETRA;
    using IXMETRA.GNSS;
    using Lorlerix.API.GNSSDevice;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Lband.Status;
    using Lorlerix.Mmi.Proxies;

    public class ControlMenu : DataMenu
    {
        /// <summary>
        /// Together these two flags pick one of four field layouts: five fields when both are set,
        /// four when one is set, and a single elevation field when neither is.
        /// </summary>
        private bool hasDopMask;
        private bool hasAccessCode;

        private double dopMask;

        private Degree PvtElevMask;
        private Degree trackingElevMask;
        private Degree psrElevMask;
        private Degree pppElevMask;

        private int snrMask;

        private string accessCode;

        public ControlMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Status.Control.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            // The layout is fixed here once. The field indices used later in UpdateControls refer
            // to positions in whichever array was chosen.
            if (hasDopMask && hasAccessCode)
            {
                this.DataWidget.SetFieldNames(new string[]
                {
                    "Tracking Elev Mask",
                    "Solution Elev Mask",
                    "SNR Mask",
                    "DOP Mask",
                    "Access Code",
                });
            }
            else if (hasDopMask)
            {
                this.DataWidget.SetFieldNames(new string[]
                {
                    "Tracking Elev Mask",
                    "Solution Elev Mask",
                    "SNR Mask",
                    "DOP Mask"
                });
            }
            else if (hasAccessCode)
            {
                this.DataWidget.SetFieldNames(new string[]
                {
                    "Tracking Elev Mask",
                    "Solution Elev Mask",
                    "SNR Mask",
                    "Access Code"
                });
            }
            else
            {
                this.DataWidget.SetFieldNames(new string[]
                {
                    "Elevation Mask"
                });
            }

            this.DataWidget.Modifiable = false;

            this.UpdateControls();

            if (this.hasDopMask)
            {
                GnssDriver.Instance.GNSSDevice.Control.DOPMask.ValueChanged += new EventHandler(this.HandleChanges);
            }

            GnssDriver.Instance.GNSSDevice.Control.PvtElevMask.ValueChanged += new EventHandler(this.HandleChanges);
            GnssDriver.Instance.GNSSDevice.Control.TrackingElevMask.ValueChanged += new EventHandler(this.HandleChanges);
            GnssDriver.Instance.GNSSDevice.Control.SNRMask.ValueChanged += new EventHandler(this.HandleChanges);
        }

        /// <summary>
        /// Runs on any of the subscribed mask changes. Invalidating leaves the reading of the new
        /// values to OnPaint.
        /// </summary>
        private void HandleChanges(object sender, EventArgs e)
        {
            base.Invalidate();
        }

        /// <summary>
        /// Removing handlers through new delegate instances works because delegates compare equal
        /// when they have the same target and method.
        /// </summary>
        public override void CloseMenu()
        {
            base.CloseMenu();

            if (this.hasDopMask)
            {
                GnssDriver.Instance.GNSSDevice.Control.DOPMask.ValueChanged -= new EventHandler(this.HandleChanges);
            }

            GnssDriver.Instance.GNSSDevice.Control.PvtElevMask.ValueChanged -= new EventHandler(this.HandleChanges);
            GnssDriver.Instance.GNSSDevice.Control.TrackingElevMask.ValueChanged -= new EventHandler(this.HandleChanges);
            GnssDriver.Instance.GNSSDevice.Control.SNRMask.ValueChanged -= new EventHandler(this.HandleChanges);
        }

        /// <summary>
        /// Values are refreshed before drawing, so each repaint shows the device's current tracking
        /// mask. Drawing goes to the shared off-screen image, which is then copied into the paint
        /// event.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.UpdateControls();
            this.DrawMenu();
            this.DataWidget.Draw();
            this.IncrementWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        private void UpdateControls()
        {
            this.trackingElevMask = GnssDriver.Instance.GNSSDevice.Control.TrackingElevMask.Value;

            // Field 0 is written in every layout, so the single-field layout shows the tracking
            // mask under its elevation label.
            this.DataWidget.SetFieldValue(0, this.trackingElevMask, true);

            // Which of the other fields get written follows the same flags that chose the
            // constructor's layout.
            if (this.hasDopMask)
            {
                this.DataWidget.SetFieldValue(3, this.dopMask, true);

                if (this.hasAccessCode)
                {
                    this.DataWidget.SetFieldValue(4, string.Format("{0} dB/Hz", this.snrMask), true);
                }
            }
            else if (hasAccessCode)
            {
                this.DataWidget.SetFieldValue(3, this.accessCode, true);
            }
        }
    }
}
