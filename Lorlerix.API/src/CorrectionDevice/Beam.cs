using System.Collections.Generic;
using System.IO;

using Lorlerix.API.CorrectionDevice;

using IXMETRA;
using IXMETRA.IO; 

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Beam data type
	/// </summary>
	public class Beam : StdChannel
	{
		/// <summary>
		/// Kept together with the "regionid" entry in ChannelExtrasConfig by the RegionID setter.
		/// </summary>
		private byte			regionID;
		private bool			enabled;
	
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="name"></param>
		/// <param name="regionID"></param>
		/// <param name="freq"></param>
		/// <param name="rate"></param>
		/// <param name="stations"></param>
		public Beam(StationList stations, string channelID, string name, byte regionID, int freq, int rate) :
			this(stations,channelID)
		{
			Name = name;
			RegionID = regionID;
			Enabled = false;
			Frequency = freq;
			TransmissionRate = rate;
			Band = ChannelBandType.Unknown;
		}

		/// <summary>
		/// Shared station list supplied by the owner. The beam reads it on every serialisation, so
		/// later changes to that list are picked up.
		/// </summary>
		private StationList stations = new StationList();

		/// <summary>
		/// Constructor for receiver object
		/// </summary>
		/// <param name="id"></param>
		public Beam(StationList stations,string id) :base(id)
		{
			this.stations = stations;
		}

		/// <summary>
		/// Constructor for copying from an existing object.
		/// </summary>
		/// <param name="channel"></param>
		public Beam(IChannel channel) :  base(channel)
		{
			Beam source = channel as Beam;
			if(source != null)
			{
				this.stations = source.stations;
			}
		}

		/// <summary>
		/// Unique byte representing this region.
		/// </summary>
		public byte RegionID
		{
			get	{return regionID;}
			set	
			{
				regionID = value;
				// The config copy is a decimal string, e.g. region 7 becomes "7".
				ChannelExtrasConfig["regionid"] = value.ToString();
			}
		}

		/// <summary>
		/// Represents the status of this beam
		/// </summary>
		public bool Enabled
		{
			get	{	return enabled;}
			set
			{
				enabled = value;
				// Stored as bool.ToString(), i.e. "True" or "False".
				ChannelExtrasConfig["channelenabled"] = value.ToString();
			}
		}
		/// <summary>
		/// Returns a fresh list each call, so callers cannot alter the shared station list through
		/// it.
		/// </summary>
		public override ICollection<IStation> AllStations
		{
			get
			{
				List<IStation> list = new List<IStation>();
				foreach(var station in stations.AllStations)
				{
					list.Add(station);
				}
				return list;
			}
		}

		/// <summary>
		/// Rebuilds the base channel's stations from the shared list. This runs before sizing or
		/// writing so both see the same current stations.
		/// </summary>
		private void AssertStations()
		{
			ClearStations();
			foreach(var station in stations.AllStations)
			{
				AddStation(station);
			}
		}

		/// <summary>
		/// Stations must be refreshed first or the size would not match what WriteTo emits.
		/// </summary>
		protected override int CalcBytesRequired()
		{
			AssertStations();
			return base.CalcBytesRequired();
		}

		public override void WriteTo(BinaryWriter writer)
		{
			AssertStations();
			double start = Timer.AgeMS;
			base.WriteTo(writer);
			double dif = Timer.AgeMS - start;
		}

		public override bool ReadFrom(BinaryReader reader)
		{
			if(!base.ReadFrom(reader)) return false;
			return true;
		}
	}
}
