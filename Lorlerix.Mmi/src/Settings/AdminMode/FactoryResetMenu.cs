using System;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using Microsoft.Win32;

using IXMETRA.IO;

using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi.Settings.AdminMode
{
	/// <summary>
	/// Summary description for FactoryResetMenu.
	/// </summary>
    public class FactoryResetMenu : ButtonsPathMenu
    {
        /// <summary>
        /// Source tree copied over the live config tree; RestoreDirectory derives each target path
        /// by replacing "\factory.config" with "\config" in the source path.
        /// </summary>
        private const string FACTORY_CONFIG_DIR = "\\Application\\Lorlerix\\factory.config";

        /// <summary>
        /// Static LAN defaults written to the registry by ResetNetwork; DHCP is switched off so
        /// these take effect after the reboot.
        /// </summary>
        private const string lanIpFallback = "192.168.2.5";
        private const string lanGatewayFallback = "192.168.2.1";
        private const string lanSubnetMaskFallback = "255.255.255.0";
        private const string regName = @"COMM\FEC1\Parms\TcpIp";

		#region Constructors
		/// <summary>
		/// Constructor for the FactoryResetMenu Class.
		/// </summary>
        public FactoryResetMenu(MmiMenu previousForm)
                : base(previousForm)
        {
            // Create new ResourceManager for the Language this Menu will be Displayed in.
            Resource = new ResourceManager("Lorlerix.Mmi.Settings.AdminMode.FactoryReset.Strings",
                                           System.Reflection.Assembly.GetExecutingAssembly());

            SetName(LocaleGetString("Name"));
            SetButtons();
        }
        #endregion

        #region Override Events
		/// <summary>
		/// Overrides the OnPaint event.
		/// </summary>
		/// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using (var stringFormat = new StringFormat())
			using (var normal = new Font(Style.Instance.FontName, Style.Instance.SmallFontSize, FontStyle.Regular))
			using (var color = new SolidBrush(Style.Instance.TextColorDelegate()))
			{
				RectangleF position = new RectangleF(10, 70, 300, 100);
                stringFormat.Alignment = StringAlignment.Near;
                OffScreen.Instance.Gx.DrawString(LocaleGetString("message"), normal, color, position, stringFormat);
            }

            OffScreen.Instance.DrawImage(e);
		}
        #endregion

        #region Events

        /// <summary>
		/// Action that must be executed when a user selects a Key.
		/// </summary>
		/// <param name="sender">Sender Object.</param>
		/// <param name="e">KeyEventArgs that contains the event data.</param>
		protected override void MenuKeyDown(object sender, KeyEventArgs e)
        {
            base.MenuKeyDown(sender, e);

			if (Buttons == null)
			{ return; }

			if (e.KeyCode == Keys.Enter)
			{
				// Button 0 is Cancel and button 1 is Reset, matching the order set in SetButtons.
				if (Buttons[0].Selected) //CANCEL
				{
					DelPath();
                    PreviousMenu.ShowMenu(this);
					CloseMenu();
				}
				else if (Buttons[1].Selected) //RESET
				{
                    try
                    {
                        // When the factory tree is absent, nothing is restored and the network is
                        // left as is, but the device still reboots below.
                        if (Directory.Exists(FACTORY_CONFIG_DIR))
                        {
                            RestoreDirectory(FACTORY_CONFIG_DIR);

                            //Delete the commission time, so that it is seel default after restart
                            if (File.Exists(@"\Application\Lorlerix\config\Commission.date"))
                            {
                                File.Delete(@"\Application\Lorlerix\config\Commission.date");
                            }

                            // Runs after the directory copy so the registry network values come
                            // out as the fixed defaults.
                            ResetNetwork();
                        }
                        // Even if restoring directory has failed,
                        // an automatic reboot is still necessary, otherwise the user is locked in the Mmi

                        RebootNativeMethods.Reboot();
                    }
                    catch (Exception)
                    {
                        RebootNativeMethods.Reboot();
                    }					
				}
			}
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reset IP settings to factory defaults.
        /// </summary>
        /// <remarks>
        /// This method has been copied from WaaSInitTask.
        /// During a factory reset, it appeared necessary to repeat this action after the directory overwrite.
        /// </remarks>
        public void ResetNetwork()
        {
            // Opened writable; if the key does not exist, nothing is changed and no error is
            // raised.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(regName, true);
            if (key != null)
            {
                key.SetValue("AutoIP", lanIpFallback);
                key.SetValue("IpAddress", lanIpFallback);
                key.SetValue("AutoSubnet", lanSubnetMaskFallback);
                key.SetValue("AutoMask", lanSubnetMaskFallback);
                key.SetValue("SubnetMask", lanSubnetMaskFallback);
                key.SetValue("DefaultGateway", lanGatewayFallback);
                key.SetValue("DhcpIPAddress", "");
                key.SetValue("DhcpSubnetMask", "");
                key.SetValue("DhcpDefaultGateway", "");
                // Written as an integer value, unlike the string entries above.
                key.SetValue("EnableDHCP", 0);
                key.Close();
            }
        }

        /// <summary>
        /// Recursive Method for restoring all files on the directory.
        /// </summary>
        /// <param name="directory">The specified Directory.</param>
		private void RestoreDirectory(string directory)
		{
            String[] files = Directory.GetFiles(directory);

            // Do not copy the VERDANA.TTF font file, since mixing of upper and lower case in filenames will cause problems.
            foreach (String file in files)
            {
                // Both spellings are checked because Contains is case-sensitive; a mixed-case name
                // such as "Verdana.ttf" would still be copied.
                if (!file.Contains("verdana.ttf") && !file.Contains("VERDANA.TTF"))
                {
                    // Target folders are not created here, so a factory subfolder without a
                    // matching config folder makes File.Copy throw and stops the restore.
                    String newFilePath = file.Replace("\\factory.config", "\\config");
                    // Overwrites existing files; config files with no factory counterpart are
                    // kept.
                    File.Copy(file, newFilePath, true);
                }
            }

            
            String[] dirs = Directory.GetDirectories(directory);
            foreach (String dir in dirs)
            {
                // Files of a directory are copied before its subdirectories are visited.
                RestoreDirectory(dir);
            }
		}
        #endregion

        #region Private Helper Methods

		/// <summary>
		/// Set Buttons on Menu.
		/// </summary>
        private void SetButtons()
        {
            // Makes two buttons available; both indexes below rely on this.
            SetLastButton(2);

            Buttons[0].Text = LocaleGetString("Cancel");
            Buttons[0].Location = new Point(30, 190);
            Buttons[0].Size = new Size(100, 40);

            Buttons[1].Text = LocaleGetString("Reset");
            Buttons[1].Location = new Point(190, 190);
            Buttons[1].Size = new Size(100, 40);
        }
        #endregion
	}
}
