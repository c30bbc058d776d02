/*
 * Decodes a short end-of-solution marker that carries a time of week in milliseconds and a week
 * number. It reads them through the message's Reader property rather than a reader built over
 * message.Data.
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
	/// Summary description for EndOfPVTInfo.
	/// </summary>
	public class EndOfPVT: GPSPositionInfo, IWelterexInfo
	{
        //------------------------------------------------------------
        public static string Type = "EndOfPVT";
		public static int Ident = 5921;
        public const double TowScaleFactor = 1e-3;
        //------------------------------------------------------------
        uint tow;
        ushort wnc;
        //------------------------------------------------------------
        public double ToW         {get {return TowScaleFactor * tow;}}
        public ushort WNc         {get {return wnc;}}
        //------------------------------------------------------------

		public EndOfPVT(): base(Type)
		{
            Zero();
        }
        public void Zero()
        {
            tow = 0;
            wnc = 0;
        }
        /// <summary>
        /// Clears first and rejects query or foreign-type messages. A short body makes a read
        /// throw, which zeroes tow and wnc and returns false.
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
                OrderedBinaryReader reader = message.Reader;

                When = message.When;

                tow = reader.ReadULong();
                wnc = reader.ReadUShort();

            }
            catch(Exception)
            {
                ret = false;
            }

            if(!ret)
                Zero();

            return ret;
        }
	}
}
