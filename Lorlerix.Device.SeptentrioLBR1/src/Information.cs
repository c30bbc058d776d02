using System;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Holds the receiver's hardware and firmware identity, read from its XML identification reply.
    /// </summary>
    class Information : LBandInfo, ILBandDemodInfo
    {
        #region Members
        public const int ID = 108;
        public const string Type = "IDENTIFICATION";
        #endregion

        #region Queries
        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static readonly Message Query = new Message("lif," + Type, true);
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an information object
        /// </summary>
        public Information()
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
            this.name = string.Empty;
            this.fullID = string.Empty;
            this.firmware = string.Empty;
            this.wadiff = string.Empty;
            this.bootloader = string.Empty;
            this.gnssFirmware = string.Empty;
            this.serial = string.Empty;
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
                // check header
                if (!message.IsXML) { return false; }

                // initalise the data
                Zero();
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                // read out the xml
                this.name = message.GetXMLValue("rxproduct/hwplatform/name");
                this.fullID = message.GetXMLValue("rxproduct/hwplatform/rxfullid");
                this.firmware = message.GetXMLValue("rxproduct/firmware/version");
                this.wadiff = message.GetXMLValue("rxproduct/firmware/gnssfw/wadiff/id");
                this.bootloader = message.GetXMLValue("rxproduct/firmware/bootloader/version");
                this.gnssFirmware = message.GetXMLValue("rxproduct/firmware/gnssfw/version");
                this.serial = message.GetXMLValue("rxproduct/hwplatform/serialnr");
            }
            catch (System.Exception)
            {
                // If parsing fails at any point, every identity string is reset, so partial
                // results are never kept.
                Zero();
                return false;
            }

            return true;
        }
        #endregion

        #region Properties
        public string SerialNumber
        {
            get { return this.serial; }
        }

        public string DecoderVersion
        {
            get { return this.wadiff; }
        }

        public string FirmwareVersion
        {
            get { return this.firmware; }
        }

        public string BootloaderVersion
        {
            get { return this.bootloader; }
        }
        #endregion

        #region Members
        private string name;
        private string fullID;
        private string firmware;
        private string wadiff;
        private string bootloader;
        private string gnssFirmware;
        private string serial;
        #endregion
    }
}
