/*
 * Shows a confirmation screen for installing firmware from the device's firmware folder. Each
 * paint checks whether Manifest.xml exists there; if it does, the confirmation text and Yes/No
 * buttons are drawn, otherwise only a different text line. ENTER on Yes, when the manifest is
 * still present, drops an empty DoInstall.config marker into the folder and reboots. ENTER on No
 * returns to the previous menu and closes this one. LEFT and RIGHT toggle between the two buttons.
 */
using System;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings.AdminMode
{
	/// <summary>
	/// Derives from PathMenu rather than ButtonsPathMenu, so it builds, moves and disposes its own
	/// two buttons.
	/// </summary>
	public class FirmwareUpdateMenu : PathMenu
	{
        /// <summary>
        /// Folder where the install marker is written; isUpdateAvailable checks the same folder
        /// through its own literal path.
        /// </summary>
        public const string FIRMWARE_FILE_DIRECTORY = @"\Application\Lorlerix\Firmware";
        /// <summary>
        /// Name of the empty file SetFirmwareUpdate creates in that folder; only its presence is
        /// written, not any content.
        /// </summary>
        public const string INSTALL_FILE_MARKER = @"DoInstall.config";

        MmiButton buttonYes, buttonNo;
        /// <summary>
        /// One bitmap used by both buttons as regular and selected image; disposed in CloseMenu.
        /// </summary>
        private System.Drawing.Bitmap blackButton;

		public FirmwareUpdateMenu( MmiMenu  previousForm ) : base( previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.FirmwareMode.Strings",
            Assembly.GetExecutingAssembly());

            SetName(LocaleGetString ("Name"));

            ResourceManager rm = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());
            blackButton = (Bitmap)rm.GetObject("black_button");

            // No sits on the left at x = 50 and Yes on the right at x = 200, both 70 by 50 at y =
            // 185. No starts selected, so ENTER before any arrow key returns to the previous menu.
            buttonYes = new MmiButton();
            buttonYes.Location = new Point(200, 185);
            buttonYes.Size = new Size(70, 50);
            buttonYes.FontSize = Style.Instance.SmallFontSize;
            buttonYes.Text = LocaleGetString("Yes");
            buttonYes.RegularBitmap = blackButton;
            buttonYes.SelectedBitmap = blackButton;
            buttonYes.Selected = false;
            buttonYes.TextAlign = MmiButton.Align.Centre;
            buttonYes.DrawUnselectedBorder = true;
            buttonYes.SelectedBorderWidth = 5;
            buttonYes.UnselectedBorderWidth = 2;

            buttonNo = new MmiButton();
            buttonNo.Location = new Point(50, 185);
            buttonNo.Size = new Size(70, 50);
            buttonNo.FontSize = Style.Instance.SmallFontSize;
            buttonNo.Text = LocaleGetString("No");
            buttonNo.RegularBitmap = blackButton;
            buttonNo.SelectedBitmap = blackButton;
            buttonNo.Selected = true;
            buttonNo.TextAlign = MmiButton.Align.Centre;
            buttonNo.DrawUnselectedBorder = true;
            buttonNo.SelectedBorderWidth = 5;
            buttonNo.UnselectedBorderWidth = 2;
		}

        /// <summary>
        /// Disposes the two buttons and the shared bitmap before the base close runs.
        /// </summary>
        public override void CloseMenu()
        {
            if (buttonNo != null)
                buttonNo.Dispose();
            if (buttonYes != null)
                buttonYes.Dispose();
            if (blackButton != null)
                blackButton.Dispose();
            base.CloseMenu();
        }

        /// <summary>
        /// Creates an empty marker file in directory and closes it at once. A missing directory
        /// makes it return without creating anything. Any error from File.Create is swallowed, so
        /// callers get no sign of failure. An existing marker is replaced by an empty file.
        /// </summary>
        public static void SetFirmwareUpdate(string directory)
        {
            if (!Directory.Exists(directory))
                return;

            FileStream fs = null;
            try
            {
                fs = File.Create(directory + "\\" + INSTALL_FILE_MARKER);
            }
            catch 
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Writes the marker, then reboots; the reboot happens whether or not the marker was
        /// written.
        /// </summary>
        void DoFirmwareUpdate()
        {
            SetFirmwareUpdate(FIRMWARE_FILE_DIRECTORY);
            RebootNativeMethods.Reboot();
        }
        /// <summary>
        /// Looks for Manifest.xml under the firmware folder. An exception is reported in a message
        /// box and counted as no update. It runs on every paint and again on ENTER, so a manifest
        /// removed after drawing stops the install.
        /// </summary>
        private bool isUpdateAvailable()
        {
            bool result = false;

            try
            {
                result = File.Exists("\\Application\\Lorlerix\\Firmware\\Manifest.xml");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error checking for Manifest.xml: " + e.Message);
            }

            return result;
        }
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Checked once per paint, so the text and the buttons shown agree within one frame.
            bool isInstallPresentOnSD = isUpdateAvailable();

            DrawMenu();

            using (StringFormat nSFormat = new StringFormat())
            using (Font nFont = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
            using (SolidBrush nBrush = new SolidBrush(Style.Instance.TextColorDelegate()))
            {
                // The centred text box spans y = 100 to 270, covering the band where the buttons
                // are drawn afterwards on top of it.
                RectangleF r = new RectangleF(5, 100, 310, 170);
                nSFormat.Alignment = StringAlignment.Center;
                String txt;
                if (isInstallPresentOnSD)
                    txt = LocaleGetString("confirmation");
                else
                    txt = LocaleGetString("line1");
                OffScreen.Instance.Gx.DrawString(txt, nFont, nBrush, r, nSFormat);
                if (isInstallPresentOnSD)
                {
                    buttonYes.Draw();
                    buttonNo.Draw();
                }
            }

            OffScreen.Instance.DrawImage(e);

        }

        /// <summary>
        /// ENTER is handled before the arrow keys. Yes acts only if the manifest still exists;
        /// otherwise ENTER with Yes selected does nothing. No calls DelPath, shows the previous
        /// menu, then closes this one.
        /// </summary>
        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);
            if (e.KeyCode == (Keys)KEY.ENTER)
            {
                if (buttonYes != null && buttonYes.Selected && isUpdateAvailable())
                {
                    DoFirmwareUpdate();
                }
                else if (buttonNo != null && buttonNo.Selected)
                {
                    DelPath();
                    PreviousMenu.ShowMenu(this);
                    CloseMenu();
                }
            }

            // LEFT and RIGHT both toggle between the two buttons, even while they are not drawn
            // because no manifest exists.
            if (buttonYes != null && buttonYes.Selected)
            {
                switch ((KEY)e.KeyCode)
                {
                    case KEY.LEFT:
                    case KEY.RIGHT:
                        buttonNo.Selected = true;
                        buttonYes.Selected = false;
                        Invalidate();
                        break;
                    case KEY.UP:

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
                }
            }


        }
        /// <summary>
        /// Starts appName without the shell, blocks the calling thread until it exits, and returns
        /// true; any exception from starting or waiting returns false.
        /// </summary>
        private static bool RunWinCEApplication(string appName, string args)
        {
            ProcessStartInfo stInfo = new ProcessStartInfo();
            stInfo.FileName = appName;
            stInfo.Arguments = args;
            stInfo.UseShellExecute = false;

            try
            {
                Process p = Process.Start(stInfo);
                p.WaitForExit();
                p.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
