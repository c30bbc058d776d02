/*
 * Keeps lists of correction stations, one StdStationInfo per station type, with each list ordered
 * by distance from the latest known position. StdStationDatabase loads a station listing file into
 * four collections (HF, MF, RTCM, UHF). It checks the file every five minutes and reloads it when
 * the write time is newer. Each StdStationInfo holds its stations in a dictionary keyed by UID and
 * in a copy sorted nearest first. Replacing the list or moving the position recomputes every
 * station's distance and re-sorts, and change events tell listeners when either set of IDs
 * changes. Lookups by ID, frequency and bit rate walk the sorted copy, so their results come back
 * nearest first.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The dictionary and the sorted list must stay in step: both UpdateList and Add end in
    /// UpdatePosition, which rebuilds the sorted list from the dictionary.
    /// </summary>
    public class StdStationInfo : IStationInfo
    {
        public StdStationInfo()
        {
        }

        public StdStationInfo(IEnumerable<StdStation> stations) : this()
        {
            UpdateList(stations);
        }

        public int Count { get { return stations.Count; } }

        public StdStation Unknown { get { return unknown; } }

        /// <summary>
        /// Replaces the whole set, and a UID that appears twice keeps the last station given. The
        /// sort is redone against the last known position, so the new list is already nearest first
        /// when NearbyStationIDsChanged and then AllStationIDsChanged fire.
        /// </summary>
        public void UpdateList(IEnumerable<StdStation> updatedStations)
        {
            stations.Clear();
            foreach (StdStation station in updatedStations)
            {
                stations[station.UID] = station;
            }

            UpdatePosition(latestPosition);

            if (AllStationIDsChanged != null)
            {
                AllStationIDsChanged();
            }
        }

        /// <summary>
        /// Distances must be refreshed before sorting, because DistanceSorter compares the
        /// CurrentDistance stored on each station rather than measuring anything itself. A fresh
        /// list is built from the dictionary each time, so stations dropped by UpdateList vanish
        /// from the sorted view too.
        /// </summary>
        public void UpdatePosition(Geog newPosition)
        {
            latestPosition = newPosition;

            UpdateStationPositions();

            DistanceSorter sorter = new DistanceSorter(latestPosition);

            nearestStations = new List<StdStation>(stations.Values);
            nearestStations.Sort(sorter.Sorter);

            if (NearbyStationIDsChanged != null)
            {
                NearbyStationIDsChanged();
            }
        }

        private class DistanceSorter
        {
            private Geog testPosition;

            public DistanceSorter(Geog position)
            {
                testPosition = position.Clone();
            }


            /// <summary>
            /// Orders ascending by CurrentDistance: for 3.2 km against 7.5 km it returns -1,
            /// putting the nearer station first. Distances closer together than double.Epsilon
            /// count as equal.
            /// </summary>
            public int Sorter(StdStation lhs, StdStation rhs)
            {
                double lhsDistance = lhs.CurrentDistance;
                double rhsDistance = rhs.CurrentDistance;

                if (Math.Abs(lhsDistance - rhsDistance) < double.Epsilon)
                    return 0;
                if (lhsDistance >= rhsDistance)
                    return 1;
                return -1;
            }
        }

        private void UpdateStationPositions()
        {
            foreach (StdStation station in stations.Values)
            {
                // ApproxKM gives the distance in kilometres from the station's Location to the
                // latest position; it is stored on the station so the sort can compare it.
                station.CurrentDistance = station.Location.ApproxKM(latestPosition);
            }
        }

        /// <summary>
        /// An unrecognised UID yields the class-wide unknown station rather than null.
        /// </summary>
        public StdStation GetStationData(string uid)
        {
            if (StationExists(uid))
            {
                return stations[uid];
            }
            return unknown;
        }

        /// <summary>
        /// Starts as a default Geog, so lists loaded before any position update are sorted against
        /// that default.
        /// </summary>
        Geog latestPosition = new Geog();

        public void Add(StdStation newStation)
        {
            stations[newStation.UID] = newStation;
            UpdatePosition(latestPosition);
        }

        /// <summary>
        /// Only when no station carries the ID does it add a placeholder keyed by the ID plus "
        /// (new)", e.g. 42 gives "42 (new)". Add then sorts it into place.
        /// </summary>
        public void EnsureStation(int stationID)
        {
            if (Find(stationID).Count == 0)
            {
                StdStation newStation = new StdStation();
                newStation.StationID = stationID;
                newStation.UID = stationID.ToString() + " (new)";
                Add(newStation);
            }
        }

        /// <summary>
        /// IDs of zero or below match nothing and give an empty list. Matches keep nearest-first
        /// order because the sorted list is walked.
        /// </summary>
        public List<StdStation> Find(int id)
        {
            List<StdStation> matches = new List<StdStation>();
            if (id > 0)
            {
                foreach (StdStation station in nearestStations)
                {
                    if (station.StationID == id)
                    {
                        matches.Add(station);
                    }
                }
            }
            return matches;
        }

        public List<StdStation> Find(double frequency, int bitRate)
        {
            // Passing -1 skips the ID stage and goes straight to the frequency and bit-rate match.
            return Find(-1, frequency, bitRate);
        }

        /// <summary>
        /// Tries a strict match first and falls back to a looser one. Example: id 7, rate 200, freq
        /// 300.0; a station with ID 7, bit rate 200 and Frequency1 299.97 matches, since the
        /// difference of 0.03 is below 0.05. If no such station has ID 7, every station with rate
        /// 200 and either frequency within 0.05 of 300.0 is returned, nearest first.
        /// </summary>
        public List<StdStation> Find(int id, double freq, int rate)
        {
            List<StdStation> matches = new List<StdStation>();
            // If the station ID provided was 0, skip this stage.
            if (id > 0)
            {
                // look at Stations with matching bitrates first,
                // then find those that have a matching station ID too
                foreach (StdStation station in nearestStations)
                {
                    if ((station.Bitrate == rate) && (station.StationID == id))
                    {
                        // We must check if the frequencies match up as well
                        if ((Math.Abs(station.Frequency1 - freq) < 0.05) ||
                            (Math.Abs(station.Frequency2 - freq) < 0.05))
                        {
                            matches.Add(station);
                        }
                    }
                }
                // If that didn't find any matching station IDs, widen the
                // search to include stations with any ID
                if (matches.Count >= 1)
                {
                    return matches;
                }
            }

            // matches is still empty here, so the fallback pass cannot add a station twice.
            foreach (StdStation station in nearestStations)
            {
                if (station.Bitrate == rate)
                {
                    if ((Math.Abs(station.Frequency1 - freq) < 0.05) ||
                        (Math.Abs(station.Frequency2 - freq) < 0.05))
                    {
                        matches.Add(station);
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Reduces the candidates to UIDs, picks the nearest with FindNearestID and looks that UID
        /// up in the dictionary.
        /// </summary>
        public StdStation FindNearest(IEnumerable<StdStation> testList)
        {
            List<string> uidList = new List<string>();
            foreach (StdStation station in testList)
                uidList.Add(station.UID);

            return stations[FindNearestID(uidList)];
        }

        /// <summary>
        /// Walks the sorted list and returns the first UID that is also in the test list, which is
        /// the nearest of them. The order of the test list does not matter, and if none of its UIDs
        /// is present the unknown station's UID comes back.
        /// </summary>
        public string FindNearestID(IEnumerable<string> testList)
        {
            List<string> uidList = new List<string>(testList);

            foreach (StdStation station in nearestStations)
            {
                if (uidList.Contains(station.UID))
                {
                    return station.UID;
                }
            }

            return unknown.UID;
        }

        public bool StationExists(string uid)
        {
            return stations.ContainsKey(uid);
        }

        /// <summary>
        /// Hands out the dictionary's own key collection, so it reflects later UpdateList and Add
        /// calls.
        /// </summary>
        public ICollection<string> AllStationIDs
        {
            get { return stations.Keys; }
        }

        /// <summary>
        /// Builds a new list on each read, nearest first, so callers get a snapshot that later
        /// re-sorts don't alter.
        /// </summary>
        public ICollection<string> NearbyStationIDs
        {
            get
            {
                List<string> nearbyStationIDs = new List<string>(nearestStations.Count);

                foreach (StdStation station in nearestStations)
                {
                    nearbyStationIDs.Add(station.UID);
                }

                return nearbyStationIDs;
            }
        }

        public event DataUpdateHandler NearbyStationIDsChanged;
        public event DataUpdateHandler AllStationIDsChanged;

        private List<StdStation> nearestStations = new List<StdStation>();

        private Dictionary<string, StdStation> stations = new Dictionary<string, StdStation>();
        private static StdStation unknown = new StdStation();

        #region IStationLookup Members

        public IStation GetStation(string id)
        {
            return GetStationData(id);
        }

        public IStationConfig GetStationConfig(string id)
        {
            return GetStationData(id);
        }

        #endregion

        #region IStationUpdate Members

        public event KeyedDataUpdateHandler<string> StationChanged;

        /// <summary>
        /// Only the first of the station's stream IDs is used; a station with no stream IDs makes
        /// the index throw.
        /// </summary>
        public void UpdateStation(IStation station)
        {
            List<string> streamIDs = new List<string>(station.StreamIDs);
            string streamID = streamIDs[0];
            UpdateStationForStream(streamID, station);
        }

        /// <summary>
        /// Raises StationChanged with the station's UID; the stored lists are not changed here.
        /// </summary>
        public void UpdateStationForStream(string streamID, IStation station)
        {
            if (StationChanged != null)
            {
                StationChanged(station.UID);
            }
        }

        #endregion
    }

    public class StdStationDatabase : IStationDatabase
    {
        /// <summary>
        /// Shared by all instances; each constructor call sets it to UID "unknown", station ID -1
        /// and the name "Unknown station".
        /// </summary>
        private static StdStation unknown = new StdStation();

        public StdStationDatabase()
        {
            unknown.UID = "unknown";
            unknown.StationID = -1;
            unknown.Name = "Unknown station";
        }

        public StdStationDatabase(string stationsFile) : this()
        {
            StationsPath = stationsFile;
        }

        /// <summary>
        /// Setting the path registers a repeat every 5 * 60 * 1000 = 300000 ms (five minutes) that
        /// calls OnWatchTimer. It then loads the file at once, so the collections are filled before
        /// the setter returns.
        /// </summary>
        public string StationsPath
        {
            get
            {
                return stationsPath;
            }
            set
            {
                stationsPath = value;

                Timer.Current.AddRepeat(5 * 60 * 1000, OnWatchTimer);

                LoadStationsDatabase();
            }
        }

        public StdStation Unknown
        {
            get
            {
                return unknown;
            }
        }

        public StdStationInfo MFCollection { get { return mfCollection; } }

        public StdStationInfo HFCollection { get { return hfCollection; } }

        public StdStationInfo RTCMCollection { get { return rtcmCollection; } }

        public StdStationInfo UHFCollection { get { return uhfCollection; } }

        /// <summary>
        /// Type names are matched exactly, so "hf" or any other string returns null.
        /// </summary>
        public StdStationInfo GetCollection(string type)
        {
            switch (type)
            {
                case "HF":
                    return hfCollection;
                case "MF":
                    return mfCollection;
                case "RTCM":
                    return rtcmCollection;
                case "UHF":
                    return uhfCollection;
            }
            return null;
        }

        /// <summary>
        /// When the file exists, its write time is recorded first and the listing is parsed with
        /// the system's default encoding. Each of the four collections is then replaced, and
        /// StationsUpdated fires once after all four. A missing file leaves the collections as they
        /// were and sets the flag that lets the timer load the file once it appears.
        /// </summary>
        private void LoadStationsDatabase()
        {
            if (File.Exists(stationsPath))
            {
                fileDoesNotExist = false;
                lastWriteTime = File.GetLastWriteTime(stationsPath);

                StationListing listing = new StationListing();
                listing.LoadFromFile(stationsPath, Encoding.Default);
                hfCollection.UpdateList(listing.HFStations);
                mfCollection.UpdateList(listing.MFStations);
                rtcmCollection.UpdateList(listing.RTCMStations);
                uhfCollection.UpdateList(listing.UHFStations);

                if (StationsUpdated != null)
                {
                    StationsUpdated();
                }
            }
            else
            {
                fileDoesNotExist = true;
            }
        }

        /// <summary>
        /// Reloads when the file has appeared since the last check or its write time is newer than
        /// the one recorded at the last load; an unchanged file is left alone.
        /// </summary>
        private void OnWatchTimer(object ignored, EventArgs alsoIgnored)
        {
            if (File.Exists(stationsPath))
            {
                DateTime newTime = File.GetLastWriteTime(stationsPath);
                if ((fileDoesNotExist) || (newTime > lastWriteTime))
                {
                    lastWriteTime = newTime;

                    LoadStationsDatabase();
                }
            }
        }

        /// <summary>
        /// File.Exists is false for a directory, so no load happens until a file path is set.
        /// </summary>
        private string stationsPath = @"c:\";
        private bool fileDoesNotExist = true;
        private DateTime lastWriteTime;

        private StdStationInfo hfCollection = new StdStationInfo();
        private StdStationInfo mfCollection = new StdStationInfo();
        private StdStationInfo rtcmCollection = new StdStationInfo();
        private StdStationInfo uhfCollection = new StdStationInfo();

        #region IStationDatabase Members

        public event DataUpdateHandler StationsUpdated;

        /// <summary>
        /// Lists only types with at least one station, in the order HF, MF, RTCM, UHF.
        /// </summary>
        public ICollection<string> StationTypes
        {
            get
            {
                List<string> types = new List<string>();

                if (hfCollection.AllStationIDs.Count > 0)
                {
                    types.Add("HF");
                }
                if (mfCollection.AllStationIDs.Count > 0)
                {
                    types.Add("MF");
                }
                if (rtcmCollection.AllStationIDs.Count > 0)
                {
                    types.Add("RTCM");
                }
                if (uhfCollection.AllStationIDs.Count > 0)
                {
                    types.Add("UHF");
                }

                return types;
            }
        }

        /// <summary>
        /// Same lookup as GetCollection, so an unknown type gives null.
        /// </summary>
        public IStationInfo GetStationInfo(string type)
        {
            return GetCollection(type);
        }

        #endregion
    }
}
