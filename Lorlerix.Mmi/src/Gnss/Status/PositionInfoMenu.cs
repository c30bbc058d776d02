/*
 * Each paint reads the GNSS driver's current position and rewrites the five read-only fields, then
 * draws the menu, the widget and the off-screen image in that order. Coordinates and height appear
 * only while the position has not timed out and the fix mode is not NoPosition. Otherwise fixed
 * dash masks take their place.
 */
namespace Lorlerix.Mmi.Gnss.Status
{
    using System;
    using System.Resources;
    using System.Windows.Forms;
    using Lorlerix.API;
    using Lorlerix.Mmi.BaseClasses;
    using Lorlerix.Mmi.Proxies;

    /// <summary>
    /// Read-only page with the receiver's latest position: latitude, longitude, height, fix mode
    /// and the number of satellites used. The path menu repaints it on every position.
    /// </summary>
    public class PositionInfoMenu : DataMenu
    {
        public PositionInfoMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            this.Resource = new ResourceManager("Lorlerix.Mmi.Gnss.Status.PositionInfo.Strings", System.Reflection.Assembly.GetExecutingAssembly());
            this.SetName(this.LocaleGetString("Name"));

            this.DataWidget.SetFieldNames(new string[]
            {
                this.LocaleGetString("Latitude"),
                this.LocaleGetString("Longitude"),
                this.LocaleGetString("Height"),
                this.LocaleGetString("Mode"),
                this.LocaleGetString("Satellites")
            });
            this.DataWidget.Modifiable = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            IPosition position = GnssDriver.Instance.GNSSDevice.Position;

            // The same masks as the Home screen while there is no fix.
            if (!this.PositionTimedOut && position.FixInfo.Mode != PositionMode.NoPosition)
            {
                this.DataWidget.SetFieldValue(0, string.Format("{0:dms4}", position.Geog.Latitude), false);
                this.DataWidget.SetFieldValue(1, string.Format("{0:dms4}", position.Geog.Longitude), false);
                // The height takes two decimals and the unit, so 12.3 reads "12.30 m".
                this.DataWidget.SetFieldValue(2, string.Format("{0:f2} {1}", position.Geog.Height, "m"), false);
            }
            else
            {
                // The masks hold no format items, so they print as written. Two degree dashes for
                // latitude and three for longitude match the widths of real values, which go up to
                // 90 and 180 degrees.
                this.DataWidget.SetFieldValue(0, String.Format(@"--° --' --.----"" -"), false);
                this.DataWidget.SetFieldValue(1, String.Format(@"---° --' --.----"" -"), false);
                this.DataWidget.SetFieldValue(2, String.Format(@"-.-- {0}", "m"), false);
            }

            // Mode and satellite count are shown even without a fix or after a time-out, so the
            // user can see why the coordinates are masked.
            this.DataWidget.SetFieldValue(3, position.FixInfo.Mode.ToString(), false);
            this.DataWidget.SetFieldValue(4, position.FixInfo.HasNmrSV ? position.FixInfo.NmrSV.ToString() : "-", false);

            this.DrawMenu();
            this.DataWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }
    }
}
