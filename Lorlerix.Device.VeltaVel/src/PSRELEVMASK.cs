/*
 * Holds an elevation mask decoded as one single-precision float from a message payload in PC byte
 * order; the same decoding serves query and set messages. SetFrom stores the message time in When,
 * then reads the float. An exception clears the mask to zero through Zero and makes the method
 * return false; otherwise it returns true.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PSRELEVMASK : PSRELEVMASKInfo, IWelterexInfo
    {
        public static string Type = "psrElevMask";
        public static int Ident = 1866;

        TypeHolder<float> psrElevMsk;

        public PSRELEVMASK()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            psrElevMsk = 0;
        }

        public virtual bool SetFrom(Message message)
        {
            //same for query and set!

            bool failure = true;

            try
            {
                var data = message.Data;
                var bytesReader = new IXMETRA.IO.BytesReader(data);
                // Fields are read in IXMETRA.ByteOrder.PC order.
                var reader = new IXMETRA.IO.OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);

                // When is kept even when the following read throws, since Zero resets only the
                // mask.
                When = message.When;
                psrElevMsk = reader.ReadSingle();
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

        public TypeHolder<float> PsrElevMsk
        {
            get
            {
                return psrElevMsk;
            }
        }

    }
}
