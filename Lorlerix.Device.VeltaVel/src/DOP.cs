/*
 * Decodes a dilution-of-precision report from a binary message body into five float DOP values, a
 * system count and a time-system code, and exposes them as doubles. SetFrom fills the fields from
 * the payload and Zero resets them. Query is a prebuilt query message of this type, which SetFrom
 * itself rejects.
 */
using System;

using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for DOP.
	/// </summary>
    public class DOP: GPSInfo, IWelterexInfo
    { 
        //------------------------------------------------------------
        public static string Type = "DOP";
        public static int Ident = 1163;
        //------------------------------------------------------------
        public static Message Query = new Message(Type, true);
        //------------------------------------------------------------
        private TypeHolder<float> gdop;
        private TypeHolder<float> pdop;
        private TypeHolder<float> hdop;
        private TypeHolder<float> vdop;
        private TypeHolder<float> tdop;
        private uint nSys;
        private eDopTimeSystem sys;
        //------------------------------------------------------------
        public double GDOP          {get {return (float)gdop;}}
        public double HDOP          {get {return (float)hdop;}}
        public double PDOP          {get {return (float)pdop;}}
        public double VDOP          {get {return (float)vdop;}}
        public double TDOP          {get {return (float)tdop;}}
        public double NSys          {get {return nSys;}}
        public  eDopTimeSystem System   {get {return sys;}}
        //------------------------------------------------------------
        public DOP() : base(Ident, Type, Type)
        {
            Zero();
        }
        public void Zero()
        {
            gdop            = 0.0F;
            pdop            = 0.0F;
            hdop            = 0.0F;
            vdop            = 0.0F;
            tdop            = 0.0F;

            nSys            = 0;
            sys             = eDopTimeSystem.auto;
        }
        /// <summary>
        /// Clears first, then rejects query messages and messages of another type, so a rejected
        /// call leaves every value at zero.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            Zero();
            if (message.IsQuery)
                return false;
            if (message.GetType() != Type)
                return false;

            bool ret = true;

            try 
            {
                    Bytes dt = message.Data;
                BytesReader memory = new BytesReader(dt);
                OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);

                When = message.When;

                // The payload order is gdop, pdop, hdop, vdop, then nSys and sys as 32-bit words,
                // and tdop last. That puts tdop at byte offset 24, after the two words, and
                // reordering these reads would misalign every later field.
                gdop            = reader.ReadSingle();
                pdop            = reader.ReadSingle();
                hdop            = reader.ReadSingle();
                vdop            = reader.ReadSingle();
                nSys            = reader.ReadULong();
                sys             = (eDopTimeSystem) (int) reader.ReadULong();
                tdop            = reader.ReadSingle();

            }
            catch(Exception)
            {
                // DecodeBinaryLogResponse removes the FFFFF line so there is mostly this
                Zero();
                // A short or unreadable body ends here: the values are zeroed and false is
                // returned, although When has already been set from the message.
                return false;
            }

            return ret;
        }
	}
}
