using System;
using Lorlerix.API.CorrectionDevice;
using System.Collections.Generic;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Each reply names one reference station. Several replies are merged with CombinePartials.
    /// </summary>
    class StationList : LBandInfo, ILBandStationList
    {
        #region Members
        public const int ID = 103;
        public const string Type = "LORLERIXREFERENCESTATION";
        private List<Station> stations = new List<Station>();
        #endregion

        #region Queries
        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static readonly Message Query = new Message("lst" + Type + "S", true);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an station list object
        /// </summary>
        public StationList()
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
            this.stations.Clear();
        }

        /// <summary>
        /// Combines partial station list messages into one, as if they came in as
        /// one message
        /// </summary>
        /// <param name="partialMessages">A List of StationList objects</param>
        /// <returns>A new StationList object</returns>
        public static StationList CombinePartials(List<StationList> partialMessages)
        {
            StationList message = new StationList();
            // An empty input gives an empty list with no TimeStamp set.
            if (partialMessages.Count == 0) { return message; }

            foreach (StationList item in partialMessages)
            {
                message.stations.AddRange(item.stations);
                // The merged TimeStamp is the one from the last partial in the list.
                message.TimeStamp = item.TimeStamp;
                message.Content.Add(item.Content);
            }

            return message;
        }

        /// <summary>
        /// Set from a message, which must be of the correct type
        /// </summary>
        /// <param name="message">Message, expected to be of the correct type</param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != ID) { return false; }

                // At least two fields are needed: the station ID and its grant state.
                if (message.Count < 2) { return false; }
                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                // station id
                int stationId = message.GetIntParam(0);
                // Zero has already run here, so a rejected station leaves the list empty and
                // returns false.
                if (stationId < 0) { return false; }

                // whether granted
                bool isStationGranted = message[1].ToUpper() == "GRANTED";
                // Only "GRANTED", in any case, adds the station.
                if (!isStationGranted) { return false; }

                // only granted stations are added
                this.stations.Add(new Station(stationId, false));
            }
            catch (System.Exception)
            {
                Zero();
                return false;
            }

            return true;
        }
        #endregion

        #region Properties
        public int NmrStation { get { return this.stations.Count; } }

        public bool Selected(int i)
        {
            return this.stations[i].Selected;
        }

        public int Ident(int i)
        {
            return this.stations[i].ID;
        }
        #endregion
    }
}
