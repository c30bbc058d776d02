namespace Lorlerix.API.Tools.StatusMonitor {
    using System;
    using System.Diagnostics;
    using IXMETRA.IO;
    using IXMETRA;
    using Lorlerix.API.Device;

	/// <summary>
	/// Monitors parsed comms channel sending text back to controlling application.
    /// 'Parsed' means we rely on the contained parser to interpret the incoming
    /// binary data into monitor parser specific messages.
	/// </summary>
	public class ParsedCommsMonitor: CommsMonitor { 

        /// <summary> Parser interpreting the incoming bytes. </summary>
        protected IMessageParser parser;

        /// <summary> Monitors connection with internal stream parser. </summary>
        public ParsedCommsMonitor(IMessageParser parser) {
            // The parser is required. OnBytesIn and Stop use it without further checks.
            if (parser == null) {
                throw new ArgumentNullException("parser");
            }
            this.parser = parser;
            // Subscribed at construction, not at Start. Messages only arrive through Parse, which
            // is called from OnBytesIn.
            parser.OnMessage += OnMessage;
            StatusName = "Parsed comms monitor";
        }

        #region IStatusMonitor Members

        /// <summary> Override to detach from our monitor's parser. </summary>
        public override void Stop() {
            // The parser is detached before the base clears the device.
            if (parser != null) {
                parser.OnMessage -= OnMessage;
            }
            base.Stop();
        }

        #endregion        

		/// <summary> Called each time bytes are received. </summary>
        /// <remarks> Override of basic 'no parsing of any kind' implementation. </remarks>
		protected override void OnBytesIn(Bytes bytesIn) {
            // Bytes alone do not reset the timer. Only a complete message reported by the parser
            // does.
            parser.Parse(bytesIn);
		}

        /// <summary> Called when the parser has a complete interpreted 
        /// message ready for processing. </summary>
        /// <param name="message"> The interpreted message. </param>
        protected virtual void OnMessage(IMessage message) {
            // A null message does not count as input.
            if (message != null) {
                NewInputArrived();
            }
        }

        #region diagnostics
        [Conditional("STATUS_DEBUG")]
        protected virtual void DumpMessage(IMessage msg) {
            string prompt = StatusName + ": " + msg.Content.DirectString();
        }

        #endregion
    }
}
