/*
 * Reads the machine's network adapters once, at construction, into a list of Network.Adapter
 * objects exposed through Count, an indexer and an enumerator. The nested structs mirror the
 * native IP_ADAPTER_INFO layout of the Win32 GetAdaptersInfo call so the returned buffer can be
 * marshalled. The constructor walks that buffer's linked list. Fixed-size NUL-terminated byte
 * arrays become ASCII strings, and the hardware address is formatted as hex. The list does not
 * change afterwards; a new instance reads the system again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lorlerix.Mmi
{
	/// <summary>
	/// Summary description for NetworkAdapters.
	/// </summary>
	/// 
    
    public class NetworkAdapters
	{

        #region Inner Types
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct IP_ADDRESS_STRING
        {
            /// <summary>
            /// Holds a dotted IPv4 address as ASCII text, NUL-terminated within 16 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] Address;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct IP_ADDR_STRING
        {
            /// <summary>
            /// Links to further addresses of the same kind; the constructor reads only the first
            /// entry.
            /// </summary>
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING Mask;
            public int Context;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct IP_ADAPTER_INFO
        {
            /// <summary>
            /// Next adapter in the native list, zero at the end.
            /// </summary>
            public IntPtr Next;
            public int ComboIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
            public byte[] AdapterName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 132)]
            public byte[] AdapterDescription;
            public uint AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Address;
            public int Index;
            public uint Type;
            public uint DhcpEnabled;
            public IntPtr CurrentIpAddress;
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool HaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public int LeaseObtained;
            public int LeaseExpires;
        }
        #endregion

        #region Private members

        private List<Network.Adapter> adapterList;
        private const int MaxAdapterNameLength = 256;
        private const int MaxAdapterDescriptionLength = 128;
        private const int MaxAdapterAddressLength = 8;
        /// <summary>
        /// Returned when the supplied buffer is too small; GetAdaptersInfo then reports the needed
        /// size through its size argument.
        /// </summary>
        private const int ErrorBufferOverflow = 111; // Win32 bufferoverflow

        #endregion

        #region ctor's
        /// ****************************************
        /// <summary>
        /// Constructor reading the list of network adapters from the system
        /// </summary>
        /// ****************************************
        public NetworkAdapters()
		{
            adapterList = new List<Network.Adapter>();

            long structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
            // First attempt uses room for a single adapter.
            IntPtr pArray = Marshal.AllocHGlobal((int)structSize);

            int ret = NetworkAdapterNativeMethods.GetAdaptersInfo(pArray, ref structSize);
            if (ret == ErrorBufferOverflow) // ERROR_BUFFER_OVERFLOW == 111
            {
                // Buffer was too small, reallocate the correct size for the buffer.
                pArray = Marshal.ReAllocHGlobal(pArray, (IntPtr)structSize);

                ret = NetworkAdapterNativeMethods.GetAdaptersInfo(pArray, ref structSize);
            } 

            // Any other failure leaves the list empty.
            if (ret == 0)
            {
                IntPtr pEntry = pArray;
                do
                {
                    IP_ADAPTER_INFO ai;
                    // Copies one entry out of the native buffer so its fields can be read as
                    // managed arrays.
                    ai = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(IP_ADAPTER_INFO));

                    Network.Adapter adapter = new Network.Adapter();
                    adapter.Index = ai.Index.ToString();

                    int i = 0;
                    // Scan to the first NUL, bounded to 256 bytes, so the string stops at the
                    // name's terminator.
                    for (; i < MaxAdapterNameLength; i++)
                    {
                        if (ai.AdapterName[i] == 0)
                        {
                            break;
                        }
                    }
                    
                    adapter.Name = System.Text.Encoding.ASCII.GetString(ai.AdapterName, 0, i);
                    
                    i = 0;
                    for (; i < MaxAdapterDescriptionLength; i++)
                    {
                        if (ai.AdapterDescription[i] == 0)
                        {
                            break;
                        }
                    }
                    adapter.Description = System.Text.Encoding.ASCII.GetString(ai.AdapterDescription, 0, i);

                    i = 0;
                    // Every address string is read the same way: up to the NUL within 16 bytes.
                    for (; i < 16; i++)
                    {
                        if (ai.IpAddressList.IpAddress.Address[i] == 0)
                        {
                            break;
                        }
                    }
                    adapter.IpAddress = System.Text.Encoding.ASCII.GetString(ai.IpAddressList.IpAddress.Address, 0, i);

                    i = 0;
                    for (; i < 16; i++)
                    {
                        if (ai.IpAddressList.Mask.Address[i] == 0)
                        {
                            break;
                        }
                    }
                    adapter.SubnetMask = System.Text.Encoding.ASCII.GetString(ai.IpAddressList.Mask.Address, 0, i);

                    i = 0;
                    for (; i < 16; i++)
                    {
                        if (ai.GatewayList.IpAddress.Address[i] == 0)
                        {
                            break;
                        }
                    }
                    adapter.Gateway = System.Text.Encoding.ASCII.GetString(ai.GatewayList.IpAddress.Address, 0, i);

                    i = 0;
                    for (; i < 16; i++)
                    {
                        if (ai.DhcpServer.IpAddress.Address[i] == 0)
                        {
                            break;
                        }
                    }
                    string dhcpServerString = System.Text.Encoding.ASCII.GetString(ai.DhcpServer.IpAddress.Address, 0, i);
                    System.Diagnostics.Debug.WriteLine("DHCP Server: {0}",dhcpServerString);


                    string macAddressString = "";
                    // Only AddressLength of the 8 address bytes are used, each as two uppercase
                    // hex digits without separators, e.g. 00 1A 2B gives "001A2B".
                    for (int j = 0; j < ai.AddressLength; j++)
                    {
                        macAddressString += String.Format("{0:X2}", ai.Address[j]);
                    }
                    adapter.MacAddress = macAddressString;

                    adapter.GetDhcp();
                    adapterList.Add(adapter);		

			        // Follow the native list until Next is zero.
			        pEntry = ai.Next;

                } while (pEntry != IntPtr.Zero);
            }

            // The adapters already hold managed copies of every value, so the native buffer is
            // released here.
            Marshal.FreeHGlobal(pArray);
        }
        #endregion

        #region Public Properties and Indexers

        public int Count
        {
            get { return adapterList.Count; }
        }

        public Network.Adapter this[int index]
        {
            get
            {
                // Out-of-range high indexes give null; a negative index still throws from List.
                if (index < this.adapterList.Count)
                {
                    return this.adapterList[index];
                }
                return null;
            }
        }
        #endregion

        #region Enumerators

        /// ****************************************
        /// <summary>
        /// IEnumerator loop allowing the "foreach" statement
        /// </summary>
        /// <returns>current adapter element</returns>
        /// ****************************************
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Non-generic, so foreach yields each adapter as object unless the loop variable is
            // typed.
            for (int i = 0; i < this.adapterList.Count; i++)
            {
                yield return adapterList[i];
            }
        }
        #endregion
    }
}
