/*
 * Resolves host names to IPv4 addresses and addresses back to host names, caching reverse lookups
 * in a static dictionary keyed by the address text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace IXMETRA.IO
{
    public class SocketInfo
    {
        public static IPAddress GetAddress(string host)
        {
            try
            {

                // "localhost" in any letter case goes straight to the IPv4 loopback without a DNS
                // query.
                if (0 == String.Compare("localhost", host, StringComparison.OrdinalIgnoreCase))
                    return IPAddress.Loopback;

                IPHostEntry entry = Dns.GetHostEntry(host);
                IPAddress[] addresses = entry.AddressList;

                foreach (IPAddress address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                        return address;
                }
            }
            catch (Exception)
            {
            }

            // the hard way
            try
            {
                // Reached when DNS fails or returns no IPv4 address; a literal such as an IPv6
                // address can still parse here, and null means neither way worked.
                return IPAddress.Parse(host);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static String GetHost(IPAddress address)
        {
            string host = address.ToString();
            if (hostLookup.ContainsKey(host))
                return hostLookup[host];

            try
            {
                IPHostEntry entry = Dns.GetHostEntry(address);
                host = entry.HostName;
            }
            catch (Exception)
            {
            }

            // A failed reverse lookup caches the address text itself, so the same address is not
            // queried again.
            hostLookup[address.ToString()] = host;

            return host;
        }

        private static Dictionary<string, string> hostLookup = new Dictionary<string, string>();
    }
}
