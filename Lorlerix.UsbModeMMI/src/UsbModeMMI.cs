/*
 * Runs a single-screen menu that, on Enter, sets the registry's default USB function client driver
 * to Serial_Class and then requests a reboot. Main starts the IXMETRA UI timer, runs HomeMenu as
 * the application form until it closes, then stops the timer. HomeMenu loads its button from
 * embedded resources in the constructor, paints into the shared OffScreen buffer, and disposes the
 * button and bitmap in CloseMenu.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;

using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi;
using Microsoft.Win32;

namespace Lorlerix.UsbModeMMI
{
    public static class Program
    {
        private static string logFilename = @"\DATA\traceUSBMMI.log";

        [MTAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            try
            {
                IXMETRA.Timer.InitUITimer(2.0);
                IXMETRA.Timer.StartUI();

                // Application.Run blocks until HomeMenu closes, so the UI timer runs for the
                // menu's whole lifetime and StopUI is reached only afterwards.
                Application.Run(new HomeMenu());

                IXMETRA.Timer.StopUI();
            }
            catch (Exception)
            {
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
    }

    public class HomeMenu : MmiMenu
    {
        private MmiButton rebootButton;
        private Bitmap blackButton;

        public HomeMenu()
        {
            Resource = new ResourceManager("Lorlerix.UsbModeMMI.HomeMenu.Strings", Assembly.GetExecutingAssembly());

            ResourceManager resources = new ResourceManager("Lorlerix.UsbModeMMI.HomeMenu.Bitmaps", Assembly.GetExecutingAssembly());
            blackButton = (Bitmap)resources.GetObject("black_button");
            rebootButton = new MmiButton();
            rebootButton.Location = new Point(115, 185);
            rebootButton.Size = new Size(90, 50);
            rebootButton.FontSize = Style.Instance.SmallFontSize;
            rebootButton.Text = LocaleGetString("reboot");
            // The same bitmap serves both states, so selection shows only through the border
            // width: 5 when selected, 2 when not.
            rebootButton.RegularBitmap = blackButton;
            rebootButton.SelectedBitmap = blackButton;
            // MenuKeyDown never checks this flag; Enter triggers the reboot whatever the button
            // state.
            rebootButton.Selected = true;
            rebootButton.TextAlign = MmiButton.Align.Centre;
            rebootButton.DrawUnselectedBorder = true;
            rebootButton.SelectedBorderWidth = 5;
            rebootButton.UnselectedBorderWidth = 2;

            KeyDown += new KeyEventHandler(MenuKeyDown);
        }

        public override void CloseMenu()
        {
            if (rebootButton != null)
            {
                rebootButton.Dispose();
            }
            if (blackButton != null)
            {
                blackButton.Dispose();
            }
            base.CloseMenu();
        }

        public static void SetUsbMode()
        {
            // ensure USB is using serial port driver
            RegistryKey USBKey = Registry.LocalMachine.OpenSubKey(@"Drivers\USB\FunctionDrivers", true);
            // OpenSubKey returns null when the key is absent, and then nothing is written.
            if (USBKey != null)
            {
                USBKey.SetValue("DefaultClientDriver", "Serial_Class");
                USBKey.Close();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (StringFormat sf = new StringFormat())
            {
                using (Font f = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
                {
                    using (SolidBrush textBrush = new SolidBrush(Style.Instance.TextColorDelegate()))
                    {
                        // The rectangle spans x 5 to 315 and y 100 to 270, so the centred text
                        // shares its vertical range with the button at y 185 to 235.
                        RectangleF rect = new RectangleF(5.0F, 100.0F, 310.0F, 170.0F);
                        sf.Alignment = StringAlignment.Center;

                        string txt = LocaleGetString("confirmation");

                        // Text and button go into the off-screen buffer first; DrawImage then
                        // copies the finished buffer to the screen.
                        OffScreen.Instance.Gx.DrawString(txt, f, textBrush, rect, sf);

                        rebootButton.Draw();
                    }
                }
            }

            OffScreen.Instance.DrawImage(e);
        }

        protected void MenuKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // The driver value is written before the reboot call so it is already stored when
                // the device restarts.
                SetUsbMode();

                try
                {
                    RebootNativeMethods.Reboot();
                }
                catch
                {}
            }
        }
    }
}
