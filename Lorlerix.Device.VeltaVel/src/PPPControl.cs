/*
 * Decodes a PPP control message into a single PPP type value and exposes it read-only. The
 * constructor clears state through Zero. SetFrom then stamps When from the message and reads one
 * unsigned long from the payload in PC byte order, casting it to ePPPType. Any exception during
 * decoding resets the value to NONE through Zero.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PPPControl : PPPControlInfo, IWelterexInfo
    {
        public static string Type = "PppCtrl";
        public static int Ident = 1707;

        /// <summary>
        /// Values arrive by a plain cast from the payload, so a number with no member here, such as
        /// 4, still converts without error.
        /// </summary>
        public enum ePPPType
        {
            NONE = 0,
            TERRASTAR = 1,
            LORLERIX = 2,
            PACE = 3,
            ULTRA = 5,
            TERRASTAR_D = 6,
            APEX = 7,
            AUTO = 100
        }

        ePPPType ppp;

        public PPPControl()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            ppp = ePPPType.NONE;
        }

        public virtual bool SetFrom(Message message)
        {
            // failure starts true and is set false only by an exception; the method returns it, so
            // true means the payload was decoded.
            bool failure = true;

            try
            {
                var data = message.Data;
                var bytesReader = new IXMETRA.IO.BytesReader(data);
                var reader = new IXMETRA.IO.OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);

                When = message.When;

                ppp = (ePPPType)reader.ReadULong();
            }
            catch (Exception)
            {
                failure = false;
            }

            if (!failure)
            {
                Zero();
            }
            return failure;
        }

        public ePPPType PPP
        {
            get
            {
                return ppp;
            }
        }
    }
}
