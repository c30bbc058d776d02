/*
 * Wraps one unsigned 32-bit value, read little-endian from the front of a message body and exposed
 * as ConstChannel, and copies the message time into When.
 */
using System;

using Lorlerix.API;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// Summary description for ChanConfigListInfo.
	/// </summary>
	public class ChanConfigList: ChanConfigListInfo, IWelterexInfo
	{
        //------------------------------------------------------------
		public static string Type  = "ChanConfigList";
        public static int Ident  = 1148;
        //------------------------------------------------------------
        private uint constChannel;
        //------------------------------------------------------------
        public uint ConstChannel       {get {return constChannel;}}
         //------------------------------------------------------------
        public ChanConfigList() : base(Type)
        {
            Zero();
        }
        public void Zero()
        {
            constChannel = 0;
        }

        /// <summary>
        /// Unlike DOP, this neither clears first nor checks for a query or the type name. An
        /// exception leaves ret true, so the call returns true in every case, and a failed read
        /// leaves constChannel as it was.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            bool ret = true;
            try 
            {
                Bytes dt = message.Data;
                BytesReader memory = new BytesReader(dt);
                OrderedBinaryReader reader = new OrderedBinaryReader(memory, ByteOrder.PC);

                When = message.When;
                constChannel = reader.ReadULong();
            }
            catch(Exception)
            {
                // DecodeBinaryLogResponse removes the FFFFF line so there is mostly this
                ret = true;
            }

            if(!ret)
                Zero();

            return ret;
        }
    }
}
