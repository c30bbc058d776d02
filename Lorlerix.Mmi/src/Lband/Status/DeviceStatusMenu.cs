/*
 * Shows the L-band demodulator's signal status as read-only fields, refreshed every five seconds.
 * A UI timer is armed in the constructor and re-armed both in OnPaint and in its own Timeout
 * handler. Timeout invalidates the form so that OnPaint re-reads the demodulator. CloseMenu
 * removes the timer before closing. While the demodulator has no active channel, a notification
 * asking the user to select a beam is drawn instead of new values.
 */
namespace Lorlerix.Mmi.Lband.Status
{
    using System;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    public class DeviceStatusMenu : DataMenu
    {
        /// <summary>
        /// Placed at the origin with the form's size, so it covers the whole menu area. It starts
        /// hidden.
        /// </summary>
        NotificationWidget notificationWidget;

        public DeviceStatusMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Lband.Status.DeviceStatus.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.DataWidget.SetFieldNames(new string[]
            {
                this.LocaleGetString("SNRatio"),
                this.LocaleGetString("CurrentBeam"),
                this.LocaleGetString("FrameSync"),
                this.LocaleGetString("SignalLock"),
                this.LocaleGetString("AccessEnabled"),
            });

            this.DataWidget.Modifiable = false;

            this.notificationWidget = new NotificationWidget();
            this.notificationWidget.ParentLocation = new System.Drawing.Point(0, 0);
            this.notificationWidget.ParentSize = base.Size;
            this.notificationWidget.Visible = false;
            this.notificationWidget.SetMessage(this.LocaleGetString("SelectBeam"));

            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(this.Timeout), TimeSpan.FromSeconds(5));
        }

        public override void CloseMenu()
        {
            IXMETRA.Timer.UI.Remove(new EventHandler(this.Timeout));

            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With an active channel, the five fields are filled. Without one, the fields keep
            // whatever was last set, and RedrawAll is set so that the off-screen image is redrawn
            // with the notification.
            if (LBandDriver.Instance.Demodulator.ActiveChannel != null)
            {
                this.notificationWidget.Visible = false;
                string snr = string.Format("{0:f2} {1}", LBandDriver.Instance.Demodulator.ActiveChannel.SNRatio, LBandDriver.Instance.Demodulator.ActiveChannel.SNRatioUnits);



                this.DataWidget.SetFieldValue(0, snr, false);
                // The beam name is read from the "channelname" extra of the channel at the active
                // index, not from the active channel object itself.
                this.DataWidget.SetFieldValue(1, LBandDriver.Instance.Demodulator.GetChannel(LBandDriver.Instance.Demodulator.ActiveChannelIndex).ChannelExtras["channelname"], false);
                this.DataWidget.SetFieldValue(2, LBandDriver.Instance.Demodulator.FrameSync.ToString(), false);
                this.DataWidget.SetFieldValue(3, LBandDriver.Instance.Demodulator.SignalLock.ToString(), false);
                this.DataWidget.SetFieldValue(4, LBandDriver.Instance.Demodulator.AccessEnabled.ToString(), false);
            }
            else
            {
                this.notificationWidget.Visible = true;
                OffScreen.Instance.RedrawAll = true;
            }

            this.DrawMenu();
            this.DataWidget.Draw();
            this.notificationWidget.Draw();
            OffScreen.Instance.DrawImage(e);

            // Re-arming here as well as in Timeout keeps the periodic refresh running whichever
            // path triggered this paint.
            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(this.Timeout), TimeSpan.FromSeconds(5));
        }


        private void Timeout(object sender, EventArgs args)
        {
            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(this.Timeout), TimeSpan.FromSeconds(5));

            base.Invalidate();
        }
    }
}
