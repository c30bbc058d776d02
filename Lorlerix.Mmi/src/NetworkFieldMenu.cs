/*
 * Edits one network adapter's mode (DHCP or static) and its address, mask and gateway, then
 * applies them with a NetworkSettingCommand. The menu edits the object returned by ShallowCopy and
 * keeps the adapter passed in for comparison; DataChanged compares the two to enable Apply, and
 * the command writes the edited values onto the original. Field 0 opens an option popup, fields 1
 * to 3 open an IpAddressWidget, and OK in the popup refills the edited addresses for the chosen
 * mode. When the command leaves Waiting, the menu returns to the previous one and closes itself.
 */
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    public class NetworkFieldMenu : DataMenu
    {
        private NetworkSettingCommand networkCommand;
        private bool updating;
        private bool dhcpEnabled;

        private Network.Adapter adapter;
        /// <summary>
        /// This is the adapter passed in. DataChanged compares against it, and it is handed to the
        /// command as the target of the changes.
        /// </summary>
        private Network.Adapter originalAdapter;

        private IpAddressWidget addressWidget;
        private FieldOptions dhcpOptions;

        public NetworkFieldMenu(Lorlerix.Mmi.BaseClasses.MmiMenu previousForm, Network.Adapter _adapter) : base(previousForm)
        {
            originalAdapter = _adapter;
            // Edits are made on the object ShallowCopy returns, not on _adapter directly.
            adapter = _adapter.ShallowCopy();
            string[] options = { "DHCP", "Static" };
            dhcpOptions = new FieldOptions(options);
            if (adapter.Dhcp)
            {
                dhcpOptions.SelectedIndex = 0;
            }
            else
            {
                dhcpOptions.SelectedIndex = 1;

                // In static mode the shown values are read from the adapter, and any empty one is
                // replaced by its fallback from Configuration.Settings.
                adapter.IpAddress = adapter.GetIpAddress();
                adapter.SubnetMask = adapter.GetSubnetMask();
                adapter.Gateway = adapter.GetGateway();
                if (string.IsNullOrEmpty(adapter.IpAddress))
                {
                    adapter.IpAddress = Configuration.Settings.Instance.LanIpFallback;
                }
                if (string.IsNullOrEmpty(adapter.SubnetMask))
                {
                    adapter.SubnetMask = Configuration.Settings.Instance.LanSubnetMaskFallback;
                }
                if (string.IsNullOrEmpty(adapter.Gateway))
                {
                    adapter.Gateway = Configuration.Settings.Instance.LanGatewayFallback;
                }
            }

            dhcpEnabled = adapter.Dhcp;

            Resource = new System.Resources.ResourceManager("Lorlerix.Mmi.Settings.Network.NetworkField.Strings", System.Reflection.Assembly.GetExecutingAssembly());

            this.SetName(LocaleGetString("Name"));

            updating = false;
            this.DataWidget.ApplyButton.Enabled = false;
            // A command already registered under NetworkSettingCommand.Ident that is still Waiting
            // makes this menu start in the updating state.
            networkCommand = CommandManager.Instance.Find(NetworkSettingCommand.Ident) as NetworkSettingCommand;
            this.CheckCommandWaiting();

            this.addressWidget = new IpAddressWidget();

            this.DataWidget.SetFieldNames(new[] {"Mode",
                                                  "IP Address",
                                                  "Subnet Mask",
                                                  "Gateway"});

            this.DataWidget.Modifiable = true;
            this.DataWidget.FieldSelected += this.FieldSelected;

            this.PopupWidget.ParentSize = this.DataWidget.PageSize;
            this.PopupWidget.ParentLocation = this.DataWidget.PageLocation;
            this.addressWidget.ParentSize = this.DataWidget.PageSize;
            this.addressWidget.ParentLocation = this.DataWidget.PageLocation;
        }

        private void CheckCommandWaiting()
        {
            if (networkCommand != null)
            {
                if (networkCommand.State == Command.CommandState.Waiting)
                {
                    updating = true;
                }

                // Removing before adding keeps exactly one subscription, since FieldSelected calls
                // this right after SendCommand has already attached the handler.
                networkCommand.Completed -= this.HandleCommandCompleted;
                networkCommand.Completed += this.HandleCommandCompleted;
            }
        }

        private void HandleCommandCompleted(object sender, System.EventArgs e)
        {
            if (networkCommand == null)
            {
                return;
            }

            // Any state other than Waiting ends the edit: the path entry is removed, the previous
            // menu is shown and this one is closed.
            if (networkCommand.State != Command.CommandState.Waiting)
            {
                updating = false;
				DelPath();
                PreviousMenu.ShowMenu(this);
                this.CloseMenu();
			}
			else 
			{
                this.Invalidate();
			}
        }
		
        public override void CloseMenu()
        {
            if (addressWidget != null)
            {
                addressWidget.Dispose();
            }
 
            this.DataWidget.FieldSelected -= this.FieldSelected;

            base.CloseMenu();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Apply is enabled only when no command is waiting and DataChanged finds a difference.
            if (updating)
            {
                this.DataWidget.ApplyButton.Enabled = false;
                this.DataWidget.ApplyButton.Text = "Updating";
            }
            else
            {
                this.DataWidget.ApplyButton.Enabled = this.DataChanged();
                this.DataWidget.ApplyButton.Text = "Apply";
            }

            if (adapter != null)
            {
                // Index 1 is Static. Only then are the address fields filled from the edited copy,
                // with true as the third argument; with DHCP they are blanked and passed false.
                bool dhcpEnabled = dhcpOptions.SelectedIndex == 1;
				this.DataWidget.SetFieldValue(0, dhcpOptions.SelectedOption);
                if (dhcpEnabled)
                {
                    this.DataWidget.SetFieldValue(1, adapter.IpAddress, dhcpEnabled);
                    this.DataWidget.SetFieldValue(2, adapter.SubnetMask, dhcpEnabled);
                    this.DataWidget.SetFieldValue(3, adapter.Gateway, dhcpEnabled);
                }
                else
                {
                    this.DataWidget.SetFieldValue(1, "", false);
                    this.DataWidget.SetFieldValue(2, "", false);
                    this.DataWidget.SetFieldValue(3, "", false);
                }
            }
            else
            {
                this.DataWidget.SetFieldValue(0, "Acquiring data", false);
                this.DataWidget.SetFieldValue(1, "", false);
                this.DataWidget.SetFieldValue(2, "", false);
                this.DataWidget.SetFieldValue(3, "", false);
            }

			this.DrawMenu();
            this.DataWidget.Draw();
            this.PopupWidget.Draw();
            this.addressWidget.Draw();
            OffScreen.Instance.DrawImage(e);
        }

        protected override void MenuKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // While a command is waiting, arrow and OK keys are dropped.
            if (updating)
            {
				KEY c = (KEY)(byte)e.KeyCode;
				
				switch(c)
				{
				case KEY.UP:
				case KEY.DOWN:
				case KEY.LEFT:
				case KEY.RIGHT:
				case KEY.OK:
					return;
				}
            }
			
            // An open address widget takes every key for editing, and the base handler is not
            // called.
            if (addressWidget.Visible)
            {
                addressWidget.IpAddressWidgetKeyDown((KEY)(byte)e.KeyCode);
            }
            else if (this.PopupWidget.Visible && ((KEY)e.KeyCode == KEY.OK))
            {
                // OK in the mode popup resets the edited addresses before the base handler takes
                // the key: DHCP clears them, and Static refills them.
                bool dhcpEnabled = dhcpOptions.SelectedIndex == 0;
				if (dhcpEnabled)
				{
					this.dhcpEnabled = true;
					adapter.Gateway = "";
					adapter.IpAddress = "";
					adapter.SubnetMask = "";
				}
				else
				{
					this.dhcpEnabled = false;
					// GetDhcp refreshes originalAdapter.Dhcp. If the adapter is in DHCP mode, the
					// static fields start from the fallback settings; otherwise they start from
					// its current values.
					originalAdapter.GetDhcp();
					if (originalAdapter.Dhcp)
					{
						//wasDhcp
						adapter.Gateway = Configuration.Settings.Instance.LanGatewayFallback;
						adapter.IpAddress = Configuration.Settings.Instance.LanIpFallback;
						adapter.SubnetMask = Configuration.Settings.Instance.LanSubnetMaskFallback;
					}
					else
					{
						adapter.Gateway = originalAdapter.GetGateway();
						adapter.IpAddress = originalAdapter.GetIpAddress();
						adapter.SubnetMask = originalAdapter.GetSubnetMask();
					}
				}
                base.MenuKeyDown(sender, e);
            }
            //menu back
            else
            {
                try
                {
					base.MenuKeyDown(sender, e);
                }
                catch { }
            }
			
            // The menu repaints after every key so that Apply and the fields follow the latest
            // edits.
            this.Invalidate();
        }

        private void FieldSelected(object sender, System.EventArgs e)
        {
            if (this.DataWidget.ApplyButton.Selected)
            {
				// The mode is taken from the popup's selection at the moment Apply is pressed, and
				// it is stored on the edited copy before sending.
				this.dhcpEnabled = dhcpOptions.SelectedIndex == 0;
				adapter.Dhcp = dhcpEnabled;
				bool sent = this.SendCommand();
                this.DataWidget.ApplyButton.Enabled = !sent;
                updating = sent;
                this.CheckCommandWaiting();
            }
            else 
            {
                int screenIndex = this.DataWidget.SelectedFieldScreenIndex;

				this.PopupWidget.ScreenIndex = screenIndex;
				addressWidget.ScreenIndex = screenIndex;
				
				switch (this.DataWidget.SelectedFieldIndex)
                {
                    case 0:
						this.PopupWidget.SetFieldOptions(dhcpOptions);
						dhcpOptions.StartEdit();
						this.PopupWidget.Visible = true;
						break;
					case 1:
						this.addressWidget.SetAddress(adapter, 0);
						this.addressWidget.Visible = true;
						break;
					case 2:
						this.addressWidget.SetAddress(adapter, 1);
						this.addressWidget.Visible = true;
						break;
					case 3:
						this.addressWidget.SetAddress(adapter, 2);
						this.addressWidget.Visible = true;
						break;
				}
            }
        }

		private bool DataChanged()
		{
			// A mode change alone counts as a change. This test reads originalAdapter.Dhcp before
			// GetDhcp refreshes it below.
			if ((dhcpOptions.SelectedIndex == 0) != originalAdapter.Dhcp)
			{
				return true;
			}
			
			// With Static selected, the copy is compared with the fallback settings if the adapter
			// now reports DHCP, and otherwise with its current address, gateway and mask. For
			// example, an unchanged address and mask with a new gateway returns true.
			if (dhcpOptions.SelectedIndex != 0)
			{
				originalAdapter.GetDhcp();
				if (originalAdapter.Dhcp)
				{
					if (adapter.IpAddress != Configuration.Settings.Instance.LanIpFallback)
					{
						return true;
					}
					else if (adapter.Gateway != Configuration.Settings.Instance.LanGatewayFallback)
					{
						return true;
					}
					else if (adapter.SubnetMask != Configuration.Settings.Instance.LanSubnetMaskFallback)
					{						
						return true;
					}
				}
				else
				{
					if (adapter.IpAddress != originalAdapter.GetIpAddress())
					{
						return true;
					}
					else if (adapter.Gateway != originalAdapter.GetGateway())
					{
						return true;
					}
					else if (adapter.SubnetMask != originalAdapter.GetSubnetMask())
					{						
						return true;
					}
				}
			}			
			return false;
		}

        private bool SendCommand()
        {
            // Nothing is sent when DataChanged finds no difference, and the caller then leaves
            // Apply enabled.
            if (!this.DataChanged())
            {
                return false;
            }
            if (networkCommand != null)
            {
                networkCommand.Completed -= this.HandleCommandCompleted;
			}

            // The new command replaces the old reference after the old one's handler is detached.
            // It is registered with CommandManager so the constructor's Find by Ident can pick it
            // up when the menu is opened again.
            networkCommand = new NetworkSettingCommand(IXMETRA.Timer.UI, originalAdapter, adapter, this.dhcpEnabled);
            CommandManager.Instance.Add(networkCommand);
            networkCommand.Completed += this.HandleCommandCompleted;
            networkCommand.Start();
			
			return true;
		}
	}
}
