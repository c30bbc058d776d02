using System;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// This message is sent to the receiver to copy the configuration to 
    /// NVRAM memory. 
    /// </summary>
    class CopyConfig : Lorlerix.API.CorrectionDevice.LBandInfo
    {
        #region Members
        public const int ID = 109;
        public const string Type = "COPYCONFIGFILE";
        #endregion

        #region Commands
        /// <summary>
        /// Command to copy the configuration in receiver SRAM to NVRAM
        /// </summary>
        public static readonly Message Command = new Message("exe" + Type, false);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a copy configuration object
        /// </summary>
        public CopyConfig()
            :
            base(ID, Type)
        {
            Zero();
        }
        #endregion

        #region Public methods/Properties
        /// <summary>
        /// Zero all fields. Do not set the IsValid Flag or TimeStamp!
        /// </summary>
        public void Zero()
        {
            this.From = "";
            this.To = "";
        }

        /// <summary>
        /// Set the state from a message, where the message id must be 109
        /// </summary>
        /// <param name="message">Expected to be of type 'COPYCONFIGFILE' </param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != ID) { return false; }
                // A reply must carry both a source and a destination name.
                if (message.Count < 2) { return false; }

                // Zero runs only after validation, so a rejected reply keeps the previous From and
                // To.
                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                // [0] = name of source
                this.From = message[0];

                // [1] = name of destination
                this.To = message[1];
            }
            catch (System.Exception)
            {
                Zero();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The source identifier
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// The destination identifier
        /// </summary>
        public string To { get; private set; }
        #endregion
    }
}
