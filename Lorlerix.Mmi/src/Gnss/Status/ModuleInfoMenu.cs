/*
 * Fills a three-field, read-only page with the GNSS module's display name, firmware version and
 * serial number. The field labels come from the resource strings when the page is built. The
 * values are read again from the driver singleton on every paint, so the page shows whatever the
 * driver holds at that moment.
 */
namespace Lorlerix.Mmi.Gnss.Status
{
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    /// <summary>
    /// Read-only page with the GNSS card's display name, firmware version and serial number, read
    /// from the driver on each paint.
    /// </summary>
    public class ModuleInfoMenu : DataMenu
    {
        public ModuleInfoMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Status.ModuleInfo.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.DataWidget.SetFieldNames(new string[]
            {
                this.LocaleGetString("DisplayName"),
                this.LocaleGetString("FirmwareVersion"),
                this.LocaleGetString("SerialNumber")
            });
            // The page is display only, so none of the three fields can be selected for editing.
            this.DataWidget.Modifiable = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Formatting with "{0}" turns a null property into an empty string instead of
            // throwing.
            this.DataWidget.SetFieldValue(0, string.Format("{0}", GnssDriver.Instance.GNSSDevice.Module.DisplayName), false);
            this.DataWidget.SetFieldValue(1, string.Format("{0}", GnssDriver.Instance.GNSSDevice.Module.FirmwareVersion), false);
            this.DataWidget.SetFieldValue(2, string.Format("{0}", GnssDriver.Instance.GNSSDevice.Module.SerialNumber), false);

            // The frame is drawn before the widget, and the off-screen image is copied to the
            // screen only after both are drawn.
            this.DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }
    }
}
