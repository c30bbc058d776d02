using System;
using Lorlerix.API.CorrectionDevice;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Holds which reference stations may be used for a given RTCM stream, as reported by the
    /// receiver.
    /// </summary>
    class StationAccess : LBandInfo, ILBandStationAccess
    {
        #region Members
        public const int ID = 104;
        public const string Type = "LORLERIXREFERENCESTATIONS";
        private List<Station> stations = new List<Station>();
        #endregion

        #region Queries
        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static readonly Message Query = new Message("get" + Type, true);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an station access object
        /// </summary>
        public StationAccess()
            :
            base(ID, Type)
        {
            Zero();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Zero all fields. Do not set the IsValid Flag or TimeStamp!
        /// </summary>
        public void Zero()
        {
            this.stations = new List<Station>();
            this.AllStationsSelected = false;
            this.NoStationsSelected = false;
            // The stream defaults to RTCMa when nothing has been decoded.
            this.StreamID = "RTCMa";
        }

        /// <summary>
        /// Set the Access from a message, which must be of the correct type
        /// </summary>
        /// <param name="message">Expected to be of the correct type</param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != ID) { return false; }
                if (message.Count < 2) { return false; }

                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();
                stations.Clear();

                // [0] = stream ID (RTCMa/RTCMb/all)
                // [1] = a set of stations e.g. "+7416"
                // where "all" is all stations, "none" is no stations
                // and '+' indicates OK to use
                StreamID = message[0];

                // stream ID is not valid if it's the wrong value
                bool streamIdIsValid = false;
                // The stream ID must be RTCMa, RTCMb or all, compared without regard to case. Any
                // other value returns false with an empty station list.
                if (string.Compare(StreamID, "RTCMa", true) == 0) { streamIdIsValid = true; }
                else if (string.Compare(StreamID, "RTCMb", true) == 0) { streamIdIsValid = true; }
                else if (string.Compare(StreamID, "all", true) == 0) { streamIdIsValid = true; }

                if (!streamIdIsValid) { return false; }

                // obtain the stations
                string upperStationString = message[1].ToUpper();
                // The "all" and "none" flags are set only by a prefix of the station field.
                this.AllStationsSelected = upperStationString.StartsWith("ALL");
                this.NoStationsSelected = upperStationString.StartsWith("NONE");

                // find any +[digits] or -[digits] patterns in the string. Each occurrance of '+' or '-'
                // indicates the start of a station ID definition, then the ID is any number of [0-9] digits
                // that immediately follow the start
                // e.g. '-3+2' will yield two matches, '-3' and '+2'
                Regex reg = new Regex(@"([+-]*\d+)");
                MatchCollection m = reg.Matches(upperStationString);

                foreach (Match x in m)
                {
                    if (x.Groups.Count >= 2)
                    {
                        int i = 0;
                        // Matches that do not convert to an int are skipped.
                        if (Lorlerix.API.Tools.StringTo.Int(x.Groups[1].Value, ref i))
                        {
                            // The station ID is stored without its sign, and the sign decides
                            // Selected. An ID of 0 is never selected.
                            Station st = new Station(Math.Abs(i), i > 0);
                            stations.Add(st);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Any failure during parsing clears the result and resets the stream ID to RTCMa.
                Zero();
                return false;
            }
            
            return true;
        }
        #endregion

        #region Properties
        public StationAccess SecondMessage { get; private set; }
        /// <summary>
        /// True if 'all' were selected
        /// </summary>
        public bool AllStationsSelected { get; private set; }

        /// <summary>
        /// True if 'none' were selected
        /// </summary>
        public bool NoStationsSelected { get; private set; }

        /// <summary>
        /// The stream ID (RTCMa or RTCMb or All)
        /// </summary>
        public string StreamID { get; private set; }

        /// <summary>
        /// Number of stations
        /// </summary>
        public int NmrStation { get { return this.stations.Count; } }

        /// <summary>
        /// station 'i's ident
        /// </summary>
        public int Ident(int i)
        {
            return this.stations[i].ID;
        }

        /// <summary>
        /// Station 'i' is accessible
        /// </summary>
        public bool Selected(int i)
        {
            return this.stations[i].Selected;
        }
        #endregion
    }
}
