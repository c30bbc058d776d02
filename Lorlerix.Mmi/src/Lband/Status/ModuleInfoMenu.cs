/*
 * Displays the L-band demodulator's display name and its firmware, decoder and bootloader versions
 * as read-only fields.
 */
namespace Lorlerix.Mmi.Lband.Status
{
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.API.CorrectionDevice;
    using Lorlerix.API.Device;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    public class ModuleInfoMenu : DataMenu
    {
        public ModuleInfoMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.MMI.Lband.Status.ModuleInfo.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.DataWidget.SetFieldNames(new string[]
            {
                this.LocaleGetString("DisplayName"),
                this.LocaleGetString("Firmware"),
                this.LocaleGetString("Decoder"),
                this.LocaleGetString("Bootloader")
            });
            this.DataWidget.Modifiable = false;
        }

        /// <summary>
        /// Values are read from the demodulator on every paint rather than cached, so the form
        /// shows the current versions whenever something invalidates it. This menu sets up no timer
        /// or event of its own. The field order matches the names set in the constructor.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.DataWidget.SetFieldValue(0, LBandDriver.Instance.Demodulator.DisplayName, false);
            this.DataWidget.SetFieldValue(1, LBandDriver.Instance.Demodulator.FirmwareVersion, false);
            this.DataWidget.SetFieldValue(2, LBandDriver.Instance.Demodulator.DecoderVersion, false);
            this.DataWidget.SetFieldValue(3, LBandDriver.Instance.Demodulator.BootloaderVersion, false);

            this.DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }
    }
}
