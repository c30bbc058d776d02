/*
 * Accepts an RTCM message only when its header's station ID is in a list, which can be built from
 * integers or from strings that parse as integers.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO.RTCM;
using IXMETRA;

namespace Lorlerix.API.Tools
{
    public class StationRTCMFilter : IRTCMFilter
    {

        /// <summary>
        /// An empty list rejects every message.
        /// </summary>
        private List<int> acceptedStations;

        public StationRTCMFilter()
        {
            acceptedStations = new List<int>();
        }

        public StationRTCMFilter(IEnumerable<int> stations)
        {
            SetStationList(stations);
        }

        public StationRTCMFilter(IEnumerable<string> stations)
        {
            SetStationList(stations);
        }

        public void SetStationList(IEnumerable<int> stations)
        {
            // Replaces rather than extends the list; null leaves it empty.
            acceptedStations = new List<int>();
            if (stations != null)
            {
                acceptedStations.AddRange(stations);
            }
        }

        public void SetStationList(IEnumerable<string> stations)
        {
            acceptedStations = new List<int>();
            if (stations != null)
            {
                int stationId;
                foreach (string sta in stations)
                {
                    stationId = -1;
                    // Strings that don't parse are skipped without error, so "12", "x", "7" yields
                    // the list 12, 7.
                    if (StringTo.Int(sta, ref stationId))
                    {
                        acceptedStations.Add(stationId);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all Stations from the accepted list
        /// </summary>
        public void Clear()
        {
            acceptedStations.Clear();
        }

        #region IRTCMFilter Members

        public bool AcceptMessage(Message message)
        {
            return acceptedStations.Contains(message.TheHeader.stationID);
        }

        #endregion

        public override string ToString()
        {
            string res = "Stations filter: ";
            foreach (int i in acceptedStations)
            {
                // Each entry, including the last, is followed by ", ".
                res += i.ToString() + ", ";
            }
            return res;
        }

    }
}
