/*
 * Status screen for the Iala correction device that shows eight fields for the active channel.
 * Opening the menu starts channel monitor 0 and subscribes to channel, display-name and
 * operating-mode events. Each of those handlers only invalidates, and OnPaint then reads the
 * current values from the proxy. CloseMenu stops the monitors and unsubscribes. When there is no
 * active channel, the fields keep whatever values they last held.
 */
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Iala.Status
{
    public class DeviceStatusMenu : DataMenu
    {
        public DeviceStatusMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            ((IChannelCollection)IalaDriver.Instance.Proxy).StartChannelMonitor(0);
            Resource = new ResourceManager("Lorlerix.Mmi.Iala.Status.DeviceStatus.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));
            // These names fix the indices 0 to 7 written in OnPaint.
            this.DataWidget.SetFieldNames(new string[] { "Mode", "Station ID", "SNR", "Sig. Strength", "WER", "Frequency", "Baud Rate", "Station" });
            this.DataWidget.Modifiable = false;
            ((IChannelCollection)IalaDriver.Instance.Proxy).ChannelChanged += new IndexedDataUpdateHandler(HandleChannelChanged);
            ((IModuleInformation)IalaDriver.Instance.Proxy).DisplayNameChanged += new DataUpdateHandler(HandleUpdates);
            ((ICorrectionDevice)IalaDriver.Instance.Proxy).OperatingModeChanged += new DataUpdateHandler(HandleUpdates);
        }

        public override void CloseMenu()
        {
            ((IChannelCollection)IalaDriver.Instance.Proxy).StopChannelMonitors();
            ((IChannelCollection)IalaDriver.Instance.Proxy).ChannelChanged -= new IndexedDataUpdateHandler(HandleChannelChanged);
            ((IModuleInformation)IalaDriver.Instance.Proxy).DisplayNameChanged -= new DataUpdateHandler(HandleUpdates);
            ((ICorrectionDevice)IalaDriver.Instance.Proxy).OperatingModeChanged -= new DataUpdateHandler(HandleUpdates);
            base.CloseMenu();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The same proxy object, cast to its channel-configuration interface.
            IChannelCollectionConfig channels = (IChannelCollectionConfig)IalaDriver.Instance.Proxy;

            if (channels.ActiveChannel != null)
            {
                this.DataWidget.SetFieldValue(0, string.Format("{0}", IalaDriver.Instance.Proxy.OperatingMode), false);

                // A StationID of 0 or less shows as an empty field.
                if (channels.ActiveChannel.ReferenceStation.StationID > 0)
                {
                    this.DataWidget.SetFieldValue(1, string.Format("{0}", channels.ActiveChannel.ReferenceStation.StationID), false);
                }
                else
                {
                    this.DataWidget.SetFieldValue(1, "", false);
                }

                // A value of 12 is shown as "12 dB".
                this.DataWidget.SetFieldValue(2, string.Format("{0} dB", channels.ActiveChannel.SNRatio), false);

                string signalStrength = string.Empty;
                if (channels.ActiveChannel != null)
                {
                    // The value and its units are joined by a space; for example, 45 with units
                    // "U" gives "45 U".
                    string strengthValue = string.Format("{0} ", channels.ActiveChannel.SignalStrength);
                    signalStrength = strengthValue + channels.ActiveChannel.SignalStrengthUnits;
                }
                this.DataWidget.SetFieldValue(3, signalStrength, false);
            }

            if (channels.ActiveChannel != null)
            {
                string wer = "0";
                // WER shows "0" when the reference station has no "wer" data item.
                if (channels.ActiveChannel.ReferenceStation.DataItems.Keys.Contains("wer"))
                {
                    wer = channels.ActiveChannel.ReferenceStation.DataItems["wer"];
                }
                this.DataWidget.SetFieldValue(4, string.Format("{0}", wer), false);
                this.DataWidget.SetFieldValue(5, string.Format("{0}", channels.ActiveChannel.Frequency), false);
                this.DataWidget.SetFieldValue(6, string.Format("{0}", channels.ActiveChannel.TransmissionRate), false);
                this.DataWidget.SetFieldValue(7, string.Format("{0}", channels.ActiveChannel.ReferenceStation.Name), false);
            }

            DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        /// The channel index is ignored, so a change on any channel repaints the whole screen.
        /// </summary>
        private void HandleChannelChanged(int index)
        {
            this.Invalidate();
        }

        private void HandleUpdates()
        {
            this.Invalidate();
        }
    }
}
