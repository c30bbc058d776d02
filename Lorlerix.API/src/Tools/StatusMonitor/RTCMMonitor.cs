namespace Lorlerix.API.Tools.StatusMonitor {
    using System;
    using System.Diagnostics;
    using IXMETRA.IO;
    using IXMETRA.AppDefn.IO;
    using IXMETRA.IO.RTCM;
    using System.Collections.Generic;

	/// <summary>
	/// Monitors parsed RTCM comms channel sending text back to controlling application.
    /// 'Parsed' means we rely on the contained parser to interpret the incoming
    /// binary data into RTCM messages.
	/// </summary>
	public class RTCMMonitor: CommsMonitor { 

        /// <summary> IO component used for us to receive RTCM data. </summary>
        IOComponent rtcmIO;
        /// <summary> Our RTCM parsing engine. </summary>
        RTCMComponent rtcmComp;

        /// <summary> Specific types to ignore. </summary>
        List<int> specificTypes = new List<int>(); // default empty means none ignored

        /// <summary> Monitors RTCM comms. </summary>
        public RTCMMonitor() {
            StatusName = "RTCM comms monitor";
        }

        /// <summary> Start the monitor checking RTCM messages
        /// on a socket connection to the specified host and port. </summary>
        /// <param name="host"> Host name / address. </param>
        /// <param name="port"> Port number. </param>
        public override void Start(string host, int port) {
            // The base version sets deviceOwned, so Dispose closes this socket.
            base.Start(host, port);
        }

        /// <summary> Start the monitor checking RTCM messages
        /// on the specified RTCM channel. The caller is responsible
        /// for closing the specified RTCM channel.</summary>
        /// <param name="rtcmDevice"> Device to use. </param>
        public override void Start(Device rtcmDevice) {
            // The base runs first so Device is set before ConfigureRTCM hands it to the RTCM IO
            // component.
            base.Start(rtcmDevice);
            ConfigureRTCM();
        }

        /// <summary> Lower the alarm level by ignoring the specified message types. </summary>
        /// <param name="newTypes">Types to ignore. </param>
        public void IgnoreMatch(params int[] newTypes) {
            // This list names types to ignore, the opposite of NMEAMonitor's MatchOnly. Calling
            // with no arguments ignores none.
            specificTypes = new List<int>(newTypes);
        }

        /// <summary> Ensure device stays open as required. </summary>
        public override void Cycle() {
            // The shared device is cycled by the base, then the RTCM component is cycled.
            base.Cycle();
            if (rtcmComp != null) {
                rtcmComp.Cycle();
            }
        }

		/// <summary> Called each time bytes arrive. </summary>
        /// <remarks> Not used, the parser's internal device is shared to 
        /// avoid duplication of byte receipt, instead the monitor responds
        /// to parsed RTCM messages originating from the shared device, via the 
        /// parser. 
        /// </remarks>
		protected override void OnBytesIn(Bytes notUsed) { }

        /// <summary> Called when an RTCM message is completely parsed. </summary>
        void OnRTCMMessage(RTCMComponent notUsed, Message msg) {
            // A message whose ident is in the ignore list leaves the timer running.
            if (specificTypes.Count == 0 || !specificTypes.Contains(msg.TheHeader.ident)) {
                NewInputArrived();
            }
        }

        void ConfigureRTCM() {
            rtcmComp = new RTCMComponent(1000);
            // The handler is hooked before InitShared, so the first parsed message is not missed.
            rtcmComp.RTCMMessage += OnRTCMMessage;
            rtcmIO = new IOComponent(9999);
            // Use our device for parsing our RTCM traffic, not duplicate one
            rtcmIO.Device.SetExternal(Device); 
            rtcmComp.InitShared(rtcmIO);
        }

        [Conditional("STATUS_DEBUG")]
        void DumpMessage(Message msg) {
            string prompt = StatusName + ": ";
            if (msg != null) {
                prompt += string.Format("type {0} : {1}", msg.GetType(),
                    msg.TheHeader != null? msg.TheHeader.Desc : "null header");
            } else {
                prompt += "null message";
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The RTCM component is torn down first, then the base detaches from the device and clears
        /// it.
        /// </summary>
        public override void Dispose(bool disposing) {
            if (disposing) {
                if (rtcmComp != null) {
                    rtcmComp.RTCMMessage -= OnRTCMMessage;
                    rtcmComp.Dispose();
                    rtcmComp = null;
                }
                rtcmIO = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
