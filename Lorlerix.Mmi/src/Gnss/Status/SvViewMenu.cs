/*
 * Lists the satellites reported by the GNSS position object, with signal-to-noise values per band,
 * as a read-only field list that is rebuilt on each paint. The constructor loads localized labels
 * for the satellite heading and for each band, and subscribes to the receiver watchdog's status
 * event. A status change requests the almanac, sets RedrawAll on the off-screen image and
 * invalidates the form. OnPaint then clears the list, and UpdateControls appends rows for GPS,
 * GLONASS, Galileo, BeiDou and QZSS satellites in that order. CloseMenu detaches the watchdog
 * handler.
 */
namespace Lorlerix.Mmi.Gnss.Status
{
    using System;
    using System.Resources;
    using System.Windows.Forms;
    using IXMETRA.GNSS;
    using Lorlerix.API.GNSSDevice;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    public class SvViewMenu :
        DataMenu
    {
        /// <summary>
        /// Index 0 is the satellite heading. The pairs 1–2, 3–4 and 5–6 are the first- and
        /// second-band labels used for GPS/GLONASS/QZSS, Galileo and BeiDou respectively.
        /// </summary>
        private string[] satInfo;

        /// <summary>
        /// Set inside each constellation loop to choose which pair of labels in satInfo a row uses.
        /// They carry no state from one paint to the next.
        /// </summary>
        private int l1Index;
        private int l2Index;

        public SvViewMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            this.Resource = new ResourceManager("Lorlerix.MMI.Gnss.Status.SVInfo.SvView.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.satInfo = new string[]{
                this.LocaleGetString("Satellite"),
                this.LocaleGetString("L1"),
                this.LocaleGetString("L2"),
                this.LocaleGetString("GALE1"),
                this.LocaleGetString("GALE5B"),
                this.LocaleGetString("B1"),
                this.LocaleGetString("B2"),
            };

            this.DataWidget.Modifiable = false;
            this.UpdateControls();

            GnssDriver.Instance.GNSSDevice.WatchDog.StatusChanged += new EventHandler(this.HandleWatchDogStatusChanged);
        }

        public override void CloseMenu()
        {
            base.CloseMenu();
            GnssDriver.Instance.GNSSDevice.WatchDog.StatusChanged -= new EventHandler(this.HandleWatchDogStatusChanged);
        }

        /// <summary>
        /// Ties almanac requests and list rebuilds to watchdog status changes.
        /// </summary>
        private void HandleWatchDogStatusChanged(object sender, EventArgs e)
        {
            GnssDriver.Instance.GNSSDevice.Control.ObsControl.RequestAlmanac();
            OffScreen.Instance.RedrawAll = true;
            base.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Clearing first is required because UpdateControls only appends fields. Without it,
            // each repaint would add another copy of every satellite's rows.
            this.DataWidget.ClearFields();

            this.UpdateControls();
            this.DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        private void UpdateControls()
        {
            // Rows are added only while measurements exist or the position has not timed out.
            // Otherwise the cleared list is drawn empty.
            if (GnssDriver.Instance.HasMeas || !this.PositionTimedOut)
            {
                // Each satellite adds five fields: its name, its first-band SNR, its second-band
                // SNR and two blank spacer fields. For example, a GPS satellite with PRN 12 and
                // only L1 tracked gives "GPS 12", "<snr> dB/Hz" and "-- dB/Hz".
                foreach (IGPSSVInfo gpsSVInfo in GnssDriver.Instance.GNSSDevice.Position.Constellation.GPS)
                {
                    this.l1Index = 1;
                    this.l2Index = 2;

                    this.DataWidget.AddField(this.satInfo[0], string.Format("GPS {0}", gpsSVInfo.PRN.Value), false);
                    // The first band counts as present if either the CA flag or the L1 flag is
                    // set. The SNR is converted to a whole number for display.
                    this.DataWidget.AddField(this.satInfo[l1Index], string.Format("{0} dB/Hz", gpsSVInfo.HasCA || gpsSVInfo.HasL1 ? Convert.ToInt32(gpsSVInfo.SNR).ToString() : "--"), false);
                    this.DataWidget.AddField(this.satInfo[l2Index], string.Format("{0} dB/Hz", gpsSVInfo.HasL2 ? Convert.ToInt32(gpsSVInfo.SNR_L2).ToString() : "--"), false);
                    this.DataWidget.AddField("", "", false);
                    this.DataWidget.AddField("", "", false);
                }

                foreach (IGlonassSVInfo gloSVInfo in GnssDriver.Instance.GNSSDevice.Position.Constellation.Glonass)
                {
                    this.l1Index = 1;
                    this.l2Index = 2;

                    this.DataWidget.AddField(this.satInfo[0], string.Format("GLO {0}", gloSVInfo.Slot.Value), false);
                    this.DataWidget.AddField(this.satInfo[l1Index], string.Format("{0} dB/Hz", gloSVInfo.HasCA || gloSVInfo.HasL1 ? Convert.ToInt32(gloSVInfo.SNR).ToString() : "--"), false);
                    this.DataWidget.AddField(this.satInfo[l2Index], string.Format("{0} dB/Hz", gloSVInfo.HasL2 ? Convert.ToInt32(gloSVInfo.SNR_L2).ToString() : "--"), false);
                    this.DataWidget.AddField("", "", false);
                    this.DataWidget.AddField("", "", false);
                }

                // Galileo rows use labels 3 and 4, but they read the same HasCA/HasL1/HasL2 and
                // SNR/SNR_L2 members as the other systems.
                foreach (IGalileoSVInfo galileoSVInfo in GnssDriver.Instance.GNSSDevice.Position.Constellation.Galileo)
                {
                    this.l1Index = 3;
                    this.l2Index = 4;

                    this.DataWidget.AddField(this.satInfo[0], string.Format("GAL {0}", galileoSVInfo.PRN.Value), false);
                    this.DataWidget.AddField(this.satInfo[l1Index], string.Format("{0} dB/Hz", galileoSVInfo.HasCA || galileoSVInfo.HasL1 ? Convert.ToInt32(galileoSVInfo.SNR).ToString() : "--"), false);
                    this.DataWidget.AddField(this.satInfo[l2Index], string.Format("{0} dB/Hz", galileoSVInfo.HasL2 ? Convert.ToInt32(galileoSVInfo.SNR_L2).ToString() : "--"), false);
                    this.DataWidget.AddField("", "", false);
                    this.DataWidget.AddField("", "", false);
                }

                // BeiDou rows use labels 5 and 6.
                foreach (IBeidouSVInfo beidouSVInfo in GnssDriver.Instance.GNSSDevice.Position.Constellation.Beidou)
                {
                    this.l1Index = 5;
                    this.l2Index = 6;

                    this.DataWidget.AddField(this.satInfo[0], string.Format("BDS {0}", beidouSVInfo.PRN.Value), false);
                    this.DataWidget.AddField(this.satInfo[l1Index], string.Format("{0} dB/Hz", beidouSVInfo.HasCA || beidouSVInfo.HasL1 ? Convert.ToInt32(beidouSVInfo.SNR).ToString() : "--"), false);
                    this.DataWidget.AddField(this.satInfo[l2Index], string.Format("{0} dB/Hz", beidouSVInfo.HasL2 ? Convert.ToInt32(beidouSVInfo.SNR_L2).ToString() : "--"), false);
                    this.DataWidget.AddField("", "", false);
                    this.DataWidget.AddField("", "", false);
                }

                // QZSS rows reuse the GPS band labels at indices 1 and 2.
                foreach (IQZSSSVInfo qzssSVInfo in GnssDriver.Instance.GNSSDevice.Position.Constellation.QZSS)
                {
                    this.l1Index = 1;
                    this.l2Index = 2;

                    this.DataWidget.AddField(this.satInfo[0], string.Format("QZSS {0}", qzssSVInfo.PRN.Value), false);
                    this.DataWidget.AddField(this.satInfo[l1Index], string.Format("{0} dB/Hz", qzssSVInfo.HasCA || qzssSVInfo.HasL1 ? Convert.ToInt32(qzssSVInfo.SNR).ToString() : "--"), false);
                    this.DataWidget.AddField(this.satInfo[l2Index], string.Format("{0} dB/Hz", qzssSVInfo.HasL2 ? Convert.ToInt32(qzssSVInfo.SNR_L2).ToString() : "--"), false);
                    this.DataWidget.AddField("", "", false);
                    this.DataWidget.AddField("", "", false);
                }
            }
        }
    }
}
