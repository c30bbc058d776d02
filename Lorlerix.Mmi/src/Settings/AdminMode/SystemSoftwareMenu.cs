/*
 * Offers to install a software update package found in \Data, after a Yes/No confirmation on
 * screen. Yes unpacks the first LD5-Install zip into \Data and deletes the zip, then points the
 * firmware update at the firmware folder. It then opens HardwareVariantsMenu if a
 * HardwareVariants.xml was unpacked, or otherwise writes the install marker and closes. The device
 * reboots unless the hardware variants menu opened, even when extraction fails. No removes the
 * last path entry and returns to the previous menu.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Reflection;
using Lorlerix.Mmi.BaseClasses;
using System.IO;

using Ionic.Zip;

namespace Lorlerix.Mmi.Settings.AdminMode
{
    public class SystemSoftwareMenu : PathMenu
    {
        /// <summary>
        /// The marker and variants files are looked up here, while the zip is extracted into
        /// ZIP_FILE_DIRECTORY, so they are found only if the archive holds them under
        /// Software_Updates.
        /// </summary>
        public const string CAB_FILE_DIRECTORY = @"\Data\Software_Updates";
        public const string FIRMWARE_FILE_DIRECTORY = @"\Data\Software_Updates\Firmware";
        public const string ZIP_FILE_DIRECTORY = @"\Data";
        public const string ZIP_FILE_FILTER = @"LD5-Install*.zip";
        public const string INSTALL_FILE_MARKER = @"DoInstall.config";
        public const string HARDWARE_VARIANTS_FILE = "HardwareVariants.xml";

        private MmiButton buttonYes;
        private MmiButton buttonNo;

        private Bitmap blackButton;

        private Boolean unZipping;

        public SystemSoftwareMenu(MmiMenu previousForm)
            : base(previousForm)
        {
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.SystemSoftware.Strings", Assembly.GetExecutingAssembly());
            SetName(LocaleGetString("Name"));

            ResourceManager lib = new ResourceManager("Lorlerix.Mmi.Bitmaps.Bitmaps", Assembly.GetExecutingAssembly());

            blackButton = (Bitmap)lib.GetObject("black_button");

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
            // No is on the left and starts selected, so OK pressed without moving the selection
            // declines the update.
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

        public override void CloseMenu()
        {
            if (buttonNo != null)
            {
               buttonNo.Dispose();
            }

            if (buttonYes != null)
            {
                buttonYes.Dispose();
            }

            if (blackButton != null)
            {
                blackButton.Dispose();
            }

            base.CloseMenu();
        }

        /// <summary>
        /// Writes the executable name as one line to DoInstall.config, replacing any existing file;
        /// any error is swallowed and the writer is still closed.
        /// </summary>
        public static void SetSoftwareUpdate(String installExecutable)
        {
            StreamWriter installFile = null;

            try
            {
                installFile = new StreamWriter(Path.Combine(CAB_FILE_DIRECTORY, INSTALL_FILE_MARKER));
                installFile.WriteLine(installExecutable);
            }
            catch
            {
            }
            finally
            {
                if (installFile != null)
                {
                    installFile.Close();
                }
            }
        }

        private Boolean isUpdateAvailable()
        {
            Boolean ret = false;

            try
            {
                // Only whether a matching file exists matters here; any error, such as a missing
                // directory, gives false.
                String[] files = Directory.GetFiles(ZIP_FILE_DIRECTORY, ZIP_FILE_FILTER);

                if ((files != null) && (files.Length > 0))
                {
                    ret = true;
                }
            }
            catch
            { 
            }
  
            return ret;            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Checked on every paint so the prompt follows packages appearing or disappearing.
            Boolean updateAvailable = isUpdateAvailable();

            DrawMenu();

            using (StringFormat fmt = new StringFormat())
            using (Font lblF = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
            using (SolidBrush lblB = new SolidBrush(Style.Instance.TextColorDelegate()))
            {
                RectangleF lblrect = new RectangleF(5, 100, 310, 170);
                fmt.Alignment = StringAlignment.Center;

                String messageString;

                // The unzipping message outranks the confirmation, which outranks the no-update
                // text.
                if (unZipping)
                {
                    messageString = LocaleGetString("Unzipping");
                }
                else if (updateAvailable)
                {
                    messageString = LocaleGetString("confirmation");
                }
                else
                {
                    messageString = LocaleGetString("line1");
                }

                OffScreen.Instance.Gx.DrawString(messageString, lblF, lblB, lblrect, fmt);

                // The buttons appear only when there is a package to confirm and no extraction is
                // running.
                if (updateAvailable && !unZipping)
                {
                    buttonYes.Draw();
                    buttonNo.Draw();
                }
            }

            // Sets RedrawAll for the next paint; other menus here check that flag to clear the
            // background first.
            OffScreen.Instance.RedrawAll = true;
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

            if ((KEY)(byte)e.KeyCode == KEY.OK)
            {
                if ((buttonYes != null) && (buttonYes.Selected))
                {
                    Boolean restartNeeded = true;

                    // If no zip exists or extraction fails, nothing is installed, but
                    // restartNeeded stays true and the device still reboots.
                    if (performDeployUnzip())
                    {
                        String installExecutable = "Install.exe";

                        // hardware variants
                        FirmwareUpdateMenu.SetFirmwareUpdate(FIRMWARE_FILE_DIRECTORY);

                        String hardwareVariantsFile = Path.Combine(CAB_FILE_DIRECTORY, HARDWARE_VARIANTS_FILE);

                        if (File.Exists(hardwareVariantsFile))
                        {
                            HardwareVariantsMenu hardwareVariantsMenu = new HardwareVariantsMenu(this, hardwareVariantsFile);
                            // The restart is left to the hardware variants menu's flow.
                            restartNeeded = false;
                            hardwareVariantsMenu.ShowMenu(this);
                            Hide();
                        }
                        else
                        {
                            SetSoftwareUpdate(installExecutable);
                            Close();
                        }
                    }

                    try
                    {
                        if (restartNeeded)
                        {
                            // Any failure to reboot is swallowed and the menu stays as it is.
                            RebootNativeMethods.Reboot();
                        }
                    }
                    catch { }
                }
                else if ((buttonNo != null) && (buttonNo.Selected))
                {
                    DelPath();
                    PreviousMenu.ShowMenu(this);
                    CloseMenu();
                }
            }

            // After the OK handling, LEFT and RIGHT swap the selection between the two buttons; UP
            // does nothing.
            if ((buttonYes != null) && (buttonYes.Selected))
            {
                switch ((KEY)(byte)e.KeyCode)
                {                   
                    case KEY.UP:
                        break;
                    case KEY.LEFT:
                    case KEY.RIGHT:
                        buttonNo.Selected = true;
                        buttonYes.Selected = false;
                        Invalidate();
                        break;
                    default:
                        break;                  
                }
            }
            else if ((buttonNo != null) && (buttonNo.Selected))
            {
                switch ((KEY)(byte)e.KeyCode)
                {
                    case KEY.LEFT:
                    case KEY.RIGHT:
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

        public Boolean performDeployUnzip()
        {

            Boolean ret = false;

            try
            {
                String[] files = Directory.GetFiles(ZIP_FILE_DIRECTORY, ZIP_FILE_FILTER);

                if ((files == null) || (files.Length < 1))
                {
                    return ret;
                }

                // Sets the state OnPaint uses to show the unzipping message and hide the buttons.
                unZipping = true;
                buttonNo.Enabled = false;
                buttonYes.Enabled = false;
                Invalidate();

                // Only the first match is used, in the order Directory.GetFiles returns.
                String zipFile = files[0];

                ReadOptions options = new ReadOptions();
                options.StatusMessageWriter = Console.Out;

                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile, options))
                {
                    // Every entry is checked before ExtractAll, so a single rejected name throws
                    // and nothing is extracted.
                    foreach (ZipEntry entry in zip)
                    {
                        if (!isEntryWithinDirectory(entry.FileName))
                        {
                            throw new IOException("Zip entry outside of extraction folder: " + entry.FileName);
                        }
                    }

                    zip.ExtractAll(ZIP_FILE_DIRECTORY, ExtractExistingFileAction.OverwriteSilently);
                }

                // The zip is deleted only after a successful extraction, so a failure leaves it in
                // place for another attempt.
                File.Delete(zipFile);

                ret = true;

                unZipping = false;
            }
            catch (Exception)
            {
                // Any failure, including a rejected entry, clears unZipping and returns false; the
                // buttons stay disabled.
                unZipping = false; 
                return false;
            }


            return ret;
        }

        /// <summary>
        /// Accepts only relative names with no drive colon and no ".." segment.
        /// "Software_Updates/Install.exe" becomes "Software_Updates\Install.exe" and passes;
        /// "../x", "C:x" and "\x" fail, as do null and empty names.
        /// </summary>
        private static Boolean isEntryWithinDirectory(String entryName)
        {
            if (String.IsNullOrEmpty(entryName))
            {
                return false;
            }

            String name = entryName.Replace('/', '\\');

            if (Path.IsPathRooted(name) || (name.IndexOf(':') >= 0))
            {
                return false;
            }

            foreach (String part in name.Split('\\'))
            {
                // Trim also rejects segments such as ".. " that carry spaces.
                if (part.Trim() == "..")
                {
                    return false;
                }
            }

            return true;
        }


    }
}
