/*
 * Recognises position messages of type PPPPOS and records their timestamp; no payload fields are
 * decoded or stored. SetFrom first clears state, then returns false for query messages and for
 * messages whose type string differs from Type. Only after both checks does it build a reader and
 * copy When, returning true unless that throws. GetPosition returns a newly constructed Position
 * on each call.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class PPPPOS : GPSPositionInfo, IWelterexInfo
    {
        public static string Type = "PPPPOS";
        public static int Ident = 1538;
        public const double TowScaleFactor = 0.001;


        public PPPPOS()
            : base(Type)
        {
            Zero();
        }

        public void Zero()
        {
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();
            if (message.IsQuery)
            {
                return false;
            }
            if (message.GetType() != Type)
            {
                return false;
            }
            bool failure = true;
            try
            {
                var data = message.Data;
                var bytesReader = new IXMETRA.IO.BytesReader(data);
                var reader = new IXMETRA.IO.OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);

                When = message.When;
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

        public Position GetPosition()
        {
            return new Position();
        }
    }
}
