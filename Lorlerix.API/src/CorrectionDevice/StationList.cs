using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// StationList, collection of stations
	/// </summary>
	public class StationList
	{
		private List<IStationConfig> list;

		/// <summary>
		/// Constructor
		/// </summary>
		public StationList()
		{
			list = new List<IStationConfig>();
		}

		/// <summary>
		/// Clear the station list.
		/// </summary>
		public void Clear()
		{
			list.Clear();
		}

		/// <summary>
		/// Add a station to the list
		/// </summary>
		/// <param name="station"></param>
		public bool Add(IStationConfig station)
		{
			// Station IDs are unique; a second station with an existing ID is refused and false is
			// returned.
			int existIndex = GetIndex(station.StationID);
			if(existIndex > -1) return false;
			int size = list.Count;

			//Keep the stations ordered by station ID
			for(int i = 0; i < size; i++)
			{	
				if(list[i].StationID > station.StationID)
				{
					list.Insert(i,station);
					return true;
				}
			}
			list.Add(station);
			return true;
		}

		public int GetIndex(IStationConfig station)
		{
			return list.IndexOf(station);
		}

		public int GetIndex(int stationID)
		{
			int size = list.Count;
			for(int i = 0; i < size; i++)
			{	
				if(list[i].StationID == stationID)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns the live internal list. Changes made through it bypass the ordering and
		/// uniqueness rules of Add.
		/// </summary>
		public ICollection<IStationConfig> AllStations
		{
			get
			{
				return list;
			}
		}

		public void UpdateStations(StationList newStations)
		{
			list.Clear();
			// Copies references, not stations, so both lists then share the same station objects.
			list.AddRange(newStations.list);
		}

		public int Count
		{
			get { return list.Count; }
		}
		
		public IStationConfig this[int i]
		{
			get { return list[i]; }
		}
	}
}
