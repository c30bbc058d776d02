/*
 * Starts the menu program in an application domain of its own and checks its Home screen through
 * static methods handed to OnUi, so each runs on the program's UI thread where MmiDomain.Here and
 * the screen statics live. With no receiver answering, it reads the field names and masked values
 * and counts drawn pixels in the shared back buffer. It then checks that Enter leaves Home in
 * place until the program's clock has been moved past its wait, and that Enter and Back then move
 * between Home and the settings screen.
 */
using System;
using System.Drawing;
using System.Threading;
using Lorlerix.Mmi;
using Lorlerix.Mmi.BaseClasses;
using Xunit;

namespace Lorlerix.Tests.Mmi
{
    [Collection("Mmi")]
    public class HomeMenuTests
    {
        [Fact]
        public void HomeScreenShowsPositionAndSetupOpensSettingsOnEnter()
        {
            // Start(true) installs the config files and the shifted timer clock in the new domain
            // before the Home screen is run there.
            MmiDomain mmi = MmiDomain.Start(true);

            // No receiver answers here: the position fields show their masks.
            var fields = (string[])mmi.OnUi(HomeFields);
            Assert.Equal(new[] { "Latitude", "Longitude", "Height", "LBand SS" }, fields);
            // HomeValues does not refresh the screen itself; it reads what the Refresh inside
            // HomeFields, called just before, has put in place.
            var values = (string[])mmi.OnUi(HomeValues);
            Assert.StartsWith("--°", values[0]);
            Assert.Equal("-.-- m", values[2]);
            Assert.Equal("No Beam", values[3]);
            Assert.True((int)mmi.OnUi(InkInPositionFields) > 0);

            // Setup is drawn but stays unselected, and Enter does nothing, until every fitted card
            // has reported or 10 s have passed; then it is selected (a wider border).
            int setupInk = (int)mmi.OnUi(InkInSetup);
            // This count is the unselected baseline; the selected button is later recognised only
            // by drawing more pixels than this.
            Assert.True(setupInk > 0);
            Assert.Equal("HomeMenu", (string)mmi.OnUi(PressEnter));
            // The clock is moved on without any real wait, but the program still has to notice the
            // shift on its own timer, so the next check polls.
            mmi.PassTime(TimeSpan.FromSeconds(11));
            Assert.True(WaitFor(mmi, () => (int)mmi.OnUi(InkInSetup) > setupInk), "Setup not selected");

            Assert.Equal("SettingsMenu", (string)mmi.OnUi(PressEnter));
            Assert.Equal("HomeMenu", (string)mmi.OnUi(PressBack));
        }

        /// <summary>
        /// Polls every 100 ms for at most 10 s of real time and returns false on timeout, leaving
        /// the caller's Assert to report it.
        /// </summary>
        static bool WaitFor(MmiDomain mmi, Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        static object HomeFields()
        {
            // Here is set by SetClock inside the program's domain, so these methods work only when
            // run there through OnUi.
            HomeMenu home = MmiDomain.Here.Home;
            home.Refresh();
            var names = new string[home.DataWidget.FieldCount];
            for (int i = 0; i < names.Length; i++)
                names[i] = home.DataWidget.GetFieldName(i);
            return names;
        }

        static object HomeValues()
        {
            HomeMenu home = MmiDomain.Here.Home;
            var values = new string[home.DataWidget.FieldCount];
            for (int i = 0; i < values.Length; i++)
                values[i] = home.DataWidget.GetFieldValue(i);
            return values;
        }

        static object InkInPositionFields()
        {
            MmiDomain.Here.Home.Refresh();
            return Ink(new Rectangle(0, 35, 320, 100));
        }

        /// <summary>The Setup button (245,185 70x50): its text and border.</summary>
        static object InkInSetup()
        {
            MmiDomain.Here.Home.Refresh();
            return Ink(new Rectangle(245, 185, 70, 50));
        }

        static object PressEnter()
        {
            MmiDomain.Press(KEY.OK);
            // The type is read after the key is handled, so a key that opens a screen yields the
            // name of the new screen.
            return MmiMenu.thisMenu.GetType().Name;
        }

        static object PressBack()
        {
            MmiDomain.Press(KEY.BACK);
            return MmiMenu.thisMenu.GetType().Name;
        }

        /// <summary>Pixels of the shared back buffer in the rectangle that are not background.</summary>
        static int Ink(Rectangle area)
        {
            Bitmap screen = OffScreen.Instance.Bitmap;
            // The pixel at (0,239) is taken as the background colour, and colours are compared by
            // ToArgb because Color equality also compares names.
            Color background = screen.GetPixel(0, 239);
            int ink = 0;
            // Right and Bottom are exclusive: the Setup rectangle (245,185,70,50) scans x 245..314
            // and y 185..234, which is 3500 pixels.
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (screen.GetPixel(x, y).ToArgb() != background.ToArgb())
                        ink++;
            return ink;
        }
    }
}
