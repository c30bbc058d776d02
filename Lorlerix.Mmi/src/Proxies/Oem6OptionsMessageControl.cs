/*
 * Turns menu settings into ASCII command lines for a GNSS receiver and sends them through one
 * device control. The static constructor creates the single instance from the driver's current
 * control. Every public method builds a command string, wraps it in a Bytes buffer inside a
 * StdMessage with a short description, and calls SendMessage without waiting for an answer.
 * Methods that queue several commands send them in list order. The instance subscribes to the
 * device's MessageReceived event for incoming messages.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// Sends configuration commands to an oem6 device.
    /// </summary>
    public class Oem6OptionsMessageControl
    {
        /// <summary>
        /// Command keywords placed at the start of the strings built below; some methods spell
        /// their keyword inline instead.
        /// </summary>
        public const string cPrecisionConfig = "LOGLISTB";
        public const string cDQIConfig = "GGAQUALITYB";
        public const string cVersion = "VERSIONB";
        public const string cSBAS = "SBASCONTROLB";
        public const string cInterF = "INTERFACEMODE";
        public const string cRtcmRxVers = "SETRTCMRXVERSION";
        public const string cHeadingOffset = "HEADINGOFFSET";
        public const string cHeadingAlign = "DUALANTENNAALIGN";
        private const string cPPPConfig = "PPPSOURCE";

        /// <summary>
        /// Singleton instance creation.
        /// </summary>
        private static Oem6OptionsMessageControl controlInstance;
        /// <summary>
        /// The device control every method sends through. It is assigned only from the private
        /// constructor, so it stays bound to the control present when the type was first used.
        /// </summary>
        private IControl control;

        /// <summary>
        /// Get the Singleton instance
        /// </summary>
        public static Oem6OptionsMessageControl ControlInstance
        {
            get { return controlInstance; }
        }

        /// <summary>
        /// Runs once, on first access to the type, and reads GnssDriver.Instance at that moment.
        /// </summary>
        static Oem6OptionsMessageControl()
        {
            controlInstance =
                new Oem6OptionsMessageControl(GnssDriver.Instance.GNSSDevice.Control);
        }

        /// <summary>
        /// Construtor with an object initialization.
        /// </summary>
        /// <param name="_control"></param>
        private Oem6OptionsMessageControl(IControl _control)
        {
            SetControl(_control);
        }

        /// <summary>
        /// Set the control to send the message to.
        /// </summary>
        /// <param name="_control">The control to sned the oem6 messages</param>
        private void SetControl(IControl _control)
        {
            // Check no change.
            if (control == _control)
            {
                // Returning early on the same reference keeps the handler from being attached
                // twice, which would deliver each message twice.
                return;
            }
            // Remove the message received from the device.
            if (control != null)
            {
                // Detaching from the old device before switching stops it from delivering messages
                // to this instance after the swap.
                control.Device.MessageReceived -= HandleDeviceMessageReceived;
            }
            // Set instance variable.
            control = _control;
            // Add for message from the device.
            if (control != null)
            {
                control.Device.MessageReceived += HandleDeviceMessageReceived;
            }
        }

        /// <summary>
        /// Process the message received from the device.
        /// </summary>
        /// <param name="message"></param>
        private void HandleDeviceMessageReceived(IMessage message)
        {


            // Process the message.
            if (message.Description.Contains("ACK"))
            {
            }

        }

        #region PPP Configuration

        /// <summary>
        /// Maps LEVELX to APEX and LEVELG to ULTRA. Any other value leaves output empty, so the
        /// command becomes "PPPSOURCE " with a trailing space. Example: LEVELX sends "PPPSOURCE
        /// APEX".
        /// </summary>
        public void SetPPPConfig(PPPSolutionType type)
        {
            string output = string.Empty;
            if (type == PPPSolutionType.LEVELX)
                output = "APEX";
            else if (type == PPPSolutionType.LEVELG)
                output = "ULTRA";

            // String.Format receives already joined text and no arguments, so it returns the text
            // unchanged; the joined text holds no braces.
            string tmp = String.Format(cPPPConfig + " " + output);
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set PPP Config", data);

            control.Device.SendMessage(msg);
        }

        public void SetPVTMode(string mode)
        {
        }

        public void SetSBASMode(bool mode)
        {
            // Example: true sends "SBASCONTROLB ENABLE" and false sends "SBASCONTROLB DISABLE".
            string tmp = string.Format("{0} {1}", cSBAS, (mode) ? "ENABLE" : "DISABLE");

            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set SBAS", data);

            control.Device.SendMessage(msg);		
        }

        public void SetPPPDQI(PPPDQI dqi)
        {
            // The DQI enum value is converted to a 16-bit number and written twice; for a value of
            // 3 the line ends "OUT_OF_BOUNDS 3 PPP 3". Convert.ToUInt16 throws OverflowException
            // for values below 0 or above 65535.
            string tmp = string.Format("{0} 4 WAAS 2 PSRDIFF 2 OUT_OF_BOUNDS {1} PPP {2}", cDQIConfig, Convert.ToUInt16(dqi), Convert.ToUInt16(dqi));
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set PPP DQI", data);

            control.Device.SendMessage(msg);		
        }

        /// <summary>
        /// Set the heading offset.
        /// </summary>
        public void SetHeadingOffset(IXMETRA.Degree hdg)
        {
            // hdg.Value is formatted with the current culture's number format, since no format
            // provider is passed.
            string tmp = string.Format("{0} {1}", cHeadingOffset, hdg.Value);
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set Heading Offset", data);
            control.Device.SendMessage(msg);		
        }

        /// <summary>
        /// Set local heading alignment setting.
        /// </summary>
        /// <param name="local">Local heading</param>
        public void SetHeadingAlignment(bool local)
        {
            // Example: true sends "DUALANTENNAALIGN ENABLE 1 1" and false sends "DUALANTENNAALIGN
            // DISABLE".
            string tmp = string.Format("{0} {1}", cHeadingAlign, (local)?"ENABLE 1 1":"DISABLE");
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set Heading Alignment", data);
            control.Device.SendMessage(msg);		
        }

        /// <summary>
        /// Set hdg on/off via log command
        /// </summary>
        /// <param name="enable">Enable Logs</param>
        public void SetHeadingNMEA(bool enable)
        {
            // SAVECONFIG is queued first, ahead of the LOG or UNLOG line for GPHDTDUALANTENNA on
            // COM1, so the save is sent before the change.
            List<StdMessage> msgs = new List<StdMessage>();

            msgs.Add(new StdMessage("Save Config", new IXMETRA.IO.Bytes("SAVECONFIG")));
            if (enable)
                msgs.Add(new StdMessage("Enable Heading NMEA", new IXMETRA.IO.Bytes("LOG COM1 GPHDTDUALANTENNA ONTIME 1")));
            else
                msgs.Add(new StdMessage("Disable Heading NMEA", new IXMETRA.IO.Bytes("UNLOG COM1 GPHDTDUALANTENNA")));

            foreach(StdMessage msg in msgs)
                control.Device.SendMessage(msg);
        }

        /// <summary>
        /// Chooses one of two fixed MODEL arguments by the flag and sends SAVECONFIG after it, the
        /// reverse of the order used by SetHeadingNMEA.
        /// </summary>
        public void SetModel(bool multiConstellationEnabled)
        {
            //Send the new model
            control.Device.SendMessage(new StdMessage("Set Configuration Model", new IXMETRA.IO.Bytes(string.Format(@"MODEL {0}", (multiConstellationEnabled) ? @"FDQYPG550" : @"D2SYPG550"))));
            control.Device.SendMessage(new StdMessage("Save Config", new IXMETRA.IO.Bytes("SAVECONFIG")));
        }

        /// <summary>
        /// Has the (sender, EventArgs) shape of an event handler, so it can be attached to an
        /// event. It sends SAVECONFIG first. When Settings reports OemSixMCModel, it then sends the
        /// same five BEIDOU TRACKSV NEVER lines as disableTracking. It ends with LOG requests for
        /// VERSIONB and VALIDMODELSB.
        /// </summary>
        public void refreshModelNumber(object sender, EventArgs e)
        {
            List<StdMessage> msgs = new List<StdMessage>();

            msgs.Add(new StdMessage("Save Config", new IXMETRA.IO.Bytes("SAVECONFIG")));
 
            if (Configuration.Settings.Instance.OemSixMCModel)
            {
                //We've moved over to an MC model. Hence we need to Disable Tracking on the BDS Satellites.
                msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 1 NEVER")));
                msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 2 NEVER")));
                msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 3 NEVER")));
                msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 4 NEVER")));
                msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 5 NEVER")));
            }

            msgs.Add(new StdMessage("Log Version", new IXMETRA.IO.Bytes("LOG VERSIONB")));
            msgs.Add(new StdMessage("Log Valid Models", new IXMETRA.IO.Bytes("LOG VALIDMODELSB")));

            foreach (StdMessage msg in msgs)
                control.Device.SendMessage(msg);
        }

        /// <summary>
        /// Sends TRACKSV NEVER for BEIDOU 1 to 5, one message each in that order, with no
        /// SAVECONFIG.
        /// </summary>
        public void disableTracking()
        {
            List<StdMessage> msgs = new List<StdMessage>();

            //We've moved over to an MC model. Hence we need to Disable Tracking on the BDS Satellites.
            msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 1 NEVER")));
            msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 2 NEVER")));
            msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 3 NEVER")));
            msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 4 NEVER")));
            msgs.Add(new StdMessage("Disable Tracking", new IXMETRA.IO.Bytes("TRACKSV BEIDOU 5 NEVER")));
           
            foreach (StdMessage msg in msgs)
                control.Device.SendMessage(msg);
        }

        public void SetUKOOA(bool enable)
        {
            List<StdMessage> msgs = new List<StdMessage>();

            // Only COM1 is addressed: enabling logs the sentence ONTIME 1, and disabling sends
            // UNLOG for it.
            if (enable)
                msgs.Add(new StdMessage("Turn on UKOOA", new IXMETRA.IO.Bytes("LOG COM1 LORLERIXUKOOASENTENCE ONTIME 1")));
            else
                msgs.Add(new StdMessage("Turn off UKOOA", new IXMETRA.IO.Bytes("UNLOG COM1 LORLERIXUKOOASENTENCE")));

            foreach(StdMessage msg in msgs)
                control.Device.SendMessage(msg);
        }

        /// <summary>
        /// Prefixes msg with "GP" and the port number with "COM". Example: port 2, msg "GGA" and
        /// enable true send "LOG COM2 GPGGA ONTIME 1"; enable false sends "UNLOG COM2 GPGGA".
        /// </summary>
        public void SetNMEAMsg(int port, string msg, bool enable)
        {
            List<StdMessage> msgs = new List<StdMessage>();

            if (enable)
                msgs.Add(new StdMessage(string.Format("Turn on NMEA Message {0}", msg),
                    new IXMETRA.IO.Bytes("LOG COM" + port.ToString() + " GP" + msg.ToString() + " ONTIME 1")));
            else
                msgs.Add(new StdMessage(string.Format("Turn off NMEA Message {0}", msg),
                    new IXMETRA.IO.Bytes("UNLOG COM" + port.ToString() + " GP" + msg.ToString())));

            foreach (StdMessage m in msgs)
                control.Device.SendMessage(m);
        }

        /// <summary>
        /// Several setters above send no SAVECONFIG of their own; this method sends it alone.
        /// </summary>
        public void SaveConfig()
        {
            control.Device.SendMessage(new StdMessage("Save Config", new IXMETRA.IO.Bytes("SAVECONFIG")));
        }
        #endregion



        #region Request Welterex Info

        /// <summary>
        /// Each Request method sends a LOG command for one record and returns nothing.
        /// </summary>
        public void RequestPPPDQI()
        {
            string tmp = string.Format("LOG GGAQUALITYB");
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Get PPP DQI", data);

            control.Device.SendMessage(msg);		
        }

        public void RequestSBAS()
        {
            string tmp = string.Format("LOG SBASCONTROLB");
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Get PPP DQI", data);

            control.Device.SendMessage(msg);
        }

        public void RequestVersion()
        {
            string tmp = string.Format("LOG VERSIONB");
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Get GNSS Module Info", data);

            control.Device.SendMessage(msg);
        }

        #endregion

        public void SetCom1BaudRate(string rate)
        {
            SetComBaudRate("COM1", rate);
        }

        public void SetCom2BaudRate(string rate)
        {
            SetComBaudRate("COM2", rate);
        }

        /// <summary>
        /// Keeps rate from index 4 on, so the caller's text must carry a four-character prefix:
        /// "xxxx9600" on COM1 gives "SERIALCONFIG COM1 9600 N 8 1 N OFF". Text shorter than four
        /// characters makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public void SetComBaudRate(string port, string rate)
        {
            string tmp = string.Format("SERIALCONFIG {0} {1} N 8 1 N OFF", port, rate.Substring(4));
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set COMSettings", data);

            control.Device.SendMessage(msg);
        }

        public void SetCom2DataInOut(String inputType)
        {
            string output = "";

            // Only "RTCMV" selects LORLERIX_RTCM; every other value, null included, falls to RTCM.
            // Example: "RTCMV" gives "INTERFACEMODE COM2 LORLERIX_RTCM WELTEREX OFF".
            switch (inputType)
            {
                case ("RTCMV"):
                    output = "LORLERIX_RTCM";
                    break;

                default:
                    output = "RTCM";
                    break;
            }

            string tmp = string.Format("{0} COM2 {1} WELTEREX OFF", cInterF, output);
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set DataInOut", data);

            control.Device.SendMessage(msg);
        }

        public void SetConstChannel(uint channel)
        {
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes("SELECTCHANCONFIG 2");
            StdMessage msg = new StdMessage("Set Constellation Channel", data);

            control.Device.SendMessage(msg);
        }

        public void SetRTCMv2Compatibility(string gloToD)
        {
            string output = "";

            // Matching is case-sensitive: "Tb" gives v22 and "Tk" gives v23. Any other value
            // leaves the argument empty, so "SETRTCMRXVERSION " is sent alone.
            switch(gloToD)
            {
                case("Tb"):
                    output = "v22";
                    break;
                case("Tk"):
                    output = "v23";
                    break;
            }

            string tmp = string.Format("{0} {1}", cRtcmRxVers, output);
            IXMETRA.IO.Bytes data = new IXMETRA.IO.Bytes(tmp);
            StdMessage msg = new StdMessage("Set RTCMv2Compatibility", data);

            control.Device.SendMessage(msg);
        }
    }
}
