/*
 * Holds an elevation mask value read as one single-precision float from a message payload in PC
 * byte order. SetFrom records the message time in When before reading. On an exception the mask is
 * reset to zero by Zero and false is returned; otherwise true is returned.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PPPELEVMASK : PPPELEVMASKInfo, IWelterexInfo
    {
        public static string Type = "pppElevMask";
        public static int Ident = 1555;

        TypeHolder<float> pppElevMsk;

        public PPPELEVMASK()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
            pppElevMsk = 0;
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

                // When stays set even if the read below throws, because Zero clears only the mask.
                When = message.When;
                pppElevMsk = reader.ReadSingle();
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

        public TypeHolder<float> PPPElevMsk
        {
            get
            {
                return pppElevMsk;
            }
        }

    }
}
