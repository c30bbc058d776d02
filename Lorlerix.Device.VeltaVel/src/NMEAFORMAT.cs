/*
 * Decodes an NMEA precision setting for one geographic field and keeps the last known digit for
 * latitude, longitude and altitude. SetFrom reads a field code and eight characters, and
 * setPrecision stores one digit from them in the matching property.
 */
using System;
using Lorlerix.API;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.Device.VeltaVel
{
	public class NMEAFORMAT : NMEAFORMATInfo, IWelterexInfo
	{
		public static String Type = "NmeaPrecision";
		static public int Ident = 1861;  
		private uint precision_Lat;
		private uint precision_Lon;
		private uint precision_Alt;
		private char[] prec = new char[8];
		private eGeoField field;
	
		public NMEAFORMAT()
			: base(Type)
        {
            Zero();
        }

        public void Zero()
        {
        }

		/// <summary>
		/// There is no query or type check here, and Zero clears nothing, so after a failure the
		/// precisions from earlier messages remain.
		/// </summary>
		public virtual bool SetFrom(Message message)
		{	
			bool success = true;

			try
			{
				Bytes bytes = message.Data;
				BytesReader reader = new BytesReader(bytes);
				OrderedBinaryReader b = new OrderedBinaryReader(reader, 
				                                                ByteOrder.PC);
				When = message.When;
			
				field = (eGeoField) b.ReadULong();
				
				for (int i=0; i<8; i++) {
					prec[i]    = b.ReadChar ();
				}
				if ((field == eGeoField.alt) || (field == eGeoField.lat) || (field == eGeoField.lon)) {
					setPrecision(field, prec);
				}				
			}
			catch(Exception e)
			{
				success = false;
			}

			if (!success) 
			{
				Zero();
			}
			return success;
		}

		public eGeoField Field
		{
            get { return field; }
        }

        public uint PrecisionLat
        {
			get { return precision_Lat; }
        }

        public uint PrecisionLon
        {
			get { return precision_Lon; }
        }
		
		public uint PrecisionAlt
        {
			get { return precision_Alt; }
        }		

		/// <summary>
		/// Parses one character as a decimal byte: index 3 for lat and lon, index 1 for alt; for
		/// example, prec[3] of '6' gives 6. A non-digit throws, and SetFrom catches this as a
		/// failure.
		/// </summary>
		public void setPrecision(eGeoField field, char[] prec) 
		{						
			switch (field) {				

				case eGeoField.lat: 
					precision_Lat = Convert.ToByte(Convert.ToString(prec[3]));
				break;				
				case eGeoField.lon: 
					precision_Lon = Convert.ToByte(Convert.ToString(prec[3]));					
				break;
				case eGeoField.alt: 
					precision_Alt = Convert.ToByte(Convert.ToString(prec[1]));
				break;
			}
		}
			
	}
}
