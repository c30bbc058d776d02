/*
 * Bridges an OEM6-style GNSS receiver and the wider application by decoding what the receiver
 * sends and sending it configuration. Bytes from the control and data devices are decoded by two
 * parsers into GPSInfo objects, and both parsers feed MessageReceived. MessageReceived updates the
 * shared Observation (positions, DOP, ephemerides, almanacs, measurements) and reports receiver
 * settings to the Oem6ReceiverControl. Setter calls go through Oem6Device, whose BytesOut output
 * is written to the control device. Echoed command acknowledgements go to ProcessCommandAck, which
 * reads the command text back into the controller. DOP and heading values from earlier messages
 * are cached in fields and reused for later BestXYZ positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using System.Net.Sockets;
using System.Net;
using System.Xml;


namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Serves all three device interfaces from the same objects: every Control getter returns the
    /// one Oem6ReceiverControl, Position and Observation come from one Observation instance, and
    /// outgoing commands go through the one Oem6Device.
    /// </summary>
    public class Oem6Controller : IGNSSDevice , IGNSSDeviceController, IObsControl
    {
        // Communications elements
        IDevice controlDevice;
        /// <summary>
        /// Set only by ConfigureDataDevice; it is kept so DataDevice can return it, while the data
        /// parser reads from it through dataDeviceDirect.
        /// </summary>
        IDevice dataDevice;
        /// <summary>
        /// Set only by ConfigureNMEADevice and handed to nmeaDeviceDirect, which has no parser, so
        /// nothing received on this device is decoded here.
        /// </summary>
        IDevice nmeaDevice;
        /// <summary>
        /// Supplied by the caller; the constructor registers Cycle on it, so controller and
        /// protocol periodic work run on its ticks.
        /// </summary>
        private IXMETRA.Timer timer;

        // Module identification and information
        OemSixModuleInformation module;

        // Message handling elements
        Oem6Parser controlParser;
        /// <summary>
        /// Decoded messages from the data device reach the same MessageReceived handler as the
        /// control parser's, but only the control parser is hooked to ProcessCommandAck and to the
        /// controller's SendParserBlock.
        /// </summary>
        Oem6Parser dataParser;

        // Must distinguish between functions provided by this device 
        // (which are common to both the Oem6 and Protege devices)
        // and functions provided by the terminal (we're a remote device
        // from the terminal's perspective).
        SimpleDeviceDirect controlDeviceDirect;
        /// <summary>
        /// Binding a device to one of these wrappers is what connects that device's bytes to the
        /// parser set on the wrapper.
        /// </summary>
        SimpleDeviceDirect dataDeviceDirect;
        SimpleDeviceDirect nmeaDeviceDirect;

        // Realise the observation and position objects.
        Observation observation;

        // Provide access to a base controller which will provide
        // a generic implementation of control functions which
        // can then be queried by the terminal.
        private Oem6ReceiverControl controller;

        // A class for handling the communications protocol
        private Oem6Device oem6;

        //Local variables for dop information
        public bool dopUpdate;
        /// <summary>
        /// DOP cache, written by DOP and LorlerixBestSolution messages and copied into every later
        /// BestXYZ or LorlerixBestSolution position; the values stay at zero until one of those
        /// messages arrives.
        /// </summary>
        public double myhdop;
        public double mypdop;
        public double myvdop;

        /// <summary>
        /// Heading cache filled from LorlerixBestSolution and reused for BestXYZ positions; the
        /// valid flag is false when the solution status is BAD or no heading is available.
        /// </summary>
        public IXMETRA.Heading _hdg;
        public IXMETRA.Heading _hdgOffset;
        public bool _hdgValid;

        /// <summary>
        /// Static, so all instances share these fields; ip is set by sendInitCommand and keeps its
        /// last value between calls.
        /// </summary>
        static private TcpClient client = null;
        static private IPAddress ip = null;
        static XmlTextReader cardCfg;

        // List of types to track valid
        private bool pppTypeSupported = true;

        /// <summary>
        /// Port and sentence pair. Because it is a struct of two strings, List.Contains and Remove
        /// compare both fields by value, so {COM1, GGA} matches any other {COM1, GGA}.
        /// </summary>
        public struct sNMEA
        {
            public string port;
            public string cmd;
        }

        /// <summary>
        /// Static list of the NMEA sentences seen as enabled on COM1 or COM2, shared by all
        /// instances and kept in step by ParseLogList; names are stored without the leading GP, for
        /// example GGA.
        /// </summary>
        public static List<sNMEA> currentNMEAMsgs = new List<sNMEA>();

        /// <summary>
        /// With no settings, pppTypeSupported stays true, so SetPPPType passes every request
        /// through.
        /// </summary>
        public Oem6Controller(Timer _timer)
            :
            this(_timer, null)
        { }

        public Oem6Controller(Timer _timer, Settings settings)
        {
            timer = _timer;
            OutputLorlerixPositionService = false;
            // Module strings start empty and the model list starts empty, so readers get non-null
            // values before RxVersion or ValidModel messages fill them in.
            module = new OemSixModuleInformation();
            module.Model = "";
            module.DisplayName = "";
            module.SerialNumber = "";
            module.BootloaderVersion = "";
            module.FirmwareVersion = "";
            module.ValidModels = new List<string>();

            controlParser = new Oem6Parser("controlParser");
            // Decoded messages and command acknowledgements both come from the control parser;
            // acknowledgements go to ProcessCommandAck.
            controlParser.OnGPSInfo += new GPSInfoHandler(MessageReceived);
            controlParser.onAckCmd += new Oem6Parser.AckCommandHandler(ProcessCommandAck);

            dataParser = new Oem6Parser("dataParser");
            dataParser.OnGPSInfo += new GPSInfoHandler(MessageReceived);

            // The controller must exist before this line, because its SendParserBlock is
            // subscribed to the control parser's BlockOut.
            controller = new Oem6ReceiverControl(this, settings);
            controlParser.BlockOut += controller.SendParserBlock;
                       
            if (settings != null)
            {
                // Settings decide whether SetPPPType commands are forwarded; ProcessCommandAck and
                // MessageReceived still report PPP types either way.
                this.pppTypeSupported = settings.PPPSolutionSupported;
                
            }
            oem6 = new Oem6Device(timer);
            // Each binary command that Oem6Device produces is written to the control device
            // through ForSendingToDevice, so Device must be set before any command is issued.
            oem6.BytesOut += new BytesHandler(ForSendingToDevice);

            observation = new Observation();
            // A copy of the observation's position gets DOP and UKOOA features and is then stored
            // back as the initial position.
            Position p = new Position(observation.Position);
            
            p.AddFeature(new DOPFeature());
            p.AddFeature(new UKOOAFeature());
            observation.UpdatePosition(p);

            controlDeviceDirect = new SimpleDeviceDirect();
            controlDeviceDirect.Parser = controlParser;
            // Messages raised from outside through the control direct interface are sent on as
            // ASCII commands by HandleDeviceDirectExternalMessage.
            controlDeviceDirect.ExternalMessage += HandleDeviceDirectExternalMessage;

            dataDeviceDirect = new SimpleDeviceDirect();
            dataDeviceDirect.Parser = dataParser;

            nmeaDeviceDirect = new SimpleDeviceDirect();  // for sending directly C88 NMEA sentences

            // Registered last, once controller and oem6 both exist, because Cycle calls both of
            // them.
            timer.AddCycle(Cycle);            
        }

        public bool OutputLorlerixPositionService
        {
            get;
            set;
        }



        /// <summary>
        /// Takes the message content as a string and sends it as an ASCII command with its
        /// description and identifier 2.
        /// </summary>
        private void HandleDeviceDirectExternalMessage(IMessage message)
        {
            string cmd = message.Content.DirectString();
            oem6.SendAscii(cmd, message.Description, 2);
        }

        public void Refresh()
        {
            controller.Refresh();
        }


        private void Cycle(object sender, EventArgs args)
        {
            // On each tick, the controller's cycle runs before the protocol layer's cycle.
            controller.Cycle();
            oem6.Cycle();
        }

        // This function could be implemented by directly polling
        // for ephemeris/almanac information from the device, or
        // by other mechanisms.
        public void PollAlmEph()
        {
        }

        public void SetSNRMask(double snrMask)
        {
        }

        public void SetPrecision(int precision)
        {
            oem6.SetPrecision(precision);
        }

        public void SetPPPType(PPPSolutionType pppType)
        {
            // Dropped without a command when settings marked PPP solutions as unsupported.
            if (this.pppTypeSupported)
            {
                oem6.SetPPPType(pppType);
            }
        }
        public void SetDqi(uint dqi)
        {
            oem6.SetDqi(dqi);
        }

        public void SetSBASMode(string mode)
        {
            oem6.SetSBASMode(mode);
        }

        public void SetCom2DataInOut(string inputType)
        {
            oem6.SetCom2DataInOut(inputType);
        }

        public void SetRTCMv2Compatibility(string gloToD)
        {
        }


        public void SetPvtElevMask(Degree elevMask)
        {
        }

        public void SetTrackingElevMask(Degree elevMask)
        {
            // Passes 90 degrees as the upper bound of the mask, with the caller's value as the
            // lower bound; the PSR and PPP masks below do the same.
            oem6.SetTrackingElevMask((double)elevMask.Value, 90);
        }

        public void SetPSRElevMask(Degree psrElevMask)
        {
            oem6.SetPSRElevMask((double)psrElevMask.Value, 90);
        }

        public void SetPPPElevMask(Degree pppElevMask)
        {
            oem6.SetPPPElevMask((double)pppElevMask.Value, 90);
        }

        public void SetCOM1BaudRate(string rate)
        {
            oem6.SetCOM1BaudRate(rate);
        }

        public void SetCOM2BaudRate(string rate)
        {
            // Not supported
        }
        public void SetHeadingAlignment(bool local)
        {
            oem6.SetHeadingAlignment(local);
        }

        public void SetHeadingOffset(Degree local)
        {
            oem6.SetHeadingOffset(local);
        }

        public void SetConstellationChannel(uint local)// QZSS IXMETRA
        {
            oem6.SetConstellationChannel(local);
        }

        public void SendAscii(string msg, string desc, int ident)
        {
            // Uses -1 as the acknowledgement id when the caller gives none.
            SendAscii(msg, desc, ident, -1);
        }

        public void SendAscii(string msg, string desc, int ident,
            int ackID)
        {
            oem6.SendAscii(msg, desc, ident, ackID);
        }

        // Pass up to the device the new port configuration to apply
        public void UpdatePort(string port, Oem6Ports ports)
        {
            oem6.UpdatePort(port, ports);
        }

        public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
        {
            
        }

        public void UpdatePPSParams(IPPSParameters pps)
        {
            oem6.UpdatePPSParams(pps);
        }

        // Pass up binary command to be sent to device
        public void ForSendingToDevice(Bytes bytes)
        {
            // Writes through the control direct wrapper's device, so this needs Device to have
            // been set by the Device property setter.
            controlDeviceDirect.Device.SendBytes(bytes);
        }

        // Process the set commands the GUI sends to the device via OEM6Controler - Assuming all these commands are OK, update the controller

        public void ProcessCommandAck(string cmd)
        {
            // ------------ Check for Device state messages.  If the command is acknowledged by the boxes, set the states in the GUI  -------
            if (cmd.Contains("LOG COM") || cmd.Contains("UNLOG COM") || cmd.Contains("UNLOGALL"))
            {
                // Entered for LOG COM and UNLOG COM commands, and for UNLOGALL commands that carry
                // neither TRUE nor COM.
                if (!cmd.Contains("UNLOGALL TRUE") && !cmd.Contains("UNLOGALL COM"))
                {
                    // The port is the four characters from the first "COM", and the sentence is
                    // the five characters after a one-character gap. For example, "LOG COM1 GPGGA
                    // ONTIME 1" gives port "COM1" (COM found at index 4) and message "GPGGA"
                    // (starting at index 9).
                    string thisPort = cmd.Substring(cmd.IndexOf("COM"), 4);
                    string logMsg = cmd.Substring(cmd.IndexOf("COM") + 5, 5);
                    // An UNLOG command reports the log as off (false); a LOG command reports it as
                    // on (true).
                    bool thisRate = cmd.Contains("UNLOG") ? false : true;
                    LogList.LL thisLog = new LogList.LL();
                    // Any port other than COM1, COM2 or COM3 is recorded as COM3.
                    switch (thisPort)
                    {
                        case "COM1":
                            thisLog.port = LogList.ePort.COM1;
                            break;
                        case "COM2":
                            thisLog.port = LogList.ePort.COM2;
                            break;
                        case "COM3":
                            thisLog.port = LogList.ePort.COM3;
                            break;
                        default:
                            thisLog.port = LogList.ePort.COM3;
                            break;
                    }
                    // For a sentence not listed here, thisLog.id keeps its default value and
                    // UpdatePorts is still called with it.
                    switch (logMsg)
                    {
                        case "GPGGA":
                            thisLog.id = LogList.eMsgId.GPGGA;
                            break;
                        case "GPGLL":
                            thisLog.id = LogList.eMsgId.GPGLL;
                            break;
                        case "GPVTG":
                            thisLog.id = LogList.eMsgId.GPVTG;
                            break;
                        case "GPGRS":
                            thisLog.id = LogList.eMsgId.GPGRS;
                            break;
                        case "GPGSA":
                            thisLog.id = LogList.eMsgId.GPGSA;
                            break;
                        case "GPGST":
                            thisLog.id = LogList.eMsgId.GPGST;
                            break;
                        case "GPGSV":
                            thisLog.id = LogList.eMsgId.GPGSV;
                            break;
                        case "GPRMC":
                            thisLog.id = LogList.eMsgId.GPRMC;
                            break;
                        case "GPZDA":
                            thisLog.id = LogList.eMsgId.GPZDA;
                            break;
                        default:
                            // not recognised, do nothing
                            break;
                    }

                    controller.UpdatePorts(thisLog, thisRate);
                    
                }
                else if (!cmd.Contains("UNLOGALL TRUE"))
                {
                    // Handles "UNLOGALL COM<n>": only the named port's logs are reset, and the
                    // port is the four characters from "COM".
                    string thisPort = cmd.Substring(cmd.IndexOf("COM"), 4);
                    controller.ResetPorts(thisPort);
                }
                else if (cmd.Contains("UNLOGALL TRUE"))
                {
                    // "UNLOGALL TRUE" resets all three ports.
                    controller.ResetPorts("COM1");
                    controller.ResetPorts("COM2");
                    controller.ResetPorts("COM3");
                }
            }
            // Checked on its own rather than in the else-if chain below, so a command can also
            // match one of the later branches.
            if (cmd.Contains("SELECTCHANCONFIG"))
            {
                // The keyword is 16 characters, so offset 17 skips it and one separator. Only one
                // digit is read, so "SELECTCHANCONFIG 3" yields 3.
                uint i = Convert.ToUInt32(cmd.Substring(cmd.IndexOf("SELECTCHANCONFIG")+17, 1));
                controller.UpdateConstellationChannel(i, true);
            }
            if (cmd.Contains("GGAQUALITY"))
            {
                // Takes five characters from "PPP" and reads the fifth of them as the quality
                // value, so text containing "PPP 5" yields 5.
                string i = cmd.Substring(cmd.IndexOf("PPP"), 5);
                uint d = Convert.ToUInt32(i.Substring(4,1));
                controller.UpdateDQI(d, true);
            }
            else if (cmd.Contains("HEADINGOFFSET"))
            {
                Degree i = (Degree)0.0;

                try
                {
                    string hdgOffset = cmd.Substring(cmd.IndexOf("HEADINGOFFSET"));
                    // Trim with a character array strips any of the keyword's letters from both
                    // ends, not spaces, so " 12.5 0" is left from "HEADINGOFFSET 12.5 0".
                    hdgOffset = hdgOffset.Trim("HEADINGOFFSET".ToCharArray());

                    // Tries prefixes of up to eight characters, longest first. A prefix longer
                    // than the string throws and is skipped. A failed parse keeps the cut string,
                    // so each later try cuts it shorter. For " 12.5 0", length 8 throws, length 7
                    // fails to parse, and length 6, " 12.5 ", parses to 12.5, which is rounded to
                    // two places and reported.
                    for (int x = 8; x > 0; x--)
                    {
                        try
                        {
                            hdgOffset = hdgOffset.Substring(0,x);
                            i = (Degree)Math.Round(Convert.ToDouble(hdgOffset), 2);
                            controller.UpdateHeadingOffset(i, true);
                            break;
                        }
                        catch
                        {}

                    }
                }
                catch
                { }
                
            }
            else if (cmd.Contains("PPPSOURCE"))
            {
                PPPSolutionType i = PPPSolutionType.PPP_NONE;
                // Takes the text after the nine-character keyword and one separator; APEX maps to
                // PPP_FAST, ULTRA to PPP_ULTRA, and any other text also maps to PPP_FAST.
                string pppType = cmd.Substring(cmd.IndexOf("PPPSOURCE")+10);
                if (pppType.Contains("APEX"))
                {
                    i = PPPSolutionType.PPP_FAST;
                }
                else if (pppType.Contains("ULTRA"))
                {
                    i = PPPSolutionType.PPP_ULTRA;
                }
                else
                {
                    i = PPPSolutionType.PPP_FAST;
                }
                controller.UpdatePPPType(i, true);
            }
            else if (cmd.Contains("SBASCONTROLB"))
            {
                // Any SBASCONTROLB command without an ENABLE after the keyword is reported as
                // "False".
                string i = "False";
                if (cmd.Contains("SBASCONTROLB ENABLE"))
                {
                    i = "True";
                }
                else if (cmd.Contains("SBASCONTROLB DISABLE"))
                {
                    i = "False";
                }
                controller.UpdateSBASMode(i, true);
            }
            else if (cmd.Contains("INTERFACEMODEB COM2"))
            {
                // Offset 19 is the length of "INTERFACEMODEB COM2", counted from the start of cmd,
                // so "INTERFACEMODEB COM2 RTCA NONE" passes " RTCA NONE" with its leading space.
                string s = cmd.Substring(19);
                controller.UpdateDataInout(s, true);
            }
            else if (cmd.Contains("SETRTCMRXVERSION"))
            {
                // Skips the 16-character keyword plus the next two characters and passes the rest
                // as the compatibility value.
                string s = cmd.Substring(18);
                controller.UpdateRTCMv2Compatibility(s, true);
            }
            else if (cmd.Contains("PPSCONTROL"))
            {
                PPSParameters thisPPS = new PPSParameters();
                if (cmd.Contains("PPSCONTROL DISABLE"))
                {

                    thisPPS.Interval = PPSInterval.DISABLED;
                }
                else
                {
                    thisPPS.Interval = PPSInterval.ONE_SECOND;
                }
                if (cmd.Contains("POSITIVE"))
                {
                    thisPPS.Polarity = MarkerPolarity.POSITIVE;
                }
                else if (cmd.Contains("NEGATIVE"))
                {
                    thisPPS.Polarity = MarkerPolarity.NEGATIVE;
                }
                // The controller receives the raw command text, not the parameters decoded just
                // above.
                controller.UpdatePPSParams(cmd, false);
            }
            else if (cmd.Contains("SERIALCONFIG COM"))
            {
                // Serial port settings are saved to the receiver as soon as their acknowledgement
                // arrives; the card's settings log then reports the rate it took.
                Persist();
                // Saves the receiver configuration first, then asks the device for its port
                // settings; the SERIALCFG reply then updates the baud rates in MessageReceived.
                oem6.RequestPort(this, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Every decoded message from either parser goes first to Oem6Device and is then tested
        /// against each known message type in turn with "as". A match updates the observation or
        /// reports to the controller with false, whereas acknowledgements in ProcessCommandAck
        /// report with true.
        /// </summary>
        public void MessageReceived(GPSInfo info)
        {
            // The message received above has been received as a "GPSInfo" object
            // The result is usually converted to some other sub-type representing
            // the specific data content of the message - a message-specific
            // GPS info object.  

            // This default device implementation recognises a small set of
            // these GPS info objects.

            oem6.OnGPSInfo(info);

            // Each of the given messages just call the observation to
            // update the data structure it maintains.

            //BESTPOS
            //BESTVEL
            //PSRPOS
            //PSRVEL
            //Update both the position and the DOP in the same command
            //Only one position and DOP source is supported
            BestXYZ bestxyz = info as BestXYZ;
            // The position is built from the DOP and heading values cached by earlier DOP and
            // LorlerixBestSolution messages. Until those arrive, the cached values are zero or
            // default.
            if (bestxyz != null)
            {
                // A null position from BestXYZ is skipped entirely, so the cached DOP and heading
                // are not applied.
                Position pos = bestxyz.GetPosition();
                if (pos != null)
                {
                    if (OutputLorlerixPositionService)
                    {
                        // Maps the fix mode to a service first. For PPP and differential services,
                        // the GPS/GLONASS signal mask then refines the service.
                        this.ConvertRawPositionToLorlerixServiceAndConstellation(pos);
                        if (pos.FixInfo.Service == PositionService.PPP_APEX ||
                            pos.FixInfo.Service == PositionService.PPP_ULTRA ||
                            pos.FixInfo.Service == PositionService.DIFFERENTIAL_GPS)
                        {
                            switch (pos.FixInfo.Service)
                            {
                                case PositionService.PPP_APEX:
                                    // For APEX (and ULTRA below): with GPS L2, GLONASS L1 and
                                    // GLONASS L2 all set the service becomes the GLONASS variant,
                                    // with GPS L2 and GLONASS L1 but no GLONASS L2 it becomes
                                    // UNKNOWN, and with GPS L2 but no GLONASS L1 it stays
                                    // GPS-only. Without GPS L2 the mapped service is left as it
                                    // was.
                                    if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gpsL2) == eGpsGloSigMask.gpsL2)
                                    {
                                        if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                        {
                                            if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gloL2) == eGpsGloSigMask.gloL2)
                                            {
                                                pos.FixInfo.Service = PositionService.PPP_GLONASS_APEX;
                                            }
                                            else
                                            {
                                                pos.FixInfo.Service = PositionService.UNKNOWN;
                                            }
                                        }
                                        else
                                        {
                                            pos.FixInfo.Service = PositionService.PPP_APEX;
                                        }
                                    }
                                    break;
                                case PositionService.PPP_ULTRA:
                                    if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gpsL2) == eGpsGloSigMask.gpsL2)
                                    {
                                        if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                        {
                                            if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gloL2) == eGpsGloSigMask.gloL2)
                                            {
                                                pos.FixInfo.Service = PositionService.PPP_GLONASS_ULTRA;
                                            }
                                            else
                                            {
                                                pos.FixInfo.Service = PositionService.UNKNOWN;
                                            }
                                        }
                                        else
                                        {
                                            pos.FixInfo.Service = PositionService.PPP_ULTRA;
                                        }
                                    }
                                    break;
                                case PositionService.DIFFERENTIAL_GPS:
                                    // Differential fixes become the GPS+GLONASS service whenever
                                    // GLONASS L1 is in the mask, whatever the L2 bits are.
                                    if ((bestxyz.GpsGloSigMsk & eGpsGloSigMask.gloL1) == eGpsGloSigMask.gloL1)
                                    {
                                        pos.FixInfo.Service = PositionService.DIFFERENTIAL_GPS_GLONASS;
                                    }
                                    else
                                    {
                                        pos.FixInfo.Service = PositionService.DIFFERENTIAL_GPS;
                                    }

                                    break;
                            }
                        }
                    }

                    // The DOP feature takes PDOP, HDOP and VDOP from the cache, and the fix info
                    // takes HDOP and PDOP, so a BestXYZ before any DOP message carries zeros.
                    DOPFeature dop = new DOPFeature();
                    dop.DOP.Set(0, mypdop, myhdop, myvdop, 0);
                    pos.FixInfo.SetDOP(myhdop, mypdop);
                    pos.AddFeature(dop);
                    // Uses the heading cached from the last LorlerixBestSolution; until one
                    // arrives, the heading and valid flag are the fields' defaults.
                    pos.FixInfo.SetHeading(_hdg, _hdgValid);
                    observation.UpdatePosition(pos);
                }
            }


            ChanConfigList CCList = info as ChanConfigList;

            if (CCList != null)
            {
                // A device report, so the controller is told the value did not come from an
                // acknowledgement.
                controller.UpdateConstellationChannel(CCList.ConstChannel, false);
            }

            // -------------------- Implementation of original elements of the parser --------------------------------

            DOP DOPmsg = info as DOP;

            if (DOPmsg != null)
            {
                // Only updates the cache; positions pick these values up when they next arrive.
                myhdop = DOPmsg.HDOP;
                mypdop = DOPmsg.PDOP;
                myvdop = DOPmsg.VDOP;
            }

            GGAQuality ggaq = info as GGAQuality;

            if (ggaq != null)
            {
                try
                {
                    // Any exception thrown while reporting the quality is swallowed, so the
                    // message is dropped.
                    controller.UpdateDQI(ggaq.DQI, false);
                }
                catch (Exception e)
                {
                }
            }

            GPSRawEphem gpsephemMsg = info as GPSRawEphem;

            if (gpsephemMsg != null)
            {
                IGPSEphemeride ephem = gpsephemMsg.GetEphemeride();
                observation.UpdateEphemeris(ephem);
            }

            GloRawEphem gloephemMsg = info as GloRawEphem;

            if (gloephemMsg != null)
            {
                IGlonassEphemeride ephem = gloephemMsg.GetGlonassEphemeride();
                observation.UpdateGlonassEphemeris(ephem);
            }

            //GPS almanac messages
            GPSAlm gpsalmMsg = info as GPSAlm;

            if (gpsalmMsg != null)
            {
                IAlmanacGPSSVSet almanac = gpsalmMsg.GetGPSAlmanac();
                // Each satellite's almanac is handed to the observation on its own; the Glonass
                // and raw-almanac branches below do the same.
                foreach (IAlmanacGPSSV alm in almanac)
                    observation.UpdateAlmanac(alm);
            }

            // Glonass raw almanac and almanac
            GloRawAlmanac glorawalmMsg = info as GloRawAlmanac;

            if (glorawalmMsg != null)
            {
                IAlmanacGlonassSVSet almanac = glorawalmMsg.GetGlonassAlmanac();
                foreach (IAlmanacGlonassSV alm in almanac)
                    observation.UpdateAlmanac(alm);
            }

            // Glonass almanac
            GloAlmanac gloalmMsg = info as GloAlmanac;
            if (gloalmMsg != null)
            {
                IAlmanacGlonassSVSet almanac = gloalmMsg.GetGlonassAlmanac();
                foreach (IAlmanacGlonassSV alm in almanac)
                    observation.UpdateAlmanac(alm);
            }

            IonUtc ionUtcMsg = info as IonUtc;

            if (ionUtcMsg != null)
            {
                // Here we use interfaces derived from GPSInfo
                // to obtain the data - these interfaces 
                // don't change from device to device.

                IGPSIono iono = ionUtcMsg.GetIono();
                // The ionosphere model and UTC parameters both go into the observation through
                // UpdateAlmanac.
                observation.UpdateAlmanac(iono);

                UTC utc = ionUtcMsg.GetUtc();
                observation.UpdateAlmanac(utc);
            }

            // Calling ParseLogList function to set the NMEA message type and ports 
            LogList ll = info as LogList;

            // A log list rebuilds the tracked NMEA set and the controller's port states; see
            // ParseLogList.
            if(ll != null)
            {
                ParseLogList(ll);
            }

            NMEAFORMAT nf = info as NMEAFORMAT;

            if (nf != null)
            {
                // Only the latitude entry sets the controller's precision; format messages for
                // other fields are ignored.
                if (nf.Field == eGeoField.lat)
                {
                    controller.UpdatePrecision((int)nf.PrecisionLat, false);
                }
            }



            // -------------------- Replacement elements of the parser ------------------------------------------

            // Also parse the (partial) responses we get from the device
            // for the configuration commands
            PPPControl pppc = info as PPPControl;

            if (pppc != null)
            {
                // APEX and AUTO both map to PPP_FAST, ULTRA maps to PPP_ULTRA, and LORLERIX or any
                // unknown text maps to PPP_NONE.
                PPPSolutionType i = PPPSolutionType.PPP_NONE;
                string pppType = pppc.PPP.ToString();
                switch (pppType)
                {
                    case "APEX":
                        i = PPPSolutionType.PPP_FAST;
                        break;
                    case "ULTRA":
                        i = PPPSolutionType.PPP_ULTRA;
                        break;
                    case "LORLERIX":
                        i = PPPSolutionType.PPP_NONE;
                        break;
                    case "AUTO":
                        i = PPPSolutionType.PPP_FAST;
                        break;
                    default:
                        i = PPPSolutionType.PPP_NONE;
                        break;
                }
                controller.UpdatePPPType(i, false);
            }

            PPSControl ppsControl = info as PPSControl;

            if (ppsControl != null)
            {
                // Changes the controller's PPS object in place. UpdateFromDevice runs even when
                // one of those changes threw and was swallowed.
                PPSParameters thisPPS = new PPSParameters();
                try
                {
                    if (ppsControl.Polarity == PPSControl.ePolarity.POSITIVE)
                    {
                        controller.PPS.Polarity = MarkerPolarity.POSITIVE;
                    }
                    else if (ppsControl.Polarity == PPSControl.ePolarity.NEGATIVE)
                    {
                        controller.PPS.Polarity = MarkerPolarity.NEGATIVE;
                    }
                    if (ppsControl.Swtch == PPSControl.eSwitch.ENABLE)
                    {
                        controller.PPS.Interval = PPSInterval.ONE_SECOND;
                    }
                    else if (ppsControl.Swtch == PPSControl.eSwitch.DISABLE)
                    {
                        controller.PPS.Interval = PPSInterval.DISABLED;
                    }
                }
                catch(Exception e)
                {
                }
                controller.PPS.UpdateFromDevice();
            }

            PSRPOS psrpos = info as PSRPOS;

            if (psrpos != null)
            {
                Position pos = psrpos.GetPosition();
            }

            Range range = info as Range;

            if (range != null)
            {
                // The three range formats each become a fresh GPS and a fresh Glonass measurement
                // set per message.
                ProcessMeasurement(range);
            }

            RangeCmp rangeCmp = info as RangeCmp;

            if (rangeCmp != null)
            {
                ProcessMeasurement(rangeCmp);
            }

            RangeCmp2 rangeCmp2 = info as RangeCmp2;

            if (rangeCmp2 != null)
            {
                ProcessMeasurement(rangeCmp2);
            }

            RawAlm rawalmMsg = info as RawAlm;

            if (rawalmMsg != null)
            {
                IAlmanacGPSSVSet almanac = rawalmMsg.GetGPSAlmanac();
                foreach (IAlmanacGPSSV alm in almanac)
                    observation.UpdateAlmanac(alm);
            }


            RxVersion rxVer = info as RxVersion;

            if (rxVer != null)
            {
                string tmpStr = rxVer.HwVer;
                // Version fields may hold NUL padding, which is removed before each value is
                // stored on the module.
                tmpStr = tmpStr.Replace("\0", string.Empty);
                module.DisplayName = tmpStr;

                tmpStr = rxVer.SerialNo;
                tmpStr = tmpStr.Replace("\0", string.Empty);
                module.SerialNumber = tmpStr;

                tmpStr = rxVer.SwVer;
                tmpStr = tmpStr.Replace("\0", string.Empty);
                module.FirmwareVersion = tmpStr;

                tmpStr = rxVer.BootVer;
                tmpStr = tmpStr.Replace("\0", string.Empty);
                module.BootloaderVersion = tmpStr;

                tmpStr = rxVer.Model;
                tmpStr = tmpStr.Replace("\0", string.Empty);
                module.Model = tmpStr;
            }

            RxTime rxTime = info as RxTime;

            if (rxTime != null)
            {
                // The receiver's GPS time is passed to the observation as a time-sync update.
                observation.TimeSynchUpdate(new TimeSynchInfo(rxTime.GPS));
            }

            SERIALCFG serialCfg = info as SERIALCFG;

            if (serialCfg != null)
            {
                foreach (KeyValuePair<string, uint> port in serialCfg.BaudRates)
                {
                    // Each port is reported as "<Type>,<port>,<baud>", for example
                    // "<Type>,COM1,9600" for key COM1 with value 9600.
                    controller.UpdateCOMBaudRate(SERIALCFG.Type + "," + port.Key + "," + port.Value, false);
                }
            }

            SBASControl sbasControl = info as SBASControl;

            if (sbasControl != null)
            {
                try
                {
                    // The SBAS switch is reported as the text "True" or "False", matching the
                    // strings used in ProcessCommandAck.
                    controller.UpdateSBASMode((sbasControl.Swtch.Equals(SBASControl.eSwitch.ENABLE)? "True" : "False"), false);
                }
                catch (Exception e)
                {
                }
            }

            TrackStat trackStat = info as TrackStat;

            if (trackStat != null)
            {
                try
                {
                    // Writes the cutoff straight into the controller's tracking mask value instead
                    // of going through an Update call.
                    controller.TrackingElevMask.Value = (Degree)(double)trackStat.Cutoff;
                }
                catch (Exception e)
                {
                }
            }

            ValidModel validModel = info as ValidModel;

            if (validModel != null)
            {

                // The model list is replaced on every message, even by an empty one.
                List<string> validModels = new List<string>();
                if (validModel.models.Count > 0)
                {
                    foreach (ValidModel.Model model in validModel.models)
                    {
                        validModels.Add(model.model);
                    }
                }

                module.ValidModels = validModels;
            }

            LorlerixBestSolution vPos = info as LorlerixBestSolution;

            if (vPos != null)
            {
                // Its DOP and heading values are cached before use, so later BestXYZ positions use
                // the same values.
                Position pos = vPos.GetPosition();

                // Fetch out dop information and update the observation.
                try
                {
                    myhdop = vPos.HDOP;
                    mypdop = vPos.PDOP;
                    myvdop = vPos.VDOP;
                    // If this call throws, the DOP fields assigned above keep their new values and
                    // processing carries on.
                    controller.UpdateTrackingElevMask(vPos.ElevMask, false);

                }
                catch (Exception e)
                {

                }

                DOPFeature dop = new DOPFeature();
                dop.DOP.Set(0, mypdop, myhdop, myvdop, 0);
                pos.FixInfo.SetDOP(myhdop, mypdop);
                pos.AddFeature(dop);
                // Fetch out heading and heading offset information and update the observation/controller
                
                _hdg.Value = (float)vPos.heading;
                // Heading is invalid when the solution status is BAD or the message says no
                // heading is available.
                _hdgValid = (vPos.solStat == LorlerixSolStatus.BAD || !vPos.hdgAvail) ? false : true; 
                _hdgOffset.Value = (float)vPos.headingOffset;
                // The heading offset is reported to the controller as a device value, so it
                // reaches the controller both from acknowledgements and from these messages.
                controller.UpdateHeadingOffset((Degree)Convert.ToDouble((float)vPos.headingOffset), false);

                pos.FixInfo.SetHeading(_hdg, _hdgValid);
                observation.UpdatePosition(pos);
            }

            LorlerixTrackStat vts = info as LorlerixTrackStat;

            if (vts != null)
            {
                ProcessMeasurement(vts);
            }
        }

        public void UpdateNMEA(string msg)
        {
            controller.UpdateNMEA(msg);
        }

        /// <summary>
        /// Marks the current position as unavailable, then removes itself from the current timer,
        /// so once registered it runs only once.
        /// </summary>
        private void checkPositionValid(object sender, EventArgs e)
        {
            Position.FixInfo.Mode = PositionMode.UNAVAILABLE;
            Position.FixInfo.Service = PositionService.UNAVAILABLE;
            Timer.Current.Remove(checkPositionValid);
        }

        private void ProcessMeasurement(Range range)
        {
            GPSMeasSet gms = new GPSMeasSet();
            GlonassMeasSet gloms = new GlonassMeasSet();
            range.GetMeasSet(gms);
            range.GetGlonassMeasSet(gloms);
            observation.UpdateMeas(gms, gloms);
        }

        private void ProcessMeasurement(RangeCmp range)
        {
            GPSMeasSet gms = new GPSMeasSet();
            GlonassMeasSet gloms = new GlonassMeasSet();
            range.GetMeasSet(gms);
            range.GetGlonassMeasSet(gloms);
            observation.UpdateMeas(gms, gloms);
        }

        private void ProcessMeasurement(RangeCmp2 range)
        {
            GPSMeasSet gms = new GPSMeasSet();
            GlonassMeasSet gloms = new GlonassMeasSet();
            range.GetMeasSet(gms);
            range.GetGlonassMeasSet(gloms);
            observation.UpdateMeas(gms, gloms);
        }

        /// <summary>
        /// Unlike the range formats, this tracking status also fills Galileo, BeiDou and QZSS sets,
        /// and all five go to the observation together.
        /// </summary>
        private void ProcessMeasurement(LorlerixTrackStat vts)
        {
            GPSMeasSet gms = new GPSMeasSet();
            GlonassMeasSet gloms = new GlonassMeasSet();
            GalileoMeasSet galms = new GalileoMeasSet();
            BeidouMeasSet beidoums = new BeidouMeasSet();
            QZSSMeasSet qzss = new QZSSMeasSet();
            vts.GetMeasSet(gms);
            vts.GetGlonassMeasSet(gloms);
            vts.GetGalileoMeasSet(galms);
            vts.GetBeidouMeasSet(beidoums);
            vts.GetQZSSMeasSet(qzss);
            observation.UpdateMeas(gms, gloms,galms,beidoums,qzss);
        }

        /// <summary>
        /// Sets the fix's service and constellation from its mode and, for float PPP fixes, from
        /// the controller's PPP type.
        /// </summary>
        public void ConvertRawPositionToLorlerixServiceAndConstellation(IPosition position)
        {
            // Both flags stay false in this method, so every ternary picks the GPS-only service
            // and the GPS constellation; MessageReceived refines the service afterwards from the
            // signal mask.
            bool supportGlonass = false;
            bool supportBeidou = false;

            switch (position.FixInfo.Mode)
            {
                case PositionMode.UNAVAILABLE: //pre L1 fix
                    position.FixInfo.Service = PositionService.UNAVAILABLE;
                    position.FixInfo.Constellation = PositionConstellation.GPS;
                    break;
                case PositionMode.SBAS:
                    position.FixInfo.Service = PositionService.SBAS_L1;
                    position.FixInfo.Constellation = PositionConstellation.GPS;
                    break;
                case PositionMode.PSRDIFF: // diff fix
                    position.FixInfo.Service = supportGlonass ? PositionService.DIFFERENTIAL_GPS_GLONASS : PositionService.DIFFERENTIAL_GPS;
                    position.FixInfo.Constellation = PositionConstellation.GPS;
                    break;
                // Float fixes are read as PPP: PPP_FAST gives APEX, PPP_ULTRA gives ULTRA, and
                // PPP_NONE gives UNKNOWN.
                case PositionMode.L1_FLOAT: //mode is 4
                    switch (controller.PPPType.Value)
                    {
                        case Lorlerix.API.GNSSDevice.PPPSolutionType.PPP_FAST:
                            position.FixInfo.Service = supportGlonass ? PositionService.PPP_GLONASS_APEX : PositionService.PPP_APEX;
                            break;
                        case Lorlerix.API.GNSSDevice.PPPSolutionType.PPP_ULTRA:
                            position.FixInfo.Service = supportGlonass ? PositionService.PPP_GLONASS_ULTRA : PositionService.PPP_ULTRA;
                            break;
                        case Lorlerix.API.GNSSDevice.PPPSolutionType.PPP_NONE:
                            position.FixInfo.Service = PositionService.UNKNOWN;
                            break;
                        // For an undefined PPP type, a warning is logged and the service is left
                        // as it was.
                        case Lorlerix.API.GNSSDevice.PPPSolutionType.PPP_UNDEFINED:
                            Oem6App.Log("Error generating extended service", "Controller not configured for solution type", EventType.Warning);
                            break;
                    }
                    if (supportBeidou && supportGlonass)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPS_GLONASS_BEIDOU;
                    }
                    else if (supportBeidou)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPS_BEIDOU;
                    }
                    else if (supportGlonass)
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPS_GLONASS;
                    }
                    else
                    {
                        position.FixInfo.Constellation = PositionConstellation.GPS;
                    }
                    break;
                // Single-point, WAAS and OMNISTAR modes are all reported as SBAS L1 on GPS.
                case PositionMode.SINGLE:
                case PositionMode.WAAS: // mode is 8
                case PositionMode.OMNISTAR: //Omnistar is 9
                    position.FixInfo.Service = PositionService.SBAS_L1;
                    position.FixInfo.Constellation = PositionConstellation.GPS;                    
                    break;
                // An unrecognised mode is logged as an error and gets service UNKNOWN, and the
                // constellation is not changed.
                default:
                    Oem6App.Log("Error generating extended service", "Do not recognise fix mode " + position.FixInfo.Mode, EventType.Error);
                    position.FixInfo.Service = PositionService.UNKNOWN;
                    break;
            }
        }

        /// <summary>
        /// Matches the device's current log list against currentNMEAMsgs. Entries already tracked
        /// stay on, new COM1/COM2 entries are added, and tracked entries missing from the list are
        /// removed and reported off. For example, with {COM1 GGA, COM2 RMC} tracked and a list of
        /// COM1 GPGGA and COM1 GPZDA, GGA stays, ZDA is added and COM2 RMC is turned off.
        /// </summary>
        private void ParseLogList(LogList ll)
        {

            // Copy of the tracked set; entries found in the incoming list are crossed off, so what
            // remains are the ones no longer logged.
            List<sNMEA> oldMessages = new List<sNMEA>(currentNMEAMsgs);

            // The first entry is used as a template, whose port and id are overwritten for each
            // message that is turned off.
            LogList.LL thisLL = ll.Logs[0];   

            foreach (LogList.LL l in ll.Logs)
            {
                sNMEA msg;
                msg.port = Convert.ToString(l.port);
                msg.cmd = Convert.ToString(l.id);
                // Strips the first two characters when "GP" appears in the name, so "GPGGA" is
                // stored as "GGA" to match the names in the switch below.
                if (msg.cmd.Contains("GP"))
                {
                    msg.cmd = msg.cmd.Substring(2);
                }
                if(currentNMEAMsgs.Contains(msg))
                {
                    controller.UpdatePorts(l, true);
                    oldMessages.Remove(msg);
                }
                else
                {
                    // Only COM1 and COM2 entries are tracked, but the controller is told about
                    // every port.
                    if(msg.port == "COM1" || msg.port == "COM2")
                    {
                        currentNMEAMsgs.Add(msg);
                    }
                    controller.UpdatePorts(l, true);
                }   
                
            }
            foreach (sNMEA s in oldMessages)
            {
                // Tracked entries only use COM1 or COM2, so anything that is not COM1 is written
                // back as COM2.
                if(s.port == "COM1")
                {
                    thisLL.port = LogList.ePort.COM1;
                }
                else
                {
                    thisLL.port = LogList.ePort.COM2;
                }
                // An unmatched name leaves thisLL.id as set by the template or an earlier pass.
                switch (s.cmd)
                        {
                            case "GGA":
                                thisLL.id = LogList.eMsgId.GPGGA;
                                break;
                            case "GLL":
                                thisLL.id = LogList.eMsgId.GPGLL;
                                break;
                            case "GRS":
                                thisLL.id = LogList.eMsgId.GPGRS;
                                break;
                            case "GSA":
                                thisLL.id = LogList.eMsgId.GPGSA;
                                break;
                            case "GST":
                                thisLL.id = LogList.eMsgId.GPGST;
                                break;
                            case "GSV":
                                thisLL.id = LogList.eMsgId.GPGSV;
                                break;
                            case "RMC":
                                thisLL.id = LogList.eMsgId.GPRMC;
                                break;
                            case "VTG":
                                thisLL.id = LogList.eMsgId.GPVTG;
                                break;
                            case "ZDA":
                                thisLL.id = LogList.eMsgId.GPZDA;
                                break;
                            default:
                                // not recognised, do nothing
                                break;
                        }
                // Removes the entry from the tracked set before reporting it off, so a later log
                // list that lists it again adds it back as new.
                currentNMEAMsgs.Remove(s);  
                controller.UpdatePorts(thisLL, false);                         
            }
        }

        public void RequestEphemerides()
        {
            oem6.RequestEphemerides();
        }

        public void RequestAlmanac()
        {
            oem6.RequestAlmanac();
        }

        public void RequestVersion()
        {
        }

        private void PollEphemerides(object sender, EventArgs args)
        {
            oem6.RequestEphemerides();
        }

        /// <summary>
        /// Sends the IonUtc query with identifier 0; the reply is handled by the IonUtc branch of
        /// MessageReceived.
        /// </summary>
        private void PollIono(object sender, EventArgs args)
        {
            oem6.SendMessage(IonUtc.Query, "Request Iono", 0);
        }

        public void InitForQC()
        {
            oem6.SetupForQC(this, EventArgs.Empty);
        }

        /// <summary>
        /// The PRN is not used; every ephemeris is requested.
        /// </summary>
        public void RequestGPSEphemeris(PRN prn)
        {
            RequestEphemerides();
        }

        public void RequestGlonassEphemeris(Slot slot)
        {
        }


        /// <summary>
        /// Forwarded to the device layer; ProcessCommandAck also calls this when a serial port
        /// setting is acknowledged.
        /// </summary>
        public void Persist()
        {
            oem6.Persist();

        }
 
        /// <summary>
        /// Gives the control wrapper, through which external messages are sent as ASCII commands.
        /// </summary>
        public IDeviceDirect DeviceDirect
        {
            get
            {
                return controlDeviceDirect;
            }
        }

        public IDevice Device
        {
            get
            {
                return controlDevice;
            }
            set
            {
                SetDevice(value);
            }
        }

        /// <summary>
        /// Binding the device to the control wrapper connects it to the control parser and gives
        /// ForSendingToDevice a target.
        /// </summary>
        private void SetDevice(IDevice value)
        {
            controlDevice = value;
            controlDeviceDirect.Device = controlDevice;
        }

        public IDevice DataDevice
        {
            get
            {
                return dataDevice;
            }
        }

        /// <summary>
        /// Binds the data device to the data parser and sets whether that parser decodes the binary
        /// format and command replies.
        /// </summary>
        public void ConfigureDataDevice(IDevice dataDevice, string dataPort, bool handleOMF, bool handleReplies)
        {
            this.dataDevice = dataDevice;
            dataDeviceDirect.Device = dataDevice;
            // DataPort is static on Oem6Device, so the latest call here or in ConfigureNMEADevice
            // sets it for all instances.
            Oem6Device.DataPort = dataPort;
            dataParser.DecodeNBF = handleOMF;
            dataParser.DecodeReplies = handleReplies;
        }

        public void ConfigureNMEADevice(IDevice nmeaDevice, string dataPort)
        {
            this.nmeaDevice = nmeaDevice;
            nmeaDeviceDirect.Device = nmeaDevice;
            Oem6Device.DataPort = dataPort;
        }

        /// <summary>
        /// Subscribers receive blocks from both parsers; the controller's own subscription made in
        /// the constructor covers only the control parser.
        /// </summary>
        public event ParserBlockHandler BlockOut
        {
            add
            {
                controlParser.BlockOut += value;
                if (dataParser != null)
                    dataParser.BlockOut += value;
            }

            remove
            {
                controlParser.BlockOut -= value;
                if (dataParser != null)
                    dataParser.BlockOut -= value;
            }
        }

        /// <summary>
        /// Reads the receiver host from the configuration file, opens a TCP connection to it, sends
        /// the command once with a CR LF ending, and closes the connection.
        /// </summary>
        public void sendInitCommand(string command)
        {
            cardCfg = new XmlTextReader("\\Application\\Lorlerix\\config\\OEM6\\Lorlerix.Compact.Oem6.exe.cfg");
            // With no resolver, external resources referenced by the file are not fetched while
            // reading.
            cardCfg.XmlResolver = null;
            // Every HostName element is parsed and the last one wins. If there is none, ip keeps
            // the value from an earlier call.
            while (cardCfg.Read())
            {
                if (cardCfg.NodeType == XmlNodeType.Element && cardCfg.Name == "HostName")
                {
                    string hostname = cardCfg.ReadInnerXml();
                    // IPAddress.Parse does not accept host names, so the name localhost is
                    // replaced by a literal loopback address.
                    if (hostname == "localhost")
                    {
                        ip = IPAddress.Parse("127.0.0.1");
                    }
                    else
                    {
                        ip = IPAddress.Parse(hostname);
                    }
                }

            }

            cardCfg.Close();
            Socket Sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Uses a fixed port number taken from the code; nothing in the configuration file
            // changes it.
            IPEndPoint RemoteEP = new IPEndPoint(ip, 9013);
            try
            {
                Sender.Connect(RemoteEP);
                // Any failure to connect or send is caught and ignored, so the caller gets no sign
                // that the command was not delivered.
                Sender.Send(Encoding.ASCII.GetBytes( command + "\r\n"));
                Sender.Shutdown(SocketShutdown.Both);
                Sender.Close();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Read-only in effect: the setter ignores the value, so module data changes only through
        /// RxVersion and ValidModel messages.
        /// </summary>
        public IOemSixModuleInformation Module
        {
            get
            {
                return module;
            }
            set
            {           
            }
        }

        /// <summary>
        /// The setter ignores the value; this and both explicit interface Control properties return
        /// the same controller.
        /// </summary>
        public IControl Control
        {
            get
            {
                return controller;
            }
            set
            {              
            }
        }

        IControlViewer IGNSSDevice.Control
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        /// Gives the observation's latest position, which the BestXYZ and LorlerixBestSolution
        /// branches replace; the setter does nothing.
        /// </summary>
        public IPosition Position
        {
            get
            {
                return observation.Position;
            }
            set
            {
            }
        }

        public IObservation Observation
        {
            get
            {
                return observation;
            }
            set
            {
            }
        }

        IControl IGNSSDeviceController.Control
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        /// No watchdog exists here, so callers always get null.
        /// </summary>
        public IWatchDog WatchDog
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gives callers the protocol layer itself, with the same state this controller uses.
        /// </summary>
        public Oem6Device Oem6Device
        {
            get
            {
                return oem6;
    }
        }
    }
}
