/*
 * Serves a local demodulator to remote clients over a telegram link. Incoming telegrams that pass
 * the filter are decoded into calls on the IDemodulatorConfig. Demodulator events (L-band messages
 * and channel deletions) and a periodic status report go back out as telegrams. The init response
 * must go first: until SendInitTelegram has run, status, L-band and channel-deleted telegrams are
 * dropped. Assigning TelegramDevice or Demodulator also passes it on to the module, direct-device
 * and watchdog stubs. The host must call Cycle repeatedly to drive status reports and the
 * direct-device stub.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.IO;

using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    public class DemodulatorStub
    {
        public const int OneID = 0x42;
        public const int TwoID = 0x55;

        /// <summary>
        /// Static, so it is shared by every instance; a status telegram goes out once more than
        /// this many milliseconds have passed since the last one was sent.
        /// </summary>
        public static int TelegramInterval = 5000; //In Milliseconds
        /// <summary>
        /// Holds the Timer.AgeMS reading at the last status telegram actually sent. It stays 0
        /// until init has gone out, because SendStatusTelegram returns before it updates this
        /// field.
        /// </summary>
        private double lastStatusTelegramSentTime = 0; // In milliseconds

        /// <summary>
        /// Gate for every outgoing telegram except the init response; it is set only at the end of
        /// SendInitTelegram and is never cleared in this class.
        /// </summary>
        private bool hasSentInit = false;

        private IDemodulatorConfig demodulator = null;
        private ModuleStub module = null;
        private DeviceDirectStub deviceDirect = null;
        private WatchDogStub watchDog = null;

        private TelegramDevice teleDevice = null;
        private TelegramFilter filter; // Use filter to accept more than one type of telegram.

        public DemodulatorStub()
        {
            filter = new TelegramFilter(DemodulatorStub.OneID, DemodulatorStub.TwoID);
            this.module = new ModuleStub();
            this.deviceDirect = new DeviceDirectStub();
            this.watchDog = new WatchDogStub();
            // The watchdog stub filters on OneID together with the RoCd message type, not on the
            // TwoID pair used by this stub.
            this.watchDog.SetFilter(OneID, (int)IXMETRA.Device.RemoteMessageType.RoCd);
            lastStatusTelegramSentTime = 0;
            hasSentInit = false;
        }

        /// <summary>
        /// Changes only this stub's filter; the watchdog stub keeps the filter set in the
        /// constructor.
        /// </summary>
        public void SetFilter(int oneID, int twoID) { filter.Set(oneID, twoID); }

        public void Cycle()
        {
            double now = IXMETRA.Timer.AgeMS;
            // Sends when the gap exceeds the interval or is negative, so a timer that restarts or
            // moves backwards does not stop reports. Example: last 1000 and now 6500 give 5500 >
            // 5000, so it sends; now 800 gives -200, so it also sends. Before init this condition
            // holds on every cycle, but SendStatusTelegram returns early.
            if (now - lastStatusTelegramSentTime > TelegramInterval || now - lastStatusTelegramSentTime < 0)
            {
                SendStatusTelegram();
            }
            deviceDirect.Cycle();
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set { SetTeleDevice(value); }
        }

        /// <summary>
        /// Moves the receive handler from the old device to the new one, so telegrams are not
        /// handled twice, then gives the same device to all three helper stubs. Assigning the
        /// current device again does nothing.
        /// </summary>
        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            if (teleDevice == _teleDevice) return;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived -= new TelegramHandler(this.HandleTelegramReceived);
            }
            teleDevice = _teleDevice;
            if (teleDevice != null)
            {
                teleDevice.TelegramReceived += new TelegramHandler(this.HandleTelegramReceived);
            }
            this.watchDog.TelegramDevice = teleDevice;
            this.module.TelegramDevice = teleDevice;
            this.deviceDirect.TelegramDevice = teleDevice;
        }

        private void HandleTelegramReceived(Telegram telegram)
        {
            // Telegrams are dropped when the filter rejects them and also when no demodulator is
            // attached, so requests that arrive before Demodulator is set are lost rather than
            // queued.
            if (!filter.Matches(telegram)) return;
            if (demodulator == null) return;
            try
            {
                // Head.three carries the request type; values not listed fall through the switch
                // and are ignored.
                switch ((RemoteDemodulatorMessageType)telegram.Head.three)
                {
                    case RemoteDemodulatorMessageType.InitRequest:
                        SendInitTelegram();
                        break;
                    case RemoteDemodulatorMessageType.RequestAccessInfo:
                        demodulator.RequestAccessInfo();
                        break;
                    case RemoteDemodulatorMessageType.RequestDemodInfo:
                        demodulator.RequestDemodInfo();
                        break;
                    case RemoteDemodulatorMessageType.RequestStatusInfo:
                        demodulator.RequestStatusInfo();
                        break;
                    case RemoteDemodulatorMessageType.StartStatusMonitor:
                        demodulator.StartStatusMonitor();
                        break;
                    case RemoteDemodulatorMessageType.StopStatusMonitor:
                        demodulator.StopStatusMonitor();
                        break;
                    case RemoteDemodulatorMessageType.StartChannelMonitorWithIndex:
                        this.HandleStartChannelWithIndexMonitor(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StartChannelMonitorWithChannel:
                        this.HandleStartChannelMonitorWithChannel(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StopChannelMonitors:
                        demodulator.StopChannelMonitors();
                        break;
                    case RemoteDemodulatorMessageType.ActiveChannelChanged:
                        this.HandleActiveChannelChanged(telegram);
                        break;
                    case RemoteDemodulatorMessageType.ChannelUpdated:
                        this.HandleChannelUpdatedTele(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StationUpdate:
                        this.HandleStationUpdate(telegram);
                        break;
                    case RemoteDemodulatorMessageType.StationUpdateWithStream:
                        this.HandleStationUpdateWithStream(telegram);
                        break;
                }
            }
            catch (Exception ex)//In case exceptions cause damage to GUI interface
            {
                Trace.WriteLine(GetType().ToString() + "Caught exception processiong '" + telegram.ToString() + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Decodes a station from the payload and passes it to the demodulator; if ReadFrom reports
        /// failure, the update is dropped without a reply.
        /// </summary>
        private void HandleStationUpdate(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdStation station = new StdStation();
            if (!station.ReadFrom(reader)) return;
            demodulator.UpdateStation(station);
        }

        /// <summary>
        /// The payload is the stream id string followed by the station, in that order.
        /// </summary>
        private void HandleStationUpdateWithStream(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            string streamID = reader.ReadString();
            StdStation station = new StdStation();
            if (!station.ReadFrom(reader)) return;
            demodulator.UpdateStationForStream(streamID, station);
        }

        /// <summary>
        /// A payload too short for an Int32 throws inside the try, and the active index stays
        /// unchanged.
        /// </summary>
        private void HandleActiveChannelChanged(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            try
            {
                int index = reader.ReadInt32();
                demodulator.ActiveChannelIndex = index;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Read failures here are caught as exceptions, and the request is then dropped without
        /// starting a monitor.
        /// </summary>
        private void HandleStartChannelMonitorWithChannel(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdChannel channel = new StdChannel();
            try
            {
                channel.ReadFrom(reader);
            }
            catch (Exception)
            {
                return;
            }
            demodulator.StartChannelMonitor(channel);
        }

        private void HandleStartChannelWithIndexMonitor(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            int index;
            try
            {
                index = reader.ReadInt32();
            }
            catch (Exception)
            {
                return;
            }
            demodulator.StartChannelMonitor(index);
        }

        /// <summary>
        /// Uses the same decode-then-forward pattern as HandleStationUpdate, but for a whole
        /// channel.
        /// </summary>
        private void HandleChannelUpdatedTele(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            StdChannel channel = new StdChannel();
            if (!channel.ReadFrom(reader)) return;
            demodulator.UpdateChannel(channel);
        }

        /// <summary>
        /// Computes the init payload size in advance for GetWriter and must mirror SendInitTelegram
        /// field for field. That means three bools at one byte each, the two codes, a count plus
        /// four bytes per RTCM type, two enum ints, two counted string lists, and then the channel
        /// section. Example: two RTCM message types add 4 + 2*4 = 12 bytes. Adding or reordering a
        /// written field without changing this sum makes the size wrong.
        /// </summary>
        private int InitTelegramBytesRequired
        {
            get
            {
                int bytesRequired = 0;
                bytesRequired += 1 + 1 + 1; // SignalLock, FrameSync, AccessEnabled
                bytesRequired += Flattenable.BytesRequired(demodulator.NewFormatCode);
                bytesRequired += Flattenable.BytesRequired(demodulator.ServiceCode);
                bytesRequired += 4; // Length of RTCM Map
                bytesRequired += 4 * demodulator.RTCMMessageTypes.Count; // Elements in RTCMMessage Map
                bytesRequired += 2 * 4; // GeoGating Mode, Status
                bytesRequired += 4; // The number of stream ids.
                foreach (string streamID in demodulator.StreamIDs)
                {
                    bytesRequired += Flattenable.BytesRequired(streamID);
                }
                bytesRequired += 4;// The number of user configurable beams.
                foreach (string beam in demodulator.UserConfigurableBeams)
                {
                    bytesRequired += Flattenable.BytesRequired(beam);
                }
                IChannelCollection demodChannels = this.demodulator;
                // Channel count and active index are counted even without a channel collection,
                // because the writer then writes 0 and -1.
                bytesRequired += 2 * 4;
                if (demodChannels != null)
                {
                    for (int i = 0; i < demodChannels.ChannelCount; i++)
                    {
                        IChannel channel = demodChannels.GetChannel(i);
                        // Only the active channel is sized with its stations; every other channel
                        // is sized as a copy with all stations removed, which matches what is
                        // written.
                        if (i == demodChannels.ActiveChannelIndex)
                        {
                            bytesRequired += channel.BytesRequired;
                        }
                        else
                        {
                            StdChannel stdChannel = new StdChannel(channel);
                            // Stations are copied into a list first, so removing them does not
                            // change the sequence being enumerated.
                            List<IStation> stations = new List<IStation>(stdChannel.AllStations);
                            foreach (IStation station in stations)
                            {
                                stdChannel.RemoveStation(station);
                            }
                            bytesRequired += stdChannel.BytesRequired;
                        }
                    }
                }
                return bytesRequired;
            }
        }

        private void SendInitTelegram()
        {
            if (teleDevice == null) return;
            if (demodulator == null) return;
            Telegram teleStatus = filter.Create((int)RemoteDemodulatorMessageType.InitResponse);
            // The writer is sized from InitTelegramBytesRequired, so the writes below must keep
            // the same order and count as that property.
            BinaryWriter stream = teleStatus.GetWriter(InitTelegramBytesRequired);
            // The order here is SignalLock, FrameSync, AccessEnabled; the status telegram writes
            // the same three flags in reverse order.
            stream.Write(demodulator.SignalLock);
            stream.Write(demodulator.FrameSync);
            stream.Write(demodulator.AccessEnabled);
            stream.Write(demodulator.NewFormatCode);
            stream.Write(demodulator.ServiceCode);
            stream.Write(demodulator.RTCMMessageTypes.Count);
            foreach (int messageType in demodulator.RTCMMessageTypes)
            {
                stream.Write(messageType);
            }
            stream.Write((int)demodulator.GeoGatingMode);
            stream.Write((int)demodulator.GeoGatingStatus);

            // Times the stream, beam and channel section; if it takes more than 10 ms, the time is
            // written to debug output.
            Stopwatch watch1 = Stopwatch.StartNew();
            stream.Write(demodulator.StreamIDs.Count);
            foreach (string streamID in demodulator.StreamIDs)
            {
                stream.Write(streamID);
            }
            stream.Write(demodulator.UserConfigurableBeams.Count);
            foreach (string beam in demodulator.UserConfigurableBeams)
            {
                stream.Write(beam);
            }
            IChannelCollection demodChannels = this.demodulator;
            if (demodChannels != null)
            {
                int channelCount = demodChannels.ChannelCount;
                stream.Write(channelCount);
                stream.Write(demodChannels.ActiveChannelIndex);

                Stopwatch stopwatch = Stopwatch.StartNew();

                for (int i = 0; i < channelCount; i++)
                {
                    IChannel channel = demodChannels.GetChannel(i);
                    int elapsedMS = stopwatch.Elapsed.Milliseconds;
                    stopwatch.Reset();
                    // The active channel is written in full and every other channel as a
                    // station-free copy, so only the active channel's stations are included.
                    if (i == demodChannels.ActiveChannelIndex)
                    {
                        channel.WriteTo(stream);
                    }
                    else
                    {
                        StdChannel stdChannel = new StdChannel(channel);
                        List<IStation> stations = new List<IStation>(stdChannel.AllStations);
                        foreach (IStation station in stations)
                        {
                            stdChannel.RemoveStation(station);
                        }
                        stdChannel.WriteTo(stream);
                    }
                    elapsedMS = stopwatch.Elapsed.Milliseconds;
                }
                int totalTime = watch1.Elapsed.Milliseconds;
                if (totalTime > 10)
                    Debug.WriteLine("Time to write telegram is " + totalTime + " ms");
            }
            else
            {
                // Marks an empty channel list with count 0 and active index -1.
                stream.Write(0);
                stream.Write(-1);
            }
            teleDevice.SendTelegram(teleStatus);
            // From here on, status, L-band and channel-deleted telegrams may be sent.
            hasSentInit = true;
            // Monitoring of channel 0 starts now, and the timer calls StopChannelMonitor after 10
            // seconds to stop the channel monitors again.
            this.demodulator.StartChannelMonitor(0); //Make sure the active channel data are sent to client.
            IXMETRA.Timer.Current.SetToFireAfter(new EventHandler(StopChannelMonitor), TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Timer callback scheduled by SendInitTelegram; it makes the same StopChannelMonitors call
        /// as the client's StopChannelMonitors request.
        /// </summary>
        private void StopChannelMonitor(object sender, EventArgs args)
        {
            this.demodulator.StopChannelMonitors();
        }

        private void SendStatusTelegram()
        {//Periodically sends the status of the demodulator to remote clients.
            if (!hasSentInit) return;
            if (teleDevice == null) return;
            if (demodulator == null) return;
            // The payload is AccessEnabled, FrameSync and SignalLock, then the active channel's
            // SNR as a double, or -1.0 when there is no active channel.
            Telegram teleStatus = filter.Create((int)RemoteDemodulatorMessageType.StatusUpdate);
            OrderedBinaryWriter writer = teleStatus.Writer;
            writer.Write(demodulator.AccessEnabled);
            writer.Write(demodulator.FrameSync);
            writer.Write(demodulator.SignalLock);
            if (demodulator.ActiveChannel != null)
            {
                writer.Write((double)demodulator.ActiveChannel.SNRatio);
            }
            else
            {
                writer.Write((double)(-1.0));
            }
            teleDevice.SendTelegram(teleStatus);
            // The timestamp is taken after sending, so Cycle measures the interval from this send.
            lastStatusTelegramSentTime = IXMETRA.Timer.AgeMS;
        }

        /// <summary>
        /// Forwards the deleted channel id to clients; unlike the status telegram, it does not need
        /// a demodulator.
        /// </summary>
        private void SendChannelDeletedTelegram(string channelID)
        {
            if (!hasSentInit) return;
            if (teleDevice == null) return;
            Telegram teleStatus = filter.Create((int)RemoteDemodulatorMessageType.ChannelDeleted);
            OrderedBinaryWriter writer = teleStatus.Writer;
            writer.Write(channelID);
            teleDevice.SendTelegram(teleStatus);
        }

        public IDemodulatorConfig Demodulator
        {
            get { return demodulator; }
            set { SetDemodulator(value); }
        }

        /// <summary>
        /// Unhooks the event handlers from the previous demodulator before hooking them to the new
        /// one, so events are not reported twice. Setting null detaches the handlers and returns
        /// before the helper stubs are reassigned.
        /// </summary>
        private void SetDemodulator(IDemodulatorConfig _demodulator)
        {
            if (demodulator == _demodulator) return;
            if (demodulator != null)
            {
                demodulator.LBandMessageReceived -= new LBandMessageHandler(HandleLBandMessageReceived);
                demodulator.ChannelDeleted -= new ChannelDeletedHandler(HandleChannelDeleted);
            }
            demodulator = _demodulator;
            if (demodulator == null) return;
            demodulator.LBandMessageReceived += new LBandMessageHandler(HandleLBandMessageReceived);
            demodulator.ChannelDeleted += new ChannelDeletedHandler(HandleChannelDeleted);
            // The demodulator itself serves as the module and as the direct device; the watchdog
            // stub gets its WatchDog property.
            this.module.Module = demodulator;
            this.deviceDirect.Device = demodulator;
            this.watchDog.WatchDog = demodulator.WatchDog;
        }

        private void HandleLBandMessageReceived(object sender, ILBandMessage message)
        {
            if (!hasSentInit) return;
            if (teleDevice == null) return;
            try
            {
                // Each message is tested against the interfaces in the order of the else-if chain
                // below, and only the first match is sent. A message that implements both
                // ILBandAccess and ILBandStatus therefore goes out as Access. A message that
                // matches none of them is dropped.
                ILBandAccess access = message as ILBandAccess;
                ILBandBeamInfo beamInfo = message as ILBandBeamInfo;
                ILBandBeamTable beamTable = message as ILBandBeamTable;
                ILBandCurrentChannel currentChannel = message as ILBandCurrentChannel;
                ILBandDemodInfo demodInfo = message as ILBandDemodInfo;
                ILBandStationAccess stationAccess = message as ILBandStationAccess;
                ILBandStationList stationList = message as ILBandStationList;
                ILBandStatus status = message as ILBandStatus;
                if (access != null)
                {
                    SendLBandMessageTelegram(new RemoteAccess(access), RemoteLBandMessageType.Access);
                }
                else if (beamInfo != null)
                {
                    SendLBandMessageTelegram(new RemoteBeamInfo(beamInfo), RemoteLBandMessageType.BeamInfo);
                }
                else if (beamTable != null)
                {
                    SendLBandMessageTelegram(new RemoteBeamTable(beamTable), RemoteLBandMessageType.BeamTable);
                }
                else if (currentChannel != null)
                {
                    SendLBandMessageTelegram(new RemoteCurrentChannel(currentChannel), RemoteLBandMessageType.CurrentChannel);
                }
                else if (demodInfo != null)
                {
                    SendLBandMessageTelegram(new RemoteDemodInfo(demodInfo), RemoteLBandMessageType.DemodInfo);
                }
                else if (stationAccess != null)
                {
                    SendLBandMessageTelegram(new RemoteStationAccess(stationAccess), RemoteLBandMessageType.StationAccess);
                }
                else if (stationList != null)
                {
                    SendLBandMessageTelegram(new RemoteStationList(stationList), RemoteLBandMessageType.StationList);
                }
                else if (status != null)
                {
                    SendLBandMessageTelegram(new RemoteStatusInfo(status), RemoteLBandMessageType.StatusInfo);
                }
            }
            catch (Exception)//Just in case.
            {
            }
        }

        /// <summary>
        /// The payload is the L-band subtype as an int followed by the wrapped message body; the
        /// caller has already checked teleDevice.
        /// </summary>
        private void SendLBandMessageTelegram(RemoteLBandMessage message, RemoteLBandMessageType typeID)
        {
            try
            {
                Telegram tele = filter.Create((int)RemoteDemodulatorMessageType.LBandMessage);
                OrderedBinaryWriter writer = tele.Writer;
                writer.Write((int)typeID);
                message.WriteTo(writer);
                teleDevice.SendTelegram(tele);
            }
            catch (Exception)
            {//just in case.
            }
        }

        /// <summary>
        /// Event handler for demodulator channel deletions; all gating happens in
        /// SendChannelDeletedTelegram.
        /// </summary>
        private void HandleChannelDeleted(string channelID)
        {
            SendChannelDeletedTelegram(channelID);
        }
    }
}
