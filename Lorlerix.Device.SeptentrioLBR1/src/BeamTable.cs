using System;
using System.Collections.Generic;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Holds the list of L-Band beams the receiver reports. Each beam takes six consecutive fields
    /// of the reply.
    /// </summary>
    class BeamTable : LBandInfo, ILBandBeamTable
    {
        #region Members
        public const int ID = 101;
        public const string Type = "LBANDBEAMS";
        private List<BeamTableEntry> beamTable = new List<BeamTableEntry>();
        #endregion

        #region Queries
        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static readonly Message Query = new Message("lst" + Type, true);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a beam table object
        /// </summary>
        public BeamTable()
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
            this.beamTable.Clear();
        }
        #endregion

        #region Properties
        List<BeamTableEntry> ILBandBeamTable.BeamTable
        {
            get { return this.beamTable; }
        }

        /// <summary>
        /// Determines if a beam with the given ID exsits in the table
        /// </summary>
        /// <param name="channlelId">The channel ID to look for</param>
        /// <returns>True if the beam exists</returns>
        public bool BeamExists(string channlelId)
        {
            foreach (BeamTableEntry entry in this.beamTable)
            {
                // The comparison is exact and case-sensitive.
                if (entry.ChannelId == channlelId)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Set the table based on a message, where each beam constitutes six fields
        /// </summary>
        /// <param name="message">Message, expected to be of the correct type</param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != ID) { return false; }

                // now create a table of six items per beam
                int count = message.Count / 6;
                // A reply with fewer than six fields returns false and keeps the previous table.
                if (count == 0) { return false; }
                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                for (int i = 0; i < count; ++i)
                {
                    // obtain the beam information, which constitutes six strings
                    int j = i * 6;
                    BeamTableEntry info = new BeamTableEntry();

                    // channel id
                    info.ChannelId = message[j];

                    // 'user' channels are named by their id
                    info.Name = info.ChannelId.ToLower().StartsWith("user") ? info.ChannelId : message[j+3].Trim();
                    
                    // region id
                    info.RegionId = !String.IsNullOrEmpty(message[j + 4]) ? (byte)message[j + 4][0] : (byte)'?';

                    // beam frequency
                    info.Frequency = message.GetIntParam(j + 1);

                    // beam baud rate
                    info.DataRate = message.GetIntParam(j + 2);

                    // whether beam is enabled or disabled
                    info.Enabled = message[j + 5].ToUpper().StartsWith("ENABLED");

                    // store the information
                    this.beamTable.Add(info);
                }
            }
            catch (System.Exception)
            {
                // Any parse error, such as a bad number, clears the whole table, so a half-built
                // table is never kept.
                Zero();
                return false;
            }

            return (this.beamTable.Count > 0);
        }
        #endregion
    }
}
