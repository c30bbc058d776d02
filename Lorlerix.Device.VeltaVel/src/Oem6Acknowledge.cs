/*
 * Represents an acknowledgement message of type "ACK"; SetFrom ignores the message, clears
 * Response to an empty string and always reports success.
 */
using System;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	public class Oem6Acknowledge : GPSInfo, IWelterexInfo
	{
		public static String Type = "ACK";
		static public int Ident = 666;  

		public  Oem6Acknowledge()
			: base(Ident, Type, Type)
        {
            Zero(); 
        }

        public void Zero()
        {
			response = string.Empty;
		}

		public virtual bool SetFrom(Message message)
        {
            Zero();
			return true;
        }

		public string Response
        {
            get { return response; }
		}
		
		string response; 
				
	}
}
