using System;
using System.Windows.Forms;
using Lorlerix.Mmi;
using Lorlerix.Mmi.BaseClasses;
using Xunit;

namespace Lorlerix.Tests.Mmi
{
    [Collection("Mmi")]
    public class DataMenuTests
    {
        /// <summary>
        /// A two-field editing screen as the program's config screens build it: OK on a field
        /// opens its option popup.
        /// </summary>
        public class TwoFieldMenu : DataMenu
        {
            public readonly FieldOptions Options = new FieldOptions(new[] { "Off", "On" });

            public TwoFieldMenu(MmiMenu previousMenu)
                : base(previousMenu)
            {
                SetName("Two");
                DataWidget.SetFieldNames(new[] { "First", "Second" });
                DataWidget.SetFieldValue(0, "1", true);
                DataWidget.SetFieldValue(1, Options.SelectedOption, true);
                DataWidget.Modifiable = true;
                DataWidget.FieldSelected += (s, e) =>
                {
                    Options.StartEdit();
                    PopupWidget.SetFieldOptions(Options);
                    PopupWidget.ScreenIndex = DataWidget.SelectedFieldScreenIndex;
                    PopupWidget.Visible = true;
                };
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                DrawMenu();
                DataWidget.Draw();
                PopupWidget.Draw();
                OffScreen.Instance.DrawImage(e);
            }
        }

        [Fact]
        public void KeysGoToThePopupWhileOpenThenToTheFieldsThenBackToThePreviousMenu()
        {
            var steps = (string[])MmiDomain.Start(true).OnUi(RouteKeys);
            Assert.Equal(new[]
            {
                "field 1, popup False, option 0",   // Down moves to the second field
                "field 1, popup True, option 0",    // OK on it opens the popup
                "field 1, popup True, option 1",    // Down now steps the popup, not the fields
                "field 1, popup False, option 0",   // Back closes the popup and undoes the step
                "closed, back on HomeMenu",         // Back with nothing open leaves the screen
            }, steps);
        }

        static object RouteKeys()
        {
            MmiMenu home = MmiMenu.thisMenu;
            var menu = new TwoFieldMenu(home);
            menu.ShowMenu(home);
            home.Hide();
            menu.Refresh();
            var steps = new string[5];
            KEY[] keys = { KEY.DOWN, KEY.OK, KEY.DOWN, KEY.BACK, KEY.BACK };
            for (int i = 0; i < keys.Length; i++)
            {
                MmiDomain.Press(keys[i]);
                steps[i] = menu.IsDisposed
                    ? "closed, back on " + MmiMenu.thisMenu.GetType().Name
                    : string.Format("field {0}, popup {1}, option {2}", menu.DataWidget.SelectedFieldIndex, menu.PopupWidget.Visible, menu.Options.SelectedIndex);
            }
            return steps;
        }

        [Fact]
        public void GridRightFromTheLastButtonOfAFullLastPageWrapsToTheFirst()
        {
            Assert.Equal(0, (int)MmiDomain.Start(false).Run(StepRightPastTheEnd));
        }

        /// <summary>Two full pages of three buttons (one row each); Right six times from the first.</summary>
        static object StepRightPastTheEnd()
        {
            var grid = new GridWidget();
            grid.Location = new System.Drawing.Point(0, 40);
            grid.Size = new System.Drawing.Size(320, 195);
            grid.ButtonSize = new System.Drawing.Size(100, 150);
            for (int i = 0; i < 6; i++)
                grid.AddField(new MmiButton { Text = i.ToString() });
            for (int i = 0; i < 6; i++)
                grid.GridWidgetKeyDown(KEY.RIGHT);
            return grid.SelectedIndex;
        }
    }
}
