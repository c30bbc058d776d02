// Stand-in for the unit's network adapter settings (device only): values are read from this machine with
// System.Net.NetworkInformation; changes are recorded here and never applied to this machine.
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lorlerix.Mmi.Network
{
    /// <summary>
    /// One network adapter: the values NetworkAdapters read, the live values (Get...) and the
    /// settings that the Network screen changes (Set..., then RebindAdapter).
    /// </summary>
    public class Adapter
    {
        /// <summary>
        /// Settings set for each adapter name, as the unit would keep them.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> recorded =
            new Dictionary<string, Dictionary<string, string>>();

        public string Index;
        public string Name;
        public string Description;
        public string IpAddress;
        public string SubnetMask;
        public string Gateway;
        public string MacAddress;
        public bool Dhcp;

        /// <summary>
        /// Number of times the adapter was told to take on its settings.
        /// </summary>
        public int RebindCount { get; private set; }

        public Adapter ShallowCopy()
        {
            return (Adapter)MemberwiseClone();
        }

        /// <summary>
        /// Reads whether the adapter uses DHCP into Dhcp.
        /// </summary>
        public void GetDhcp()
        {
            string value = Recorded("EnableDHCP");
            if (value != null)
            {
                Dhcp = value == "1";
                return;
            }
            IPInterfaceProperties properties = Properties();
            try
            {
                Dhcp = properties != null && properties.GetIPv4Properties().IsDhcpEnabled;
            }
            catch (Exception)
            {
                Dhcp = false;
            }
        }

        public string GetIpAddress()
        {
            string value = Recorded("IpAddress");
            if (value != null)
            {
                return value;
            }
            UnicastIPAddressInformation unicast = Unicast();
            return unicast == null ? string.Empty : unicast.Address.ToString();
        }

        public string GetSubnetMask()
        {
            string value = Recorded("SubnetMask");
            if (value != null)
            {
                return value;
            }
            UnicastIPAddressInformation unicast = Unicast();
            try
            {
                return (unicast == null || unicast.IPv4Mask == null) ? string.Empty : unicast.IPv4Mask.ToString();
            }
            catch (NotImplementedException)
            {
                return string.Empty;
            }
        }

        public string GetGateway()
        {
            string value = Recorded("DefaultGateway");
            if (value != null)
            {
                return value;
            }
            IPInterfaceProperties properties = Properties();
            if (properties != null)
            {
                foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                {
                    if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return gateway.Address.ToString();
                    }
                }
            }
            return string.Empty;
        }

        public void SetDhcp(bool dhcp)
        {
            Record("EnableDHCP", dhcp ? "1" : "0");
        }

        public void SetIpAddress(string ipAddress)
        {
            Record("IpAddress", ipAddress);
        }

        public void SetSubnetMask(string subnetMask)
        {
            Record("SubnetMask", subnetMask);
        }

        public void SetGateway(string gateway)
        {
            Record("DefaultGateway", gateway);
        }

        /// <summary>
        /// The address the adapter falls back to when DHCP gets none.
        /// </summary>
        public void SetFallbackIP(string ipAddress)
        {
            Record("AutoCfgIpAddress", ipAddress);
        }

        public void SetFallbackSubnetMask(string subnetMask)
        {
            Record("AutoCfgSubnetMask", subnetMask);
        }

        /// <summary>
        /// Takes the fallback address and mask into use now.
        /// </summary>
        public void ApplyFallbackSubnetMask(string ipAddress, string subnetMask)
        {
            Record("AutoCfgIpAddress", ipAddress);
            Record("AutoCfgSubnetMask", subnetMask);
        }

        /// <summary>
        /// On the unit the adapter restarts with its settings; here it is only counted.
        /// </summary>
        public void RebindAdapter()
        {
            RebindCount++;
        }

        /// <summary>
        /// A setting recorded for this adapter, or null.
        /// </summary>
        public string Recorded(string key)
        {
            lock (recorded)
            {
                Dictionary<string, string> values;
                string value;
                if (Name != null && recorded.TryGetValue(Name, out values) && values.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }

        private void Record(string key, string value)
        {
            lock (recorded)
            {
                Dictionary<string, string> values;
                if (!recorded.TryGetValue(Name ?? string.Empty, out values))
                {
                    values = new Dictionary<string, string>();
                    recorded[Name ?? string.Empty] = values;
                }
                values[key] = value;
            }
        }

        private IPInterfaceProperties Properties()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.Name == Name)
                {
                    try
                    {
                        return nic.GetIPProperties();
                    }
                    catch (NetworkInformationException)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        private UnicastIPAddressInformation Unicast()
        {
            IPInterfaceProperties properties = Properties();
            if (properties != null)
            {
                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address;
                    }
                }
            }
            return null;
        }
    }
}
