using System;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Tools;
using System.Collections.Generic;

namespace Lorlerix.Device.SeptentrioLBR1
{
    /// <summary>
    /// This class encapsulates information about the status of the tracker, the decoder
    /// and the receiver
    /// </summary>
    internal class Status : LBandInfo, ILBandStatus
    {
        #region Members
        /// <summary>
        /// Readings below this SNR make IsWarning true. The constructor also uses it as the
        /// starting strength, which sits exactly at the limit and so raises no warning.
        /// </summary>
        public static double SignalStrengthMinimum = 30;
        public static string Port = "ser1"; // this is the serial port the receiver is connected to
        private const int ID = 107;
        private const string TheType = "Status";
        private List<TrackData> tracker;
        private bool emulatorMode = false;
        #endregion

        #region Constructors & Static Methods
        /// <summary>
        /// Create a Status object
        /// </summary>
        public Status()
            :
            base(ID, TheType)
        {
            // Zero runs first so the tracker list exists before NmrTracker or GetTracker can be
            // used.
            Zero();

            // The same marker file switches LorlerixAccess into demo mode, so both classes agree on
            // whether the signal is simulated.
            if (System.IO.File.Exists("\\Application\\Lorlerix.DemoMode"))
            {
                emulatorMode = true;
            }

            // start to emulate an aquired beam
            this.FrameSynch = true;
            // Until the first reply is decoded, the object reports frame sync, decoder lock and
            // minimum strength, so IsError and IsWarning both start false.
            this.SignalLock = true;
            this.SignalStrength = SignalStrengthMinimum;
        }

        /// <summary>
        /// Command to request from the L-Band receiver this message
        /// </summary>
        public static Message Query
        {
            // One query asks for all three SBF blocks at once, and SetFrom handles each block
            // number it finds in the reply.
            get { return new Message("exeSBFOnce," + Port + ",LorlerixDecoderStatus+LBandReceiverStatus+LBandTrackerStatus", true); }
        }

        /// <summary>
        /// Zero all the fields. Do not set the IsValid Flag or TimeStamp!
        /// </summary>
        public void Zero()
        {
            // Each helper clears only the fields of its own block, which lets a single block be
            // decoded without wiping the others.
            ZeroLBandReceiverStatus();
            ZeroLorlerixDecoderStatus();
            ZeroLBandTrackerStatus();
        }

        /// <summary>
        /// Set the message contents
        /// </summary>
        /// <param name="message">The SBF message to set the fields from</param>
        /// <returns>True is the message was valid</returns>
        public bool SetFrom(Message message)
        {
            // Queries and invalid replies are rejected before anything is touched, so the previous
            // state and TimeStamp are kept.
            if (!message.IsValid || message.IsQuery) { return false; }
            if (!message.IsSBF) { return false; }

            bool success = false;
            try
            {
                this.TimeStamp = message.TimeStamp;
                this.Content = message.Content.Clone();

                // Blocks are handled in whatever order they arrive. Block numbers outside Update
                // are skipped without changing any field.
                foreach (Message.SBFBlock block in message.SBF)
                {
                    switch (block.BlockNumber)
                    {
                        case (int)Update.LBandReceiverStatus:
                            // The call is placed before "|| success" so every block is still
                            // decoded after an earlier one has already succeeded. Swapping the
                            // operands would short-circuit the later blocks.
                            success = SetFromLBandReceiverStatus(block) || success;
                            break;

                        case (int)Update.LBandTrackerStatus:
                            success = SetFromLBandTrackerStatus(block) || success;
                            break;

                        case (int)Update.LorlerixDecoderStatus:
                            success = SetFromLorlerixDecoderStatus(block) || success;
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
                // do nothing
            }
            // The result is true if at least one known block was handled. It stays false when the
            // reply holds none of the three blocks.
            return success;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The current CPU load (Percentage)
        /// </summary>
        public int CPULoad { get; private set; }

        /// <summary>
        /// The current up time for the receiver (in seconds)
        /// </summary>
        public int UpTime { get; private set; }

        /// <summary>
        /// 'NVRAM Reset Alarm'
        /// Indicates whether the last reset was because of a storage error in the NVRAM
        /// </summary>
        public bool NVRAMReset { get; private set; }

        /// <summary>
        /// 'Station List Update Alarm'
        /// </summary>
        public bool NewStationList { get; private set; }

        /// <summary>
        /// 'Beam Table Update Alarm'
        /// </summary>
        public bool BeamTableUpdate { get; private set; }

        /// <summary>
        /// 'Access Changed Alarm'
        /// </summary>
        public bool AccessChanged { get; private set; }

        /// <summary>
        /// 'Message Received Alarm'
        /// </summary>
        public bool MessageReceived { get; private set; }

        /// <summary>
        /// 'Lorlerix Decoder in Sync'
        /// This status flag indicates the decoder has locked on.
        /// </summary>
        public bool SignalLock { get; private set; }

        /// <summary>
        /// 'Access Enabled'
        /// Indicates whether access to the service is enabled
        /// </summary>
        public bool AccessEnabled { get; private set; }

        /// <summary>
        /// The geo-gating mode of the decoder (Censor, Authorisation or Disabled)
        /// </summary>
        public GeoGatingMode GeoGatingMode { get; private set; }

        /// <summary>
        /// The geo-gating status of the decoder
        /// </summary>
        public GeoGatingStatus GeoGatingStatus { get; private set; }
        #endregion

        #region Properties and Methods relating to the 'Lband status messages' on Signal Quality page
        /// <summary>
        /// This is the number of trackers
        /// </summary>
        public int NmrTracker { get { return tracker.Count; } }

        /// <summary>
        /// Obtain the 'tracker' information
        /// </summary>
        /// <param name="i">The index into the trackers</param>
        /// <returns>The tracker data</returns>
        public TrackData GetTracker(int i)
        {
            // Valid indexes run from 0 to NmrTracker - 1. A fresh list is built for each tracker
            // block, and it is empty when that block reported no trackers.
            return tracker[i];
        }
        #endregion

        #region Properties and Methods relating to the Signal Quality page
        /// <summary>
        /// '1. L-Band Frame Synch'
        /// This boolean indicates that the receiver has demodulated the L-Band subframes
        /// </summary>
        public bool FrameSynch
        {
            get;
            private set;
        }

        /// <summary>
        /// '2. L-Band Received Signal Strength' - the signal strength (SNR) of the LORLERIX signal, in db/Hz
        /// </summary>
        public double SignalStrength
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns how many 'alarms' are active (i.e. NewStationList to MessageReceived)
        /// </summary>
        public int NmrAlarms
        {
            get
            {
                // The flags counted here must match the ones GetAlarmDescription walks, because
                // callers index descriptions from 0 to NmrAlarms - 1.
                int count = 0;
                if (this.NewStationList)
                {
                    ++count;
                }
                if (this.NVRAMReset)
                {
                    ++count;
                }
                if (this.BeamTableUpdate)
                {
                    ++count;
                }
                if (this.AccessChanged)
                {
                    ++count;
                }
                if (this.MessageReceived)
                {
                    ++count;
                }
                return count;
            }
        }
        #endregion

        #region ILBandStatus Interface
        /// <summary>
        /// A percentage value that represents the quality of the LBand pass
        /// </summary>
        public double QualityPercent
        {
            get
            {
                return this.SignalStrength;
            }
        }

        /// <summary>
        /// A description of the LBand quality, includes units (e.g. "SNR: 29.4 dB/Hz")
        /// </summary>
        public string QualityDescription
        {
            get
            {
                return string.Format("SNR: {0:f1} dB/Hz", this.SignalStrength);
            }
        }

        /// <summary>
        /// An error means the user should do something - i.e. set the L-Band channel and 
        /// SV would be a reasonable response
        /// </summary>
        public bool IsError
        {
            get
            {
                // A missing frame sync or decoder lock counts as an error regardless of signal
                // strength.
                if (!this.FrameSynch) { return true; }
                if (!this.SignalLock) { return true; }

                return false;
            }
        }

        /// <summary>
        /// A warning means the user should still proceed with caution as results may not 
        /// be expected
        /// </summary>
        public bool IsWarning
        {
            get
            {
                // The limit is exclusive, so a strength exactly equal to SignalStrengthMinimum
                // gives no warning.
                if (this.SignalStrength < SignalStrengthMinimum) { return true; }

                return false;
            }
        }

        /// <summary>
        /// No error or warning was found
        /// </summary>
        public bool IsGood
        {
            get
            {
                return (!this.IsError && !this.IsWarning);
            }
        }

        /// <summary>
        /// Gets the alarm at the specified index
        /// </summary>
        /// <param name="i">The Index</param>
        /// <returns>The alarm text</returns>
        public string GetAlarmDescription(int i)
        {
            // The counter starts at -1 and moves up once for each set flag, so i picks the i-th
            // active alarm in this fixed order. With only NVRAMReset and AccessChanged set, 0
            // gives "NVRAM Reset" and 1 gives "Access Changed". Any index past the last active
            // alarm returns an empty string.
            int count = -1;
            if (this.NewStationList){ ++count; } if (count == i) { return "New Station List"; }
            if (this.NVRAMReset) { ++count; } if (count == i) { return "NVRAM Reset"; }
            if (this.BeamTableUpdate) { ++count; } if (count == i) { return "Beam Table Update"; }
            if (this.AccessChanged) { ++count; } if (count == i) { return "Access Changed"; }
            if (this.MessageReceived) { ++count; } if (count == i) { return "Message Received"; }

            return string.Empty;
        }
#endregion

        #region Private Methods
        /// <summary>
        /// Sets the fields from the LorlerixDecoderStatus SBF block
        /// </summary>
        /// <param name="sbf">The LorlerixDecoderStatus SBF block</param>
        /// <returns>True if the block was processed</returns>
        private bool SetFromLorlerixDecoderStatus(Message.SBFBlock sbf)
        {
            try
            {
                // The decoder fields are cleared first, so a read that fails part way leaves every
                // field after the failure at false.
                ZeroLorlerixDecoderStatus();

                // create a reader for the block - reader will walk up the message for us
                Message.SBFReader reader = new Message.SBFReader(sbf);
                // The SBF header has to be consumed before the payload. Otherwise each field below
                // would be read from the wrong offset.
                RemoveHeader(reader);

                //int16 - skipped
                reader.ReadShort();

                //uint8 decoder status
                byte status = reader.ReadByte();
                // Only a decoder status of 2 counts as locked. Every other value leaves SignalLock
                // false.
                this.SignalLock = status == 2; // decoder locked

                //uint8 access
                this.AccessEnabled = reader.ReadByte() == 1;

                //uint8 GeoGating Mode
                int geoGatingMode = reader.ReadByte();
                // Any mode value other than 1 or 2 is treated as Disabled.
                switch (geoGatingMode)
                {
                    case 1:
                        this.GeoGatingMode = GeoGatingMode.Censor;
                        break;
                    case 2:
                        this.GeoGatingMode = GeoGatingMode.Authorisation;
                        break;
                    default:
                        this.GeoGatingMode = GeoGatingMode.Disabled;
                        break;
                }

                //uint8 GeoGating status
                int geoGatingStatus = reader.ReadByte();
                // Codes not listed here are reported as Disabled.
                switch (geoGatingStatus)
                {
                    case 16:
                        this.GeoGatingStatus = GeoGatingStatus.BadCensor;
                        break;

                    case 17:
                        this.GeoGatingStatus = GeoGatingStatus.Good;
                        break;

                    case 32:
                        this.GeoGatingStatus = GeoGatingStatus.BadAuthorisation;
                        break;

                    case 33:
                        this.GeoGatingStatus = GeoGatingStatus.BadAuthorisationNoSignal;
                        break;

                    case 255:
                        this.GeoGatingStatus = GeoGatingStatus.ReceiverError;
                        break;

                    default:
                        this.GeoGatingStatus = GeoGatingStatus.Disabled;
                        break;
                }

                // Only the four low bits are decoded. For example, a value of 6 sets
                // NewStationList and AccessChanged.
                ulong allAlarms = reader.ReadULong(); // set bit for alarms (4bytes):

                this.BeamTableUpdate = (allAlarms & 1) == 1;
                this.NewStationList = (allAlarms & 2) == 2;
                this.AccessChanged = (allAlarms & 4) == 4;
                this.MessageReceived = (allAlarms & 8) == 8;

                // In demo mode the decoded values are overwritten after the real read, so the
                // simulated state wins over whatever the receiver sent.
                if (emulatorMode)
                {
                    this.GeoGatingMode = GeoGatingMode.Censor;
                    this.GeoGatingStatus = GeoGatingStatus.Good;
                    this.SignalLock = true;
                    this.AccessEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LorlerixDecoderStatus: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Sets the fields from the LBandTrackerStatus SBF block
        /// </summary>
        /// <param name="sbf">The LBandTrackerStatus SBF block</param>
        /// <returns>False if the block holds no trackers</returns>
        private bool SetFromLBandTrackerStatus(Message.SBFBlock sbf)
        {
            try
            {
                // The tracker list is replaced rather than extended, so trackers from an earlier
                // reply never pile up.
                ZeroLBandTrackerStatus();
                // create a reader for the block - reader will walk up the message for us
                Message.SBFReader reader = new Message.SBFReader(sbf);
                RemoveHeader(reader);

                // uint8
                int subBlocks = reader.ReadByte();

                // uint8
                int subBlockLen = reader.ReadByte();

                // for sub blocks, do not process if there are none
                if (subBlocks < 1) { return false; }

                // read in each 'tracker'
                for (int i = 0; i < subBlocks; i++)
                {
                    tracker.Add(new TrackData(reader, subBlockLen));
                }

                // determine our signal strength and frame sync from first tracker
                this.FrameSynch = tracker[0].FrameSynch;
                this.SignalStrength = tracker[0].CN0;

                if (emulatorMode)
                {
                    this.FrameSynch = true;
                    // The demo strength is random within [35, 45) dB/Hz, which always stays above
                    // the default minimum of 30.
                    this.SignalStrength = (new Random()).NextDouble() * 10 + 35.0;
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LBandTrackerStatus: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Sets the fields from the LBandReceiverStatus SBF block
        /// </summary>
        /// <param name="sbf">The LBandReceiverStatus SBF block</param>
        /// <returns>True if the block was processed</returns>
        private bool SetFromLBandReceiverStatus(Message.SBFBlock sbf)
        {
            try
            {
                // The receiver fields are cleared before reading, so a failed read leaves zeros
                // rather than stale values.
                ZeroLBandReceiverStatus();
                // create a reader for the block - reader will walk up the message for us
                Message.SBFReader reader = new Message.SBFReader(sbf);
                RemoveHeader(reader);

                // CPU load
                this.CPULoad = reader.ReadByte();

                //RESERVED1 - reserved for future use
                reader.ReadByte();

                // Number of seconds since the receiver started
                this.UpTime = (int)reader.ReadULong();

                // RESERVED2 - reserved for future use
                reader.ReadULong();

                // Alarm field: One bit showing whether we had a reset because of an NVRAM
                // storage problem
                uint allAlarms = reader.ReadULong();
                // Only bit 0 of this block's alarm word is used, and it feeds NVRAMReset.
                this.NVRAMReset = (allAlarms & 1) == 1;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LBR1 CTRL - caught exception when decoding LBandReceiver Status: " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Zero all LBandReceiverStatus fields
        /// </summary>
        private void ZeroLBandReceiverStatus()
        {
            this.CPULoad = 0;
            this.UpTime = 0;
            this.NVRAMReset = false;
        }

        /// <summary>
        /// Zero all LorlerixDecoderStatus fields
        /// </summary>
        private void ZeroLorlerixDecoderStatus()
        {
            this.NewStationList = false;
            this.BeamTableUpdate = false;
            this.AccessChanged = false;
            this.MessageReceived = false;
            this.SignalLock = false;
            this.AccessEnabled = false;
        }

        /// <summary>
        /// Zero all LBandTrackerStatus fields
        /// </summary>
        private void ZeroLBandTrackerStatus()
        {
            // A new list is created instead of clearing the old one, so a TrackData list obtained
            // earlier is not changed.
            this.tracker = new List<TrackData>();
            this.FrameSynch = false;
            this.SignalStrength = 0.0;
        }

        /// <summary>
        /// Removes the sbf header words
        /// </summary>
        /// <param name="reader">The SBF reader</param>
        private void RemoveHeader(Message.SBFReader reader)
        {
            // The header is consumed as 1+1+2+2+2+4+2 = 14 bytes. All three block parsers depend
            // on this exact count.
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadUShort();
            reader.ReadUInt16();
            reader.ReadUInt16();
            reader.ReadULong();
            reader.ReadUShort();
        }
        #endregion

        #region Enum
        /// <summary>
        /// The SBFBlocks we support
        /// </summary>
        public enum Update
        {
            /// <summary>
            /// These numbers are matched against SBFBlock.BlockNumber in SetFrom.
            /// </summary>
            LBandTrackerStatus = 4201,
            LorlerixDecoderStatus = 4202,
            LBandReceiverStatus = 4200
        }
#endregion

        /// <summary>
        /// If a tracker was setup, it contains the following data
        /// </summary>
        public class TrackData
        {
            /// <summary>
            /// The length argument is the sub-block length from the tracker block. The fixed fields
            /// below take 20 bytes, and any extra bytes are skipped so the next tracker starts in
            /// the right place.
            /// </summary>
            public TrackData(Message.SBFReader reader, int length)
            {
                // how many bytes we expect to consume
                this.Frequency = (int)reader.ReadULong(); //uint32
                length -= 4;

                this.BaudRate = reader.ReadUShort(); //uint16
                length -= 2;

                this.ServiceID = reader.ReadUShort(); //uint16
                length -= 2;

                this.FreqOffset = (int)reader.ReadFloat(); //float
                length -= 4;

                // A raw value of 4520 gives 45.20 dB/Hz.
                this.CN0 = reader.ReadUShort() * 0.01; //uint16, scaled by 0.01
                length -= 2;

                this.AvgPower = reader.ReadShort() * 0.01; //int16, scaled by 0.01
                length -= 2;

                this.AGCGain = reader.ReadByte(); //uint8
                length -= 1;

                this.Mode = reader.ReadByte(); //uint8
                length -= 1;

                this.Status = reader.ReadByte(); //uint8 - the tracker is synchronised when status=3
                length -= 1;

                this.Reserved = reader.ReadByte(); //uint8 - reserved
                length -= 1;

                // Frame sync is true only when the status is 3.
                this.FrameSynch = (this.Status == 3);

                // read in any un-used bytes
                for (int i = length; i > 0; --i)
                {
                    reader.ReadByte();
                }
            }

            /// <summary>
            /// Carrier frequency in Hz
            /// </summary>
            public int Frequency { get; private set; }

            /// <summary>
            /// BaudRate in bits per second
            /// </summary>
            public int BaudRate { get; private set; }

            /// <summary>
            /// The Service ID received
            /// </summary>
            public int ServiceID { get; private set; }

            /// <summary>
            /// Carrier frequency offset in Hz
            /// </summary>
            public int FreqOffset { get; private set; }

            /// <summary>
            /// Signal to noise density in dB/Hz
            /// </summary>
            public double CN0 { get; private set; }

            /// <summary>
            /// Average signal power in dBm
            /// </summary>
            public double AvgPower { get; private set; }

            /// <summary>
            /// AGC gain value in dB
            /// </summary>
            public int AGCGain { get; private set; }

            /// <summary>
            /// The Mode of the tracker
            /// </summary>
            public int Mode { get; private set; }

            /// <summary>
            /// The Status of the tracker
            /// </summary>
            public int Status { get; private set; }

            /// <summary>
            /// Reserved
            /// </summary>
            public int Reserved { get; private set; }

            /// <summary>
            /// True if the tracker status shows frame synchronisation
            /// </summary>
            public bool FrameSynch { get; private set; }
        }
    }
}
