/*
 * Shared parser for satellite-list messages. It reads a header with the time of week, week number,
 * satellite count and per-satellite block length, then builds one SVInfoType per block and keeps
 * those whose SetFrom accepts them. Subclasses supply only the block decoder and their message
 * identity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;


namespace Lorlerix.Device.VeltaVel
{
	public class SatInfoBase<SVInfoType> : GPSInfo, IWelterexInfo
		where SVInfoType : class,ISatInfoBaseSV, new()
	{
		#region Fields

		protected bool isValid = false;
		private GPSTime gpsTime = new GPSTime();
		private List<SVInfoType> svs = new List<SVInfoType>();

		#endregion

		#region Constructors

		protected SatInfoBase(int ident, string type)
			: base(ident, type, type)
		{
			Zero();
		}

		#endregion

		#region Public Properties

		public GPSTime GPS
		{
			get { return gpsTime; }
		}

		public List<SVInfoType> SVInfo
		{
			get { return svs; }
		}

		#endregion

		#region Public Methods

		public virtual void Zero()
		{
			gpsTime = new GPSTime();
			svs.Clear();
		}

		public virtual bool SetFrom(Message message)
		{
			// Returns true only when the header time is valid and at least one satellite was kept;
			// a message of another type returns true with an empty list.
			Zero();

			if (message.IsQuery) return false; // maybe interested with queries in the future

			if (message.GetType() != this.InfoType) return true; // no a message we are interested in

			isValid = true;
			try // http://www.welterex.com/assets/Documents/Manuals/om-20000066.pdf pg 47
			{
				Bytes ar = message.Data;
				BytesReader br = new BytesReader(ar);
				OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);

				this.When = message.When;

				uint tow = reader.ReadULong();
				// An all-ones tow or week marks the time as unavailable; parsing still continues,
				// but Zero discards the satellites at the end.
				if (tow == uint.MaxValue)
				{
					isValid = false;
				}

				ushort week = reader.ReadUShort();
				if (week == ushort.MaxValue)
				{
					isValid = false;
				}

				gpsTime = new GPSTime((int)week, (double)(0.001 * tow));

				int numSV = reader.ReadByte();
				byte blen = reader.ReadByte();

				for (int svIndex = 0; svIndex < numSV; svIndex++)
				{
					SVInfoType aSV = new SVInfoType();

					if (aSV.SetFrom(reader, blen))
					{
						svs.Add(aSV);
					}
				}
			}
			catch (Exception ex)
			{
				// After a read failure the satellites already added are kept, so a truncated
				// message can still return true.
				Trace.WriteLine("Exception processing " + typeof(SVInfoType).Name + " message: " + ex.Message);
			}

			if (!isValid)
			{
				Zero();
			}

			return (isValid && (svs.Count > 0));
		}

		#endregion
	}
}
