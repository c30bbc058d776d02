namespace Lorlerix.API.Tools.StatusMonitor {
    using System;
    using System.Collections.Generic;
    using IXMETRA.IO;
    using Lorlerix.API.Device;

	/// <summary>
	/// Monitors parsed NMEA comms channel sending text back to controlling application.
    /// 'Parsed' means we rely on the contained parser to interpret the incoming
    /// binary data into NMEA messages.
	/// </summary>
	public class NMEAMonitor: ParsedCommsMonitor { 

        /// <summary> Specific types to respond to. </summary>
        List<string> specificTypes = new List<string>(); 
        // default empty means all, held in upper case.

        /// <summary> Monitors connection with internal NMEA parser. </summary>
        public NMEAMonitor(): base(new StdStreamParser()) {
            StatusName = "NMEA comms monitor";
        }

        #region IStatusMonitor Members

        /// <summary> Access our parser directly as an NMEA stream parser. </summary>
        public StdStreamParser Parser {
            get {
                return parser as StdStreamParser;
            }
        }

        #endregion

        /// <summary> Only match the specified NMEA message types. </summary>
        /// <param name="newTypes"> Types to keep, case insensitive. </param>
        public void MatchOnly(params string[] newTypes) {
            // This replaces the previous list. Calling with no arguments restores "all types".
            specificTypes = new List<string>();
            foreach (string type in newTypes) {
                // Headers are compared in upper case on both sides, which makes matching
                // case-insensitive.
                specificTypes.Add(type.ToUpper());
            }
        }

        /// <summary> Called when the parser has a complete interpreted 
        /// NMEA message ready for processing. </summary>
        /// <param name="message"> The interpreted message. </param>
        protected override void OnMessage(IMessage message) {
            StdNMEAMessage nmea = message as StdNMEAMessage;
            // An empty list accepts every header. Otherwise only the listed headers reset the
            // timer.
            if (specificTypes.Count == 0 || specificTypes.Contains(nmea.Header.ToUpper())) {
                NewInputArrived();
            }
        }

    }
}
