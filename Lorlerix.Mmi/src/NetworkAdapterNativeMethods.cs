// Stand-in for the unit's IP Helper call GetAdaptersInfo (iphlpapi, device only): the adapters are read
// with System.Net.NetworkInformation and written in the IP_ADAPTER_INFO layout; nothing is changed.
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// GetAdaptersInfo as NetworkAdapters calls it: fills the buffer with a chain of IP_ADAPTER_INFO
    /// entries, one for each IPv4 adapter that is not a loopback.
    /// </summary>
    public static class NetworkAdapterNativeMethods
    {
        /// <summary>
        /// These values are the Win32 error codes with the same names, so callers can check the
        /// result as they would check the IP Helper call.
        /// </summary>
        public const int ErrorSuccess = 0;
        public const int ErrorBufferOverflow = 111;
        public const int ErrorNoData = 232;

        /// <summary>
        /// Writes the adapters to pAdapterInfo. When the buffer is too small, the size needed is
        /// written to pOutBufLen and ErrorBufferOverflow is returned.
        /// </summary>
        public static int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pOutBufLen)
        {
            // All adapters are read first, because the buffer size needed is only known once it is
            // clear how many entries will be kept.
            List<NetworkAdapters.IP_ADAPTER_INFO> infos = new List<NetworkAdapters.IP_ADAPTER_INFO>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                NetworkAdapters.IP_ADAPTER_INFO info;
                // The index is 1-based and counts only adapters kept: when the second kept adapter
                // is read, Count is 1 and its index is 2. Skipped interfaces use up no index.
                if (ReadAdapter(nic, infos.Count + 1, out info))
                {
                    infos.Add(info);
                }
            }

            // With no adapter kept, the method returns before any size check, so pOutBufLen is
            // left as the caller gave it.
            if (infos.Count == 0)
            {
                return ErrorNoData;
            }

            int size = Marshal.SizeOf(typeof(NetworkAdapters.IP_ADAPTER_INFO));
            // Entries are laid out back to back, so three entries of size S need 3*S bytes. The
            // product is taken as long so it cannot overflow int.
            long needed = (long)size * infos.Count;
            // A zero pointer works as a size query. The caller gets the needed size, nothing is
            // written, and the caller can call again with a buffer that large.
            if (pAdapterInfo == IntPtr.Zero || pOutBufLen < needed)
            {
                pOutBufLen = needed;
                return ErrorBufferOverflow;
            }

            for (int i = 0; i < infos.Count; i++)
            {
                NetworkAdapters.IP_ADAPTER_INFO info = infos[i];
                // Entry i starts i*size bytes into the buffer. Next points to the entry right
                // after it, and the last entry's Next is zero, which ends the chain.
                IntPtr entry = new IntPtr(pAdapterInfo.ToInt64() + (long)size * i);
                info.Next = (i + 1 < infos.Count) ? new IntPtr(entry.ToInt64() + size) : IntPtr.Zero;
                // fDeleteOld is false because the buffer holds no earlier structure to free.
                Marshal.StructureToPtr(info, entry, false);
            }
            return ErrorSuccess;
        }

        /// <summary>
        /// Returns false when the IP properties cannot be read or the interface has no IPv4 unicast
        /// address, so the caller leaves that interface out.
        /// </summary>
        private static bool ReadAdapter(NetworkInterface nic, int index, out NetworkAdapters.IP_ADAPTER_INFO info)
        {
            info = new NetworkAdapters.IP_ADAPTER_INFO();
            IPInterfaceProperties properties;
            try
            {
                properties = nic.GetIPProperties();
            }
            catch (NetworkInformationException)
            {
                return false;
            }

            UnicastIPAddressInformation unicast = null;
            foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    unicast = address;
                    break;
                }
            }
            if (unicast == null)
            {
                return false;
            }

            string gateway = string.Empty;
            // Only the first IPv4 gateway is kept; with none, the gateway string stays empty.
            foreach (GatewayIPAddressInformation address in properties.GatewayAddresses)
            {
                if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                {
                    gateway = address.Address.ToString();
                    break;
                }
            }

            // If reading the IPv4 properties fails, DHCP is reported as off rather than the
            // adapter being dropped.
            bool dhcp = false;
            try
            {
                IPv4InterfaceProperties ipv4 = properties.GetIPv4Properties();
                dhcp = ipv4 != null && ipv4.IsDhcpEnabled;
            }
            catch (Exception)
            {
            }

            byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
            info.ComboIndex = index;
            info.Index = index;
            info.AdapterName = Text(nic.Name, 260);
            info.AdapterDescription = Text(nic.Description, 132);
            // Address holds at most 8 bytes, so a longer physical address is cut to its first 8.
            // AddressLength gives the valid count, for example 6 for a 6-byte address.
            info.AddressLength = (uint)Math.Min(mac.Length, 8);
            info.Address = new byte[8];
            Array.Copy(mac, info.Address, (int)info.AddressLength);
            info.DhcpEnabled = dhcp ? 1u : 0u;
            info.IpAddressList = AddrString(unicast.Address.ToString(), MaskOf(unicast));
            info.GatewayList = AddrString(gateway, string.Empty);
            // Servers that are not read are written as all-NUL strings.
            info.DhcpServer = AddrString(string.Empty, string.Empty);
            info.PrimaryWinsServer = AddrString(string.Empty, string.Empty);
            info.SecondaryWinsServer = AddrString(string.Empty, string.Empty);
            return true;
        }

        private static string MaskOf(UnicastIPAddressInformation unicast)
        {
            try
            {
                if (unicast.IPv4Mask != null)
                {
                    return unicast.IPv4Mask.ToString();
                }
            }
            catch (NotImplementedException)
            {
            }
            return string.Empty;
        }

        private static NetworkAdapters.IP_ADDR_STRING AddrString(string address, string mask)
        {
            NetworkAdapters.IP_ADDR_STRING s = new NetworkAdapters.IP_ADDR_STRING();
            s.IpAddress.Address = Text(address, 16);
            s.Mask.Address = Text(mask, 16);
            return s;
        }

        /// <summary>
        /// ASCII text, NUL padded, cut to leave room for the NUL.
        /// </summary>
        private static byte[] Text(string text, int length)
        {
            // For example, Text("eth0", 16) gives the four letters followed by twelve zero bytes.
            // A 20-character text with length 16 keeps only 15 characters, so the last byte stays
            // NUL.
            byte[] bytes = new byte[length];
            byte[] ascii = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, length - 1));
            return bytes;
        }
    }
}
