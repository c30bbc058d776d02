/*
 * Asks the operator to confirm switching the USB port to mass storage. Yes writes the mass-storage
 * client driver into the registry and reboots. No removes the path, returns to the previous menu
 * and closes this one. LEFT and RIGHT move the selection between the two buttons. Each paint draws
 * the prompt and buttons into the off-screen buffer before copying it to the screen.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Lorlerix.Mmi.BaseClasses;
using Microsoft.Win32;
namespace Lorlerix.Mmi.Settings
{
    public class DiskModeMenu : PathMenu
    {
        private MmiButton buttonYes;
        private MmiButton buttonNo;
        /// <summary>
        /// One bitmap serves as the regular and selected image for both buttons, so it is disposed
        /// only once, in CloseMenu.
        /// </summary>
        private Bitmap blackButton;

        public DiskModeMenu(MmiMenu previousForm) : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.DiskMode.Strings", Assembly.GetExecutingAssembly());

            SetName(LocaleGetString("Name"));

            ResourceManager rm;
            // Bitmaps come from their own resource set, while the menu's strings come from
            // Resource.
            rm           = new System.Resources.ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());
            blackButton  = (Bitmap)rm.GetObject("black_button");
            
            // No sits on the left at x 50 and Yes on the right at x 200. Since the bitmaps are
            // identical, only the border width (5 when selected, 2 when not) shows which one is
            // chosen.
            buttonYes                   = new MmiButton();
            buttonYes.Location          = new Point(200, 185);
            buttonYes.Size              = new Size(70, 50);
            buttonYes.FontSize          = Style.Instance.SmallFontSize;
            buttonYes.Text              = LocaleGetString("Yes");
            buttonYes.RegularBitmap     = blackButton;
            buttonYes.SelectedBitmap    = blackButton;
            buttonYes.Selected          = false;
            buttonYes.TextAlign         = MmiButton.Align.Centre;
            buttonYes.DrawUnselectedBorder = true;
            buttonYes.SelectedBorderWidth = 5;
            buttonYes.UnselectedBorderWidth = 2;

            buttonNo                    = new MmiButton();
            buttonNo.Location           = new Point(50, 185);
            buttonNo.Size               = new Size(70, 50);
            buttonNo.FontSize           = Style.Instance.SmallFontSize;
            buttonNo.Text               = LocaleGetString("No");
            buttonNo.RegularBitmap      = blackButton;
            buttonNo.SelectedBitmap     = blackButton;
            // No starts selected, so pressing ENTER straight away returns without touching the
            // registry or rebooting.
            buttonNo.Selected           = true;
            buttonNo.TextAlign          = MmiButton.Align.Centre;
            buttonNo.DrawUnselectedBorder = true;
            buttonNo.SelectedBorderWidth = 5;
            buttonNo.UnselectedBorderWidth = 2;
        }

        /// <summary>
        /// Disposes both buttons and the shared bitmap before the base close runs.
        /// </summary>
        public override void CloseMenu()
        {
            if (this.buttonNo != null)
            {
                this.buttonNo.Dispose();
            }
            if (this.buttonYes != null)
            {
                this.buttonYes.Dispose();
            }
            if (this.blackButton != null)
            {
                this.blackButton.Dispose();
            }
            base.CloseMenu();
        }

        /// <summary>
        /// Sets the Windows CE USB mode to mass storage.
        /// </summary>
        public static void SetUsbMode()
        {
            // Open a registry subkey.
            RegistryKey systemKey = Registry.LocalMachine.OpenSubKey(@"Drivers\USB\FunctionDrivers" , true);


            // If subkey was successfully opened set the usb driver 
            if (systemKey != null)
            {
                // Sets the driver to mass storage
                systemKey.SetValue("DefaultClientDriver", "Mass_Storage_Class");
                // When OpenSubKey returns null, nothing is written and no error is raised, so the
                // caller still goes on to reboot.
                systemKey.Close();
            }
        }

        /// <summary>
        /// Paint off screen buffers, and display on screen
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The base menu is drawn first so the prompt and buttons are drawn on top of it in the
            // off-screen buffer.
            DrawMenu();

            using (StringFormat format = new StringFormat())
            {
                using (Font textFont = new Font(Style.Instance.FontName,
                                                Style.Instance.SmallFontSize,
                                                FontStyle.Regular))
                {
                    using (SolidBrush textBrush = new SolidBrush(Style.Instance.TextColorDelegate()))
                    {
                        // The prompt is centred horizontally in a 310-pixel-wide area that starts
                        // 100 pixels down.
                        RectangleF textArea = new RectangleF(5,100,310,170);
                        format.Alignment = StringAlignment.Center;

                        string text;
                        text = LocaleGetString("confirmation");

                        OffScreen.Instance.Gx.DrawString(text, textFont, textBrush, textArea, format);

                        this.buttonYes.Draw();
                        this.buttonNo.Draw();
                    }
                }
            }

            // Copies the finished buffer to the screen in one step.
            OffScreen.Instance.DrawImage(e);
        }

        /// <summary>
        ///  This event overrides the MmiMenu  MenuKeyDown event.
        /// </summary>
        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            if ((KEY)e.KeyCode == KEY.ENTER)
            {
                if (buttonYes != null && buttonYes.Selected)
                {
                    SetUsbMode();

                    // Any exception from the reboot is discarded, which leaves this menu in place.
                    try
                    {
                        // reset the PC
                        RebootNativeMethods.Reboot();
                    }
                    catch
                    {
                    }
                }
                else if (buttonNo != null && buttonNo.Selected)
                {
                    // Deletes disk.flg then displays the previous menu and deletes the current menu.
                    DelPath();
                    // The previous menu is shown before CloseMenu disposes this menu's buttons and
                    // bitmap.
                    PreviousMenu.ShowMenu(this);
                    CloseMenu();
                }
            }

            // This runs after the ENTER branch, and ENTER matches no case here. With only two
            // buttons, LEFT and RIGHT both swap the selection, and Invalidate repaints the
            // borders. For example, with No selected, RIGHT selects Yes and clears No.
            if (buttonYes != null && buttonYes.Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.RIGHT:
                    case KEY.LEFT:
                        buttonNo.Selected = true;
                        buttonYes.Selected = false;
                        Invalidate();
                        break;
                    case KEY.UP:
                        break;
                    default:
                        break;

                }
            }
            else if (buttonNo != null && buttonNo.Selected)
            {

                switch ((KEY)e.KeyCode)
                {
                    case KEY.RIGHT:
                    case KEY.LEFT:
                        buttonYes.Selected = true;
                        buttonNo.Selected = false;
                        Invalidate();
                        break;
                    case KEY.UP:
                        break;
                    default:
                        break;

                }
            }
        }
    }
}
