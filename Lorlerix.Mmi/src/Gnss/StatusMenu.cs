/*
 * Shows five buttons that each open a GNSS status sub-menu: module information, SV information,
 * position information, DOP values and the masks (control) menu. The constructor loads localized
 * strings and labels the buttons. On OK, the selected button picks the sub-menu, which is shown
 * with this menu as its previous form before this one hides.
 */
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Gnss.Status;

namespace Lorlerix.Mmi.Gnss
{
    /// <summary>
    /// Gnss Status Menu
    /// </summary>
    public class StatusMenu : ButtonsPathMenu
    {
        #region Constructor
        /// <summary>
        /// Gnss Status Menu
        /// Constructor
        /// </summary>
        public StatusMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.MMI.Gnss.Status.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            SetButtons();
        }
        #endregion

        /// <summary>
        /// Menu Key Down Event
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            // Base handling runs first. Only OK is acted on here, and only when a button list
            // exists.
            base.MenuKeyDown(sender, e);
            if (this.Buttons == null)
                return;

            else if ((KEY)e.KeyCode == KEY.OK)
            {
                MmiMenu form = null;

                // Buttons are tested in order 0 to 4 and the first selected one decides. With none
                // selected, form stays null and nothing changes.
                if (Buttons[0].Selected)
                    form = new ModuleInfoMenu(this);

                else if (Buttons[1].Selected)
                    form = new SvInfoMenu(this);

                else if (Buttons[2].Selected)
                    form = new PositionInfoMenu(this);

                else if (Buttons[3].Selected)
                    form = new DopValuesMenu(this);

                else if (Buttons[4].Selected)
                    form = new ControlMenu(this);

                if (form != null)
                {
                    form.ShowMenu(this);
                    Hide();
                }
            }
        }

        /// <summary>
        /// Set Buttons
        /// </summary>
        private void SetButtons()
        {
            // Creates the five buttons before their labels are set. The label order must match the
            // indices that MenuKeyDown tests.
            SetLastButton(5);
            Buttons[0].Text = LocaleGetString("ModuleInformation");
            Buttons[1].Text = LocaleGetString("SVInformation");
            Buttons[2].Text = LocaleGetString("PositionInformation");
            Buttons[3].Text = LocaleGetString("DOPValues");
            Buttons[4].Text = LocaleGetString("Masks");
        }
    }
}
