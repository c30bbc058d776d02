using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Serial ports info.
    /// </summary>
    public class SERIALCFG : SERIALCFGInfo, IWelterexInfo
    {
        // Type constants.
        public static string Type = "SerialCfg";
        /// <summary>
        /// Static, not const, unlike the identifiers in BaseVectorCart.
        /// </summary>
        public static int Ident = 1246;

        /// <summary>
        /// Baud rate of each port reported, by port name (COM1, COM2, ...).
        /// </summary>
        public Dictionary<string, uint> BaudRates = new Dictionary<string, uint>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public SERIALCFG()
            : base(Type)
        {
            Zero();
        }

        /// <summary>
        /// Reset to an uninitialized state.
        /// </summary>
        public void Zero()
        {
        }

        /// <summary>
        /// Set info from a Welterex stream message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            bool result = true;

            try
            {
                Bytes bytes = message.Data;
                BytesReader stream = new BytesReader(bytes);
                OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

                When = message.When;

                // A count, then per port: port, baud rate, parity, data bits, stop bits,
                // handshake and echo (32 bits each).
                uint count = reader.ReadULong();
                for (int i = 0; i < count; i++)
                {
                    string port = ((LogList.ePort)reader.ReadULong()).ToString();
                    BaudRates[port] = reader.ReadULong();
                    reader.ReadBytes(20);
                }
            }
            catch (Exception)
            {
                result = false;
            }

            if (!result)
            {
                Zero();
            }

            return result;
        }
    }
}
