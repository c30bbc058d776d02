/*
 * Controls a Hemisphere SBX-4 medium-frequency beacon receiver with NMEA-style text commands and
 * keeps one primary channel and its reference station in step with the receiver. The Prepare
 * overrides and the $GPMSK tune strings build the outgoing commands. Incoming $PCSI sentences go
 * through DecodeMessage to DecodeBeaconInfo or DecodeGPMSK, which update the channel, the station
 * database and the operating mode. Initialised fires once, after both module info and channel info
 * have been seen. A private table of user stations is filled when the user picks stations the
 * database lacks, and outside manual mode these are left out of automatic station choice.
 */
using IXMETRA.Coord;

using System;
using System.Collections.Generic;
using Lorlerix.API.Tools;
using Lorlerix.API.Tools.Commands;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.API.Logging;


namespace Lorlerix.Device.HemisphereSBX4
{
    public class HemisphereSBX4 : StationsCorrectionDeviceController
    {
        private const string PCSI = "PCSI";
        private const string Ack = "ACK";
        private const string CS0 = "CS0";
        private const string CS1 = "CS1";
        private const string GPMSK = "GPMSK";
        private const string MFType = "MF";

        private bool gotModuleInfo;
        private bool gotChannelInfo;
        private bool initialised;
        /// <summary>
        /// Holds the mode the caller last asked for. The receiver reports both MANUAL and AUTODIST
        /// as M, so DecodeOperatingMode uses this value to tell them apart.
        /// </summary>
        private string requestedMode = SBX4Mode.Automatic;

        readonly string[] supportedTypes = new[] { MFType };
        /// <summary>
        /// Holds stations the user set that had no database entry, keyed by UID. They are added to
        /// the MF collection, but outside manual mode the nearest-station and station-matching
        /// lookups skip them.
        /// </summary>
        readonly Dictionary<string, StdStation> userStations = new Dictionary<string, StdStation>();

        public HemisphereSBX4(int threadID)
            : base(threadID)
        {
            moduleInfo.DisplayName = "SBX-4";

            CommandQueue.Description = "SBX4 CQ";
            ControllerStarted += OnControllerStarted;
            // Channel status is polled every 5 s, and a command with no acknowledgment is resent
            // after 2 s.
            channelMonitorInterval = TimeSpan.FromSeconds(5);
            CommandQueue.ResendInterval = TimeSpan.FromSeconds(2);
        }

        protected override IMessageParser CreateParser()
        {
            return new StdStreamParser();
        }

        protected override void SetupChannelStorage()
        {
            // There is only one channel: the primary medium-frequency channel, which is also
            // always the active one.
            channels.Clear();

            var stdChannel = new StdChannel { Band = ChannelBandType.MediumFrequency, IsPrimaryChannel = true };
            stdChannel.ChannelExtrasConfig["stationid"] = "unknown";
            stdChannel.ChannelExtrasConfig["wer"] = "unknown";

            channels.Add(stdChannel);
            activeChannel = stdChannel;
        }

        /// <summary>
        /// Called with each new position, but it retunes only in AUTODIST. It passes channel 0 as
        /// both the original and the new settings, so PrepareChannelPropertyUpdate takes its
        /// nearest-station branch.
        /// </summary>
        protected override void OnPositionUpdated(Geog newPosition)
        {
            if (TrackPosition)
            {
                var ids = GetIDsOfNearestStations();
                // Retunes only when the nearest non-user station differs from the current
                // reference station. In AUTODIST the update call tunes to the nearest non-user
                // station.
                if (ids.Count > 0 && ids[0] != channels[0].ReferenceStation.UID)
                {
                    DispatchDeviceCommand(PrepareChannelPropertyUpdate(channels[0], channels[0]));
                }
            }
        }

        protected override ICollection<string> SupportedStationTypes { get { return supportedTypes; } }

        /// <summary>
        /// True only in AUTODIST, the mode where position updates drive retuning.
        /// </summary>
        protected bool TrackPosition { get { return (operatingMode == SBX4Mode.Distance); } }

        /// <summary>
        /// Stop test for the module-info request. It passes once both serial number and firmware
        /// version are non-empty; DecodeBeaconInfo fills these from parameters 1 and 2. This method
        /// or CanStopChannelRequest, whichever first sees both flags, fires Initialised, and the
        /// initialised flag limits that to one call.
        /// </summary>
        protected bool CanStopModuleInfo()
        {
            gotModuleInfo = SerialNumber.Length > 0 && FirmwareVersion.Length > 0;

            if (!initialised && gotChannelInfo && gotModuleInfo)
            {
                initialised = true;
                FireInitialised();
            }

            return gotModuleInfo;
        }

        /// <summary>
        /// Reports whether channel 0's ID equals CS0, the ID DecodeBeaconInfo records from a CS0
        /// status. PrepareOperatingModeUpdate also calls it, so that call can be the one that fires
        /// Initialised.
        /// </summary>
        protected bool CanStopChannelRequest()
        {
            gotChannelInfo = (channels[0].ChannelID == CS0);

            if (!initialised && gotChannelInfo && gotModuleInfo)
            {
                initialised = true;
                FireInitialised();
            }

            return gotChannelInfo;
        }

        void OnControllerStarted()
        {
            // Never completes, so it repeats, and the wrapper limits it to one send every 15 s.
            var loopCmd = new NeverCompletesCommand("$GPCRQ,MSS\r\n");

            DispatchDeviceCommand(new MinimumIntervalCommand(TimeSpan.FromSeconds(15), loopCmd));
        }

        /// <summary>
        /// Finds the station for the channel's tuned frequency and rate. Example outside manual
        /// mode: if two stations match and one is a user station, the nearest of the non-user ones
        /// is returned. In manual mode the nearest of both is returned. With no match the result is
        /// collection.Unknown.
        /// </summary>
        StdStation FindStation(IChannel channel)
        {
            var collection = stationsDB.GetCollection(MFType);
            List<StdStation> list = collection.Find(channel.Frequency, channel.TransmissionRate);
            // A single match is used directly in manual mode, otherwise only if it is not a user
            // station. Outside manual mode a lone user-station match falls through to Unknown.
            if (list.Count == 1 && (operatingMode == SBX4Mode.Manual || !userStations.ContainsKey(list[0].UID)))
                return list[0];

            if (list.Count > 1)
            {
                if (operatingMode == SBX4Mode.Manual)
                    return collection.FindNearest(list);

                var realStations = new List<StdStation>();
                foreach (var station in list)
                {
                    if (userStations.ContainsKey(station.UID))
                        continue;

                    realStations.Add(station);
                }

                return collection.FindNearest(realStations);
            }

            // Reached when nothing matched. A lone user station also ends up here outside manual mode.
            return collection.Unknown;
        }

        /// <summary>
        /// Uses the same selection rules as the channel overload but matches on a station ID.
        /// DecodeBeaconInfo passes an ID that starts at -1 before parsing.
        /// </summary>
        StdStation FindStation(int stationId)
        {
            var collection = stationsDB.GetCollection(MFType);
            List<StdStation> list = collection.Find(stationId);
            if (list.Count == 1 && (operatingMode == SBX4Mode.Manual || !userStations.ContainsKey(list[0].UID)))
                return list[0];

            if (list.Count > 1)
            {
                if (operatingMode == SBX4Mode.Manual)
                    return collection.FindNearest(list);

                var realStations = new List<StdStation>();
                foreach (var station in list)
                {
                    if (userStations.ContainsKey(station.UID))
                        continue;

                    realStations.Add(station);
                }

                return collection.FindNearest(realStations);
            }

            return collection.Unknown;
        }

        /// <summary>
        /// Returns nearby station IDs, nearest first, after removing user stations from the front
        /// of the list only. Callers read just the first entry, so user stations further down stay
        /// in the list.
        /// </summary>
        private List<string> GetIDsOfNearestStations()
        {
            var collection = stationsDB.GetCollection(MFType);

            var nearestFirst = new List<string>(collection.NearbyStationIDs);
            while (nearestFirst.Count > 0 && userStations.ContainsKey(nearestFirst[0]))
                nearestFirst.RemoveAt(0);

            return nearestFirst;
        }

        protected override IDeviceCommand PrepareModuleInfoCommand()
        {
            return new StdDeviceCommand("$PCSI,1\r\n", CanStopModuleInfo)
                                                                         {ExpiryAge = TimeSpan.Zero};
        }

        /// <summary>
        /// No separate channel request is sent; channel data comes from the $PCSI poll set up in
        /// PrepareChannelMonitor.
        /// </summary>
        protected override IDeviceCommand PrepareChannelRequestCommand()
        {
            return null;
        }

        protected override void PrepareChannelMonitor(int channelIndex, CommandQueue queue)
        {
            // Index 0 polls with $PCSI,1, the same string as the module-info request. Its CS0
            // replies feed both channel info and module info.
            queue.AddCommand(new NeverCompletesCommand("$PCSI," + (channelIndex+1) + "\r\n"));
        }

        /// <summary>
        /// Saves the requested mode first, then returns null while the channel is still
        /// unidentified. A mode set before that point is therefore not sent, but it still decides
        /// how a later M report is read. The command completes on a PCSI ACK for GPMSK, and
        /// decoding that ACK sets the actual mode.
        /// </summary>
        protected override IDeviceCommand PrepareOperatingModeUpdate(string newMode)
        {
            requestedMode = newMode;

            if (!CanStopChannelRequest())
                return null;

            string command = null;
            switch (newMode)
            {
                // Leaving the frequency and rate fields empty and setting both flags to A hands
                // station choice back to the receiver.
                case SBX4Mode.Automatic: command = "$GPMSK,,A,,A,0,0\r\n";
                    break;

                case SBX4Mode.Distance:
                {
                    var nearestFirst = GetIDsOfNearestStations();
                    if (nearestFirst.Count > 0)
                        command = MakeStationTuneCommand(nearestFirst[0]);
                    else
                    {
                        Log("Error tuning to AUTODIST mode", "No stations found", EventType.Error);
                        // With no candidate station nothing is sent, so the mode is set and
                        // announced locally.
                        operatingMode = newMode;
                        FireOperatingMode();
                    }}
                    break;

                // MANUAL, or any other mode string, tunes to the active channel's current
                // frequency and rate; for example, 313.5 and 100 give $GPMSK,313.5,M,100,M,0,0.
                default: command = $"$GPMSK,{ActiveChannel.Frequency},M,{ActiveChannel.TransmissionRate},M,0,0\r\n";
                    break;
            }

            return command == null ? null : new StdDeviceCommand(command, "PCSI,\\s*ACK,\\s*GPMSK");
        }

        /// <summary>
        /// Returns null in AUTOMATIC. Otherwise it first records the reference station: an existing
        /// user station is updated in place, and a station whose StationID has no MF entry becomes
        /// a new user station added to the database. The command then depends on the mode. AUTODIST
        /// tunes to the nearest non-user station, a changed reference station tunes to its
        /// Frequency1 and Bitrate, and otherwise the new frequency and rate are sent as given.
        /// </summary>
        protected override IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
        {
            if (operatingMode == SBX4Mode.Automatic)
                return null;

            if (userStations.ContainsKey(newSettings.ReferenceStation.UID))
            {
                userStations[newSettings.ReferenceStation.UID].CloneFrom(newSettings.ReferenceStation);
            }
            else if (stationsDB.MFCollection.Find(newSettings.ReferenceStation.StationID).Count == 0)
            {
                var userStation = userStations[newSettings.ReferenceStation.UID] = new StdStation(newSettings.ReferenceStation);
                stationsDB.MFCollection.Add(userStation);
            }

            string command = null;
            if (operatingMode == SBX4Mode.Distance)
            {
                var nearestFirst = GetIDsOfNearestStations();
                // If no non-user station is nearby, command stays null and nothing is dispatched.
                if (nearestFirst.Count > 0)
                    command = MakeStationTuneCommand(nearestFirst[0]);
            }
            else if (original.ReferenceStation.UID != newSettings.ReferenceStation.UID)
            {
                var station = new StdStation(newSettings.ReferenceStation);
                command = MakeStationTuneCommand(station);
            }
            else
                command = $"$GPMSK,{newSettings.Frequency},M,{newSettings.TransmissionRate},M,0,0\r\n";

            return command == null ? null : new StdDeviceCommand(command, "PCSI,\\s*ACK,\\s*GPMSK");
        }

        /// <summary>
        /// Looks up the station by ID in the MF collection and builds a manual tune command from
        /// its data.
        /// </summary>
        private string MakeStationTuneCommand(string id)
        {
            var collection = stationsDB.GetCollection(MFType);
            StdStation station = collection.GetStationData(id);
            return MakeStationTuneCommand(station);
        }

        private string MakeStationTuneCommand(StdStation station)
        {
            return $"$GPMSK,{station.Frequency1},M,{station.Bitrate},M,0,0\r\n";
        }

        #region Parsing

        protected override void DecodeMessage(IMessage message, IDeviceCommand ignored)
        {
            // The cast throws for a message that isn't NMEA. That exception and any parse error
            // further down are caught here, so a bad sentence is dropped, keeping only the fields
            // already set before the failure. Only PCSI headers are handled.
            try
            {
                var msg = (StdNMEAMessage)message;

                switch (msg.Header)
                {
                    case PCSI: DecodePCSI(msg); break;
                }
            }
            catch (Exception)
            {
            }
        }

        private void DecodePCSI(StdNMEAMessage message)
        {
            if (message.Parameters.Count == 0)
                return;

            // Parameter 0 selects the sentence kind. CS0 is the status of channel 0, CS1 is
            // ignored, and ACK is routed by the command name in parameter 1.
            switch (message.Parameters[0])
            {
                case CS0:
                    DecodeBeaconInfo(message, 0);
                    return;
                case CS1:
                    break;
                case Ack:
                    DecodeAck(message);
                    break;
            }
        }

        private void DecodeAck(StdNMEAMessage message)
        {
            switch (message.Parameters[1])
            {
                case GPMSK: DecodeGPMSK(message); break;
            }
        }

        /// <summary>
        /// Reads a CS0 status by fixed position: 0 channel ID, 1 firmware, 2 serial, 3 frequency, 4
        /// mode flag, 5 rate, 7 signal strength, 8 SNR, 10 error rate, 11 station ID, 12 health.
        /// Positions 6 and 9 are not read. An empty rate, strength or SNR field keeps the previous
        /// value, but frequency is always parsed.
        /// </summary>
        private void DecodeBeaconInfo(StdNMEAMessage message, int channelIndex)
        {
            StdChannel channel = channels[channelIndex];
            channel.DeviceChannelID(message.Parameters[0]);
            moduleInfo.FirmwareVersion = message.Parameters[1];
            moduleInfo.SerialNumber = message.Parameters[2];

            channel.DeviceBand(ChannelBandType.MediumFrequency);
            channel.Frequency = double.Parse(message.Parameters[3]);

            if (channelIndex == ActiveChannelIndex)
                DecodeOperatingMode(message.Parameters[4]);

            if (message.Parameters[5].Length > 0)
                channel.TransmissionRate = int.Parse(message.Parameters[5]);

            if (message.Parameters[7].Length > 0)
                channel.SignalStrength = double.Parse(message.Parameters[7]);

            channel.SignalStrengthUnits = ssUnits;

            if (message.Parameters[8].Length > 0)
                channel.SNRatio = double.Parse(message.Parameters[8]);

            channel.SNRatioUnits = snUnits;

            int stationID = -1;
            StringTo.Int(message.Parameters[11], ref stationID);
            var station = FindStation(stationID);
            var collection = stationsDB.GetCollection(MFType);
            // When the reported station changes, the old reference station is deselected and
            // written back first, so only the new one stays marked selected in the collection.
            if (station.UID != channel.ReferenceStation.UID)
            {
                ((StdStation)channel.ReferenceStation).Selected = false;
                collection.UpdateStation(channel.ReferenceStation);
            }

            station.Selected = true;
            channel.ReferenceStation = station;

            station.DataItemsConfig["wer"] = message.Parameters[10];

            station.DataItemsConfig["health"] = message.Parameters[12];
            // Listeners are notified before the new station's data is written to the collection.
            FireChannel(channelIndex);
            collection.UpdateStation(station);
        }

        /// <summary>
        /// Handles the acknowledgment of a tune command: parameter 2 is frequency, 3 the mode flag
        /// and 4 the rate, and empty fields keep previous values. The ACK carries no station ID, so
        /// the reference station is found again from frequency and rate.
        /// </summary>
        private void DecodeGPMSK(StdNMEAMessage message)
        {
            StdChannel channel = channels[ActiveChannelIndex];

            if (message.Parameters[2].Length > 0)
                channel.Frequency = double.Parse(message.Parameters[2]);

            DecodeOperatingMode(message.Parameters[3]);

            if (message.Parameters[4].Length > 0)
                channel.TransmissionRate = int.Parse(message.Parameters[4]);

            channel.ReferenceStation = FindStation(channel);
            FireChannel(ActiveChannelIndex);
        }

        /// <summary>
        /// Maps the receiver's mode flag to a controller mode and fires the mode event only when
        /// the mode actually changes. Example: after a request for AUTODIST, an M flag gives
        /// AUTODIST; after a request for AUTOMATIC, an M flag is logged and treated as MANUAL.
        /// </summary>
        private void DecodeOperatingMode(string newMode)
        {
            string prev = operatingMode;

            if (newMode == "A")
                operatingMode = SBX4Mode.Automatic;
            else if (newMode == "M")
            {
                if (requestedMode == SBX4Mode.Automatic)
                {
                    Log("Security warning", "Controller bypassed and set from automatic to manual mode.", EventType.Information);
                    operatingMode = SBX4Mode.Manual;
                }
                else
                    operatingMode = requestedMode;
            }
            else
            {
                // Any other flag is handled by assigning AUTOMATIC through the OperatingMode
                // property instead of the field, and the method returns without firing the mode
                // event itself.
                OperatingMode = SBX4Mode.Automatic;
                Log("Security warning", "Controller bypassed and set to database mode. Restoring automatic", EventType.Information);
                return;
            }

            if (prev != operatingMode)
                FireOperatingMode();
        }
        #endregion
    }
}
