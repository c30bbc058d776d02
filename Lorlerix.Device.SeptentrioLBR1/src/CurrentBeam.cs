using System;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// This class encapsulates the current beam, i.e. a channel it is tuned into
    /// </summary>
    class CurrentBeam : LBandInfo, ILBandCurrentChannel
    {
        #region Members
        public const int ID = 102;
        public const string Type = "LBANDSELECTMODE";
        private string channel;
        #endregion

        #region Queries
        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static readonly Message Query = new Message("get" + Type, true);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a beam object
        /// </summary>
        public CurrentBeam()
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
            this.Mode = null;
            // The channel starts as "0" rather than null, so callers can format it without a null
            // check.
            this.Channel = "0";
            this.Content.Reset();
        }

        /// <summary>
        /// Set the beam state from a message, where the message id must be 102
        /// </summary>
        /// <param name="message">Expected to be of type 'LBANDSELECTMODE' </param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != ID) { return false; }
                // At least three fields are required because the channel is read from index 2.
                if (message.Count < 3) { return false; }

                // Zero runs only after validation passes, so a rejected message keeps the previous
                // beam.
                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                // [0] = 'm'anual or 'a'utomatic
                this.Mode = message[0][0] == 'm' ? "Manual" : "Automatic";

                // [2] = channel id
                this.Channel = message[2];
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
        public string ChannelAsString
        {
            get
            {
                return string.Format("{0:00}", this.Channel);
            }
        }
        #endregion

        #region ILBandCurrentChannel Interface
        /// <summary>
        /// Is 'Manual' or 'Automatic'
        /// </summary>
        public string Mode { get; private set; }

        /// <summary>
        /// The channel (Either name such as 'user5' or 'uk')
        /// </summary>
        public string Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        #endregion
    }
}
