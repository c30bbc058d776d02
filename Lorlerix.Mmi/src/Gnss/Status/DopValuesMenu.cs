/*
 * Fills the three read-only fields afresh on each paint from the GNSS driver's current position.
 * It then draws the menu, the field widget and finally the off-screen image onto the paint target.
 */
namespace Lorlerix.Mmi.Gnss.Status
{
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.API;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    /// <summary>
    /// Read-only page with the dilutions of precision of the latest position: HDOP and PDOP from
    /// its fix information, VDOP from its DOP feature.
    /// </summary>
    public class DopValuesMenu : DataMenu
    {
        public DopValuesMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Status.DopValues.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.DataWidget.SetFieldNames(new string[]
            {
                this.LocaleGetString("HDOP"),
                this.LocaleGetString("PDOP"),
                this.LocaleGetString("VDOP")
            });
            this.DataWidget.Modifiable = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            IPosition position = GnssDriver.Instance.GNSSDevice.Position;
            // Without a fix the DOP values are not shown, even if the fix information still
            // carries them, and every field then reads "-".
            bool hasDop = position.FixInfo.HasDOP && position.FixInfo.Mode != PositionMode.NoPosition;

            this.DataWidget.SetFieldValue(0, hasDop ? position.FixInfo.HDOP.ToString("f1") : "-", false);
            this.DataWidget.SetFieldValue(1, hasDop ? position.FixInfo.PDOP.ToString("f1") : "-", false);

            // VDOP comes from a separate feature; the as-cast yields null when the feature is
            // missing, which also shows "-". One decimal is shown, so an HDOP of 1.26 reads 1.3.
            DOPFeature dop = position.Features.Find(DOPFeature.DOP_ID) as DOPFeature;
            this.DataWidget.SetFieldValue(2, (hasDop && dop != null) ? dop.DOP.VDOP.ToString("f1") : "-", false);

            this.DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }
    }
}
