/*
 * Applies an edited network adapter to the live one as a Command under Ident 402. OnStart copies
 * the edited mode, address, mask and gateway onto the original adapter and writes each through its
 * setter. For a static address it also stores the values as fallbacks, both on the adapter and in
 * Configuration.Settings, before rebinding. A timer repeater then calls CheckState, which reports
 * Success at once, so the command completes on the repeater's first tick and OnComplete removes
 * the repeater.
 */
using System;
using Lorlerix.Mmi.BaseClasses;

namespace Lorlerix.Mmi
{
    public class NetworkSettingCommand : Command
    {
		public const int Ident = 402;
        private Network.Adapter adapter;
        private Network.Adapter originalAdapter;
        private bool dhcpEnabled;
		
		public NetworkSettingCommand(IXMETRA.Timer _timer, Network.Adapter _originalAdapter, Network.Adapter adapterUpdate, bool _dhcpEnabled) : base(Ident, _timer)
        {
            adapter = adapterUpdate;
            dhcpEnabled = _dhcpEnabled;
            originalAdapter = _originalAdapter;
		}
		
        protected override void CheckState()
        {
			SetState(CommandState.Success);
			OnComplete();
		}
		
		protected override void OnStart()
        {
			base.OnStart();
            originalAdapter.Dhcp = adapter.Dhcp;
            originalAdapter.IpAddress = adapter.IpAddress;
            originalAdapter.SubnetMask = adapter.SubnetMask;
            originalAdapter.Gateway = adapter.Gateway;
            originalAdapter.SetDhcp(originalAdapter.Dhcp);
            originalAdapter.SetIpAddress(originalAdapter.IpAddress);
            originalAdapter.SetSubnetMask(originalAdapter.SubnetMask);
            originalAdapter.SetGateway(originalAdapter.Gateway);

            // Only static settings become the fallbacks that NetworkFieldMenu offers when the user
            // switches an adapter from DHCP to Static.
            if (!adapter.Dhcp)
            {
                originalAdapter.SetFallbackIP(originalAdapter.IpAddress);
                originalAdapter.SetFallbackSubnetMask(originalAdapter.SubnetMask);
                originalAdapter.ApplyFallbackSubnetMask(originalAdapter.IpAddress, originalAdapter.SubnetMask);
                Configuration.Settings.Instance.LanIpFallback = originalAdapter.IpAddress;
                Configuration.Settings.Instance.LanGatewayFallback = originalAdapter.Gateway;
                Configuration.Settings.Instance.LanSubnetMaskFallback = originalAdapter.SubnetMask;
            }
            
            originalAdapter.RebindAdapter();

            timer.AddRepeat(1000, 1000, HandleCheckRepeater);
        }

        private void HandleCheckRepeater(object sender, EventArgs args)
        {
            CheckState();
        }
        
        protected override void OnComplete()
        {
            timer.Remove(HandleCheckRepeater);
            base.OnComplete();
        }
    }
}
