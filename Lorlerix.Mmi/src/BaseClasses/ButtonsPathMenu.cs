/*
 * Builds a grid of seven buttons on a path menu, shows at most six of them, and moves the keyboard
 * selection across them. InitializeMenu creates every button with one shared bitmap. Derived menus
 * then call SetLastButton and SetLastEnabledButton to choose how many buttons are visible and
 * reachable, and MenuKeyDown moves the selection using those counts. OnPaint runs DrawMenu, then
 * each button's Draw, then copies the off-screen image to the screen. CloseMenu disposes the
 * buttons and the bitmap, after which Buttons returns null and key handling stops.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;

namespace Lorlerix.Mmi.BaseClasses
{
    // This menu draws up to 6 buttons with auto-wrap
    //
    public abstract class ButtonsPathMenu : PathMenu
    {
        /// <summary>
        /// Seven buttons are always created, but SetLastButton clamps to MaxNumButtons - 1 and
        /// MenuKeyDown only reaches indexes 0 to 5, so the seventh button is never selected by
        /// keys.
        /// </summary>
        private const int MaxNumButtons = 7;
        /// <summary>
        /// The size also sets the grid pitch: each button steps 107 pixels right (the 100-pixel
        /// width plus a 7-pixel gap), and the first row sits at y = 75, one button height down.
        /// </summary>
        private const int ButtonWidth   = 100;
        private const int ButtonHeight  = 75;

        /// <summary>
        /// Set once Dispose has run, so a second Dispose call does nothing and a key press after
        /// CloseMenu is ignored.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Count of buttons shown; the constructor starts it at six until SetLastButton is called.
        /// </summary>
        private int numButtons = 0;
        /// <summary>
        /// Count of leading buttons the arrow keys may select; SetLastEnabledButton keeps it no
        /// larger than numButtons.
        /// </summary>
        private int numEnabledButtons = 0;
        /// <summary>
        /// Both last-button references stay null until SetLastButton runs; while lastEnabledButton
        /// is null, MenuKeyDown falls back to buttons[numEnabledButtons - 1].
        /// </summary>
        private MmiButton lastButton = null;
        private MmiButton lastEnabledButton = null;
        /// <summary>
        /// Every created button in grid order: indexes 0 to 2 form the top row and 3 to 6 the
        /// bottom row.
        /// </summary>
        private List<MmiButton> buttons = null;
        /// <summary>
        /// One bitmap is used as both the regular and the selected image by every button, and
        /// Dispose releases it once.
        /// </summary>
        private Bitmap buttonBitmap = null;

        public ButtonsPathMenu(MmiMenu previousMenu)
            : base(previousMenu)
        {
            // InitializeMenu runs before the counts are set, so the buttons already exist when a
            // derived constructor calls SetLastButton.
            InitializeMenu();
            numButtons = MaxNumButtons-1;
            numEnabledButtons = MaxNumButtons-1;
        }

        /// <summary>
        /// Returns the live list, so derived menus can set captions and read Selected directly; it
        /// is null after Dispose.
        /// </summary>
        public List<MmiButton> Buttons
        {
            get { return this.buttons; }
        }

        public override void CloseMenu()
        {
            // The base close runs first, then this menu's own buttons and bitmap are released
            // through Dispose(true).
            base.CloseMenu();
            Dispose(true);
        }

        /// <summary>
        /// Shows the first numButtons buttons and hides the rest; zero leaves the layout unchanged
        /// and values above six are clamped to six.
        /// </summary>
        public void SetLastButton(int numButtons)
        {
            if (numButtons == 0)
                return;

            if (numButtons > MaxNumButtons - 1)
                numButtons = MaxNumButtons - 1;

            // Example: SetLastButton(5) shows indexes 0 to 4, hides 5 and 6, and makes buttons[4]
            // both the last and the last-enabled button. The enabled count is reset to match, but
            // no button's Enabled flag is changed here.
            this.numButtons = numButtons;
            this.lastButton = buttons[this.numButtons - 1];
            this.numEnabledButtons = numButtons;
            this.lastEnabledButton = lastButton;

            for (int i = 0; i < this.numButtons; i++)
            {
                buttons[i].Visible = true;
            }

            // The bound is MaxNumButtons, not MaxNumButtons - 1, so index 6 is hidden on every
            // call.
            for (int i = this.numButtons; i < MaxNumButtons; i++)
            {
                buttons[i].Visible = false;
            }
        }

        /// <summary>
        /// Enables the first _numEnabledButtons visible buttons and disables the rest of the
        /// visible ones; hidden buttons past numButtons keep their Enabled flag. Values above
        /// numButtons are clamped, so 9 with five shown becomes 5. Arrow-key movement follows this
        /// count.
        /// </summary>
        public void SetLastEnabledButton(int _numEnabledButtons)
        {
            if (_numEnabledButtons > numButtons)
                _numEnabledButtons = numButtons;

            numEnabledButtons = _numEnabledButtons;
            lastEnabledButton = buttons[numEnabledButtons - 1];

            for (int i = 0; i < numEnabledButtons; i++)
            {
                buttons[i].Enabled = true;
            }

            for (int i = numEnabledButtons; i < numButtons; i++)
            {
                buttons[i].Enabled = false;
            }
        }

        /// <summary>
        /// Turns off one button by index without changing numEnabledButtons; MenuKeyDown moves by
        /// that count, not by each button's Enabled flag.
        /// </summary>
        public void disableButton(int _numEnabledButtons)
        {
            buttons[_numEnabledButtons].Enabled = false;
        }

        /// <summary>
        /// The disposed flag makes the body run once. The buttons are disposed and the list cleared
        /// only when disposing is true. The bitmap and the last-button references are released in
        /// either case, and the base Dispose is called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
		    if (buttons != null) {
		      foreach ( MmiButton button in buttons )
		      {
			button.Dispose();
		      }
		      
		      buttons.Clear();
		      buttons = null;
		    }
                }

                if (lastButton != null)
                {
                    lastButton.Dispose();
                    lastButton = null;
                }

                if (lastEnabledButton != null)
                {
                    lastEnabledButton.Dispose();
                    lastEnabledButton = null;
                }

                if (buttonBitmap != null)
                {
                    buttonBitmap.Dispose();
                    buttonBitmap = null;
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }



        /// <summary>
        /// DrawMenu runs before each button's Draw, and the off-screen image is copied to the
        /// screen only after all of them.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			DrawMenu();

            foreach ( MmiButton button in buttons)
            {
                button.Draw();
            }

            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        /// Moves the selection over a two-row grid (0 1 2 over 3 4 5) using only numEnabledButtons.
        /// RIGHT and LEFT step through the indexes and wrap: RIGHT from the last enabled index
        /// returns to 0, and LEFT from 0 goes to the last enabled button. UP and DOWN act the same
        /// and swap rows within a column. Only the first selected button, checked from index 0
        /// upward, is handled.
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            // Once this menu is disposed, for instance through CloseMenu, buttons is null and the
            // indexing below cannot run.
            if (disposed)
                return;

            if (buttons[0].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                        // Index 3 lies below index 0 and is reachable only when at least four
                        // buttons are enabled; otherwise the key is ignored.
                        if (numEnabledButtons > 3)
                        {
                            buttons[0].Selected = false;
                            buttons[3].Selected = true;
                        }
                        break;
                    case KEY.LEFT:
                        buttons[0].Selected = false;
                        (lastEnabledButton ?? buttons[numEnabledButtons - 1]).Selected = true;
                        break;
                    case KEY.RIGHT:
                        if (numEnabledButtons > 1)
                        {
                            buttons[0].Selected = false;
                            buttons[1].Selected = true;
                        }
                        break;
                }
            }
            else if (buttons[1].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                        // With exactly four enabled there is no index 4 under index 1, so the
                        // selection drops to index 3 instead; with three or fewer the key is
                        // ignored.
                        if (numEnabledButtons > 4)
                        {
                            buttons[1].Selected = false;
                            buttons[4].Selected = true;
                        }
                        else
                        {
                            if (numEnabledButtons > 3)
                            {
                                buttons[1].Selected = false;
                                buttons[3].Selected = true;
                            }
                        }
                        break;
                    case KEY.LEFT:
                        buttons[1].Selected = false;
                        buttons[0].Selected = true;
                        break;
                    case KEY.RIGHT:
                        buttons[1].Selected = false;
                        // With only two enabled, RIGHT from index 1 wraps to 0.
                        if (numEnabledButtons > 2)
                        {
                            buttons[2].Selected = true;
                        }
                        else
                            buttons[0].Selected = true;
                        break;
                }
            }
            else if (buttons[2].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                        // Example with five enabled: DOWN from index 2 finds no index 5 and moves
                        // to index 3.
                        if (numEnabledButtons > 5)
                        {
                            buttons[2].Selected = false;
                            buttons[5].Selected = true;
                        }
                        else
                        {
                            if (numEnabledButtons > 3)
                            {
                                buttons[2].Selected = false;
                                buttons[3].Selected = true;
                            }
                        }
                        break;
                    case KEY.LEFT:
                        buttons[2].Selected = false;
                        buttons[1].Selected = true;
                        break;
                    case KEY.RIGHT:
                        buttons[2].Selected = false;
                        if (numEnabledButtons > 3)
                        {
                            buttons[3].Selected = true;
                        }
                        else
                            buttons[0].Selected = true;
                        break;
                }
            }
            else if (buttons[3].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    // The enabled buttons are always the leading indexes, so the top-row button
                    // above any reachable bottom-row button is enabled too, and UP and DOWN need
                    // no count check here.
                    case KEY.UP:
                    case KEY.DOWN:
                        buttons[3].Selected = false;
                        buttons[0].Selected = true;
                        break;
                    case KEY.LEFT:
                        buttons[3].Selected = false;
                        buttons[2].Selected = true;
                        break;
                    case KEY.RIGHT:
                        buttons[3].Selected = false;
                        // Example with four enabled: RIGHT from index 3 wraps to 0.
                        if (numEnabledButtons > 4)
                        {
                            buttons[4].Selected = true;
                        }
                        else
                            buttons[0].Selected = true;
                        break;
                }
            }
            else if (buttons[4].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                        buttons[4].Selected = false;
                        buttons[1].Selected = true;
                        break;
                    case KEY.LEFT:
                        buttons[4].Selected = false;
                        buttons[3].Selected = true;
                        break;
                    case KEY.RIGHT:
                        buttons[4].Selected = false;
                        if (numEnabledButtons > 5)
                        {
                            buttons[5].Selected = true;
                        }
                        else
                            buttons[0].Selected = true;
                        break;
                }
            }
            else if (buttons[5].Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.UP:
                    case KEY.DOWN:
                        buttons[5].Selected = false;
                        buttons[2].Selected = true;
                        break;
                    case KEY.LEFT:
                        buttons[5].Selected = false;
                        buttons[4].Selected = true;
                        break;
                    case KEY.RIGHT:
                        // Index 5 is the last reachable index, so RIGHT always wraps to 0.
                        buttons[5].Selected = false;
                        buttons[0].Selected = true;
                        break;
                }
            }

            // Repaints after every key, handled or not, so a changed selection is drawn.
            Invalidate();
        }

        /// <summary>
        /// Loads the shared button bitmap from the assembly's Bitmaps resources and builds all
        /// seven buttons in one layout pass. Traced positions: indexes 0 to 2 at x = 3, 110, 217
        /// with y = 75; after index 2 the row wraps, giving indexes 3 to 6 at x = 3, 110, 217, 324
        /// with y = 158.
        /// </summary>
        protected void InitializeMenu()
        {
            ResourceManager rm = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

            buttonBitmap = (Bitmap)(rm.GetObject("black_button"));

            buttons = new List<MmiButton>();

            SuspendLayout();

            int xPosition = 3;
            int yPosition = ButtonHeight;

            for (int i = 0; i < MaxNumButtons; ++i)
            {
                MmiButton b = new MmiButton();
                b.Location = new System.Drawing.Point(xPosition, yPosition);
                b.Text = string.Empty;
                b.TextAlign = MmiButton.Align.Centre;
                b.Size = new System.Drawing.Size(ButtonWidth, ButtonHeight);
                b.RegularBitmap = buttonBitmap;
                b.SelectedBitmap = buttonBitmap;
                b.DrawUnselectedBorder = true;
                b.SelectedBorderWidth = 6;
                b.UnselectedBorderWidth = 2;

                this.buttons.Add(b);

                // Each step adds the 100-pixel width plus a 7-pixel gap.
                xPosition = xPosition + ButtonWidth + 7;

                // Wrap the next button row
                //
                if (i == 2)
                {
                    xPosition = 3;
                    yPosition = 158;
                }
            }

            // 
            // ButtonsPathMenu
            // 
            this.Name = "ButtonsPathMenu";

            // A starting selection is needed because MenuKeyDown only reacts when some button from
            // 0 to 5 is selected.
            buttons[0].Selected = true;

            // Passing false resumes layout without forcing an immediate layout pass, since every
            // position was set explicitly above.
            ResumeLayout(false);
        }
    }
}
