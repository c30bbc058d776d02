using System;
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
            }
            catch (Exception)
            {
                result = true;
            }

            if (!result)
            {
                Zero();
            }

            return result;
        }
    }
}
