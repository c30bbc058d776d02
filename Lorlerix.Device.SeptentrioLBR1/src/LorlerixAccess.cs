using System;
using Lorlerix.API.CorrectionDevice;
using System.Collections.Generic;
using System.IO;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// Get LORLERIX subscription information
    /// </summary>
    class LorlerixAccess : LBandInfo, ILBandAccess
    {
        #region Members
        public const int SubscriptionID = 106;
        public const string SubscriptionType = "LORLERIXSUBSCRIPTION";
        private static bool emulatorMode = false;
        private string service;
        private bool enabled;
        private string newFormatCode;
        private List<int> messageTypes = new List<int>();
        #endregion

        #region Queries
        /// <summary>
        /// Query to determine the subscriptions
        /// </summary>
        public static readonly Message SubscriptionQuery = new Message("lif," + SubscriptionType + "Info", true);
        #endregion

        #region Constructor
        /// <summary>
        /// The demo marker file is checked once per process, so creating or removing it later has
        /// no effect.
        /// </summary>
        static LorlerixAccess()
        {
            emulatorMode = false;
            if (System.IO.File.Exists("\\Application\\Lorlerix.DemoMode"))
            {
                emulatorMode = true;
            }
        }

        /// <summary>
        /// Create a subscription object
        /// </summary>
        public LorlerixAccess()
            :
            base(SubscriptionID, SubscriptionType)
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
            this.service = "";
            this.messageTypes.Clear();
            this.newFormatCode = "";
        }

        /// <summary>
        /// Set from a message, which must be of the correct type
        /// </summary>
        /// <param name="message">Expected to be of type SubscriptionType</param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            try
            {
                // emulate a set-up subscription
                if (emulatorMode)
                {
                    this.service = "S";
                    this.enabled = true;
                    this.newFormatCode = "0";
                    return true;
                }

                if (!message.IsValid || message.IsQuery) { return false; }
                if (message.Ident != SubscriptionID) { return false; }

                // expect at least four fields
                if (message.Count < 4) { return false; }

                // obtain whether the decoder is enabled or disabled
                this.enabled = message[0].ToUpper() == "E";

                // obtain the NFC
                // expect 0 or 1
                this.newFormatCode = message[1];

                // obtain the list of RTCM messages
                this.messageTypes.Clear();
                // Types are taken from consecutive "T<number>" fields starting at index 3. The
                // first field that does not match ends the list. For example, fields E,1,x,T1,T3,S
                // give types [1,3] and service "S".
                for (int i = 3; i < message.Count; ++i)
                {
                    if (message[i].ToLower().StartsWith("t", StringComparison.InvariantCulture) && message[i].Length > 1)
                    {
                        try
                        {
                            // A "T" followed by text that is not a number stops the scan, the same
                            // as any other non-matching field.
                            this.messageTypes.Add(int.Parse(message[i].Substring(1)));
                        }
                        catch (System.Exception)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // obtain the service id
                // expect either 'S', 'O' or 'D'
                int serviceIndex = 3 + this.messageTypes.Count;
                // The service is the field right after the last type. If the message ends there,
                // the service keeps its previous value.
                if (serviceIndex < message.Count)
                {
                    this.service = message[serviceIndex];
                }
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
        /// <summary>
        /// Indicates that subscription messages from the receiver should be used
        /// </summary>
        public bool AccessEnabled
        {
            get
            {
                return enabled;
            }
        }

        /// <summary>
        /// Information about the subscription
        /// </summary>
        public string ServiceCode
        {
            get
            {
                return service;
            }
        }

        /// <summary>
        /// Information about decrypter capabilities
        /// </summary>
        public string NewFormatCode
        {
            get
            {
                return newFormatCode;
            }
        }

        /// <summary>
        /// The Types of RTCM messages this Subscription has rights to receive
        /// </summary>
        public List<int> RTCMMessageTypes
        {
            get
            {
                // This returns the internal list itself, so the caller sees later updates and can
                // also change it.
                return messageTypes;
            }
        }
        #endregion
    }
}
