namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Identifiers used to tag requests and responses. Values must stay unique within how each is
    /// used.
    /// </summary>
    public static class MessageID
    {
        /// <summary>
        /// Positive response to a command.
        /// </summary>
        public const int OK = 0;

        /// <summary>
        /// binary logging - Return the current NMEA message output settings
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int GetNMEAOutput = 1;

        /// <summary>
        /// User Defined binary message block
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int External = 2;

        /// <summary>
        /// Numbers 1 to 36 are query identifiers, 80 and up are settings, and 200 and up are ASCII
        /// commands.
        /// </summary>
        public const int GetVersion = 3;

        public const int GetBestXYZ = 4;

        /// <summary>
        /// Show the elevation cut-off angle 
        /// </summary> 
        public const int GetElevMask = 5;

        public const int GetPsrMask = 6;

        public const int GetPppMask = 7;

        public const int GetNMEAPrecision = 8;

        public const int GetNMEACommands = 9;

        public const int GetGPSEphemeris = 10;

        public const int GetGlonassEphemeris = 11;

        public const int GetGPSAlmanac = 12;

        public const int GetGlonassAlmanac = 13;

        public const int GetUTC = 14;

        public const int GetIono = 15;

        public const int GetRange = 16;

        /// <summary>
        /// binary logging - Retrieve the pre-set operating mode.
        /// Added in GNSS+ S/W 3.02.
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int GetPPPSolutionType = 17;

        /// <summary>
        /// binary logging - Select operating mode from available licensed modes.
        /// Added in GNSS+ S/W 3.02.
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int SetPPPSolutionType = 18;

        /// <summary>
        /// binary logging - Set SBAS mode.
        /// Added in GNSS+ S/W 3.02.
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int SetSBASMode = 19;

        /// <summary>
        /// binary logging - Get SBAS mode.
        /// Added in GNSS+ S/W 3.02.
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int GetSBASMode = 20;

        public const int GetDop = 21;

        public const int GetPSRPOS = 22;

        public const int GetPPPPOS = 23;

        public const int GetHeading = 24;

        public const int GetHeadingOffset = 25;

        /// <summary>
        /// FW 1.41, 615733 ??,  OEM615 integrators manual Lorlerix Tracking Status Page 296 
        /// 1.	TRACKSTAT add channel id
        /// F/W 1.41 adds a Channel ID field (CH-ID) for applications in tracking environments that have more than 13 channels. 
        /// The current TRACKSTAT message outputs a 'CHAN' field that is 3-bits wide up to a maximum of 8 channels. 
        /// This maximum value results in an unknown condition that the current APEX algorithm must take into account 
        /// to track a higher number of channels. 
        /// The CH-ID field is 5-bits wide up to a maximum of 32 channels, accommodating all receiver channels in all environments.
        /// </summary>
        public const int GetLorlerixTrackStat = 26;

        /// <summary>
        /// FW 1.41, 615733 ??,  OEM615 integrators manual Lorlerix Best Solution Page 296
        /// 2.	LORLERIXBESTSOL changes to mark Standard corrections with a new solution status
        /// F/W 1.41 changes the way the LORLERIXBESTSOL message marks SETTLING and GOOD corrections. 
        /// In the current firmware version, the SBAS Solution Status field is marked GOOD only when 
        /// SBAS or Lorlerix Standard corrections are selected as the active solution. 
        /// Settling Worldwide corrections or Lorlerix Standard with a settled Worldwide 
        /// correction are both indicated by a SETTLING status in the LORLERIXSTATUS field. 
        /// </summary>
        public const int GetLorlerixBestSolution = 27;

        /// <summary>
        /// FW 1.41, 615733 ??,  OEM615 integrators manual Lorlerix Solution Page 296
        /// 4.	LORLERIXSOL replaces last byte of reserved field with LORLERIXBESTSOL information
        /// ....
        /// 5.	LORLERIXSOL status change
        /// F/W 1.41 provides additional status information in the LORLERIXSTATUS field in the BIT/1/B5 status bit. 
        /// This allows the step from Worldwide to Lorlerix Standard corrections to be marked as a SETTLING state 
        /// before the final GOOD state. If the Lorlerix Standard settling step fails and the solution reverts 
        /// to Worldwide corrections, this status change also provides information on transitional steps to 
        /// BAD and SETTLING status. 
        /// </summary>
        public const int GetLorlerixSolutions = 28;

        /// <summary>
        /// Beidou almanac
        /// </summary>
        public const int GetBeidouAlmanac = 29;

        /// <summary>
        /// Galileo almanac message
        /// </summary>
        /// <remarks>Present in the device almanac message, but don't meet documented bit layout.</remarks>
        public const int GetGalileoAlmanac = 30;

        /// <summary>
        /// Qzss almanac
        /// </summary>
        public const int GetQzssAlmanac = 31;

        /// <summary>
        /// PVP PPPStatus Valid Models.
        /// </summary>
        public const int GetValidModels = 32;

        public const int GetDQI = 33;

        /// <summary>
        /// 35 is not assigned in this list.
        /// </summary>
        public const int GetPPSSetting = 34;

        /// <summary>
        /// This command sets the multiplexing of GPS and GLONASS channels configuration of the receiver
        /// </summary>
        public const int GetConstellationChannel = 36;

        /// <summary>
        /// GGA = Global positioning system fix data,   Contains time, position and fix related data of the receiver
        /// </summary>
        public const int SetNMEAGGAOutput = 80;

        /// <summary>
        /// (Geographic Position - Latitude/Longitude)Version 1.53. LAT Geographic Latitude of the receiver and LONG Geographic Longitude of the receiver
        /// </summary>
        public const int SetNMEAGLLOutput = 81;

        /// <summary>
        /// Velocity made good and velocity over ground of the receiver
        /// </summary>
        public const int SetNMEAVTGOutput = 82;

        /// <summary>
        /// UTC Time and Date - Day, Month and Year of the receiver 
        /// </summary>
        public const int SetNMEAZDAOutput = 83;

        /// <summary>
        /// Pseudorange Measurement Noise Statistics - Contains Noise (error) variables and Seconds into GPS week
        /// </summary>
        public const int SetNMEAGSTOutput = 84;

        /// <summary>
        /// GPS DOP & Active Satellites - Contains Operating Mode, Satellites used in solution and Position dilution of precision
        /// </summary>
        public const int SetNMEAGSAOutput = 85;

        /// <summary>
        /// Satellites in view 
        /// </summary>
        public const int SetNMEAGSVOutput = 86;

        /// <summary>
        /// GPS fix data & UTC time - Mode Indicator, Total number of satellites and Chan is the Satellite ID
        /// </summary>
        public const int SetNMEAGNSOutput = 87;

        /// <summary>
        /// Range residuals for satellites used in navigation solution
        /// </summary>
        public const int SetNMEAGRSOutput = 88;

        /// <summary>
        /// Recommended Minimum specific GPS/TRANSIT data - CTS, Time of day: hhmmss.ss, Date: dd/mm/yy and UTC Time (08 09 111806.00) of UTC fix associated with this sentence (hh=hour, mm=minute, ss.ss=second).
        /// Remember that times are on GPS timescale, not UTC!
        /// </summary>
        public const int SetNMEARMCOutput = 89;

        /// <summary>
        /// Supplementary position and PR data in NMEA standard format. Version 1.03
        /// </summary>
        public const int SetNMEAaOutput = 90;

        /// <summary>
        /// Supplementary position and PR data in NMEA standard format. Version 1.46
        /// </summary>
        public const int SetNMEAbOutput = 91;

        public const int SetRTCMMode = 92;

        /// <summary>
        /// The rover shall estimate the antenna NS heading by using the motion of the vehicle 
        /// and true heading measurements from the physical antenna.
        /// </summary>
        public const int SetHeadingAlign = 93;

        public const int SetHeadingOffset = 94;

        public const int SetDQI = 95;

        public const int SetConstellationChannel = 96;

        /// <summary>
        /// Shares the number 28 with GetLorlerixSolutions, so the two can be told apart only by
        /// context.
        /// </summary>
        public const int SetCOMSettings = 28;

        public const int SetPPS = 103;

        public const int SetNMEAPrecisionLat = 105;

        public const int SetNMEAPrecisionLon = 106;

        public const int SetNMEAPrecisionAlt = 107;

        public const int SetNMEAPrecisionUndul = 108;

        /// <summary>
        /// binary logging - Return the communication port settings.
        /// </summary>
        /// <remarks>
        /// Remark: Identification number of the messaging ID. Stable and applicable to all models of the VeltaVel GPS receivers.
        /// </remarks>
        public const int GetCOMSettings = 11873;

        //
        // Summary:
        //     ASCII reset - Reset all settings and logs back to prestored values saved in memory,
        //     or not saved (PDN does not issue by default)
        public const int SaveConfig = 200;

        //
        // Summary:
        //     ASCII command to turn all logged message streams on all ports off
        public const int UnLogAll = 201;

        //
        // Summary:
        //     ASCII command - Enable/disable echoing of ASCII response strings and prompts from
        //     the command port, according to following table:
        //     Echo mode 	Echo state			
        //     0 	Disable echoing output to this port	(Default)	
        //     1 	Enable echoing of command to port		
        //     2 	Enable echoing of both command string and prompt from port		
        public const int EchoOn = 202;
    }
}
