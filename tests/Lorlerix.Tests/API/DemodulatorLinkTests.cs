/*
 * Tests that a demodulator stub on one end of a Link pair and a proxy on the other mirror each
 * other through their cycles on a shared IXMETRA.Timer. Fake demodulators stand in for the L-band
 * card and expose fixed status, beams and message events. Each test pumps the timer until a
 * condition on the proxy holds, then checks what crossed the link: status values, a client
 * request, beam table and beam info changes, channel deletion, and a signal lock status with the
 * active beam's SNR.
 */
using System.Collections.Generic;
using System.Threading;
using IXMETRA.IO;
using IChannel = Lorlerix.API.CorrectionDevice.IChannel;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    /// <summary>
    /// Shares its collection name with CommissionerTests, so xUnit never runs two timer-registering
    /// tests in parallel.
    /// </summary>
    [Collection("IXMETRA.Timer")]
    public class DemodulatorLinkTests
    {
        // An L-band demodulator as the menu program's L-band driver hands it to its stub, with no
        // channels.
        class Demod : ModuleInformation, IDemodulatorConfig
        {
            /// <summary>
            /// Settable so a test can choose the lock state the stub reports first.
            /// </summary>
            public bool SignalLock { get; set; }
            public bool FrameSync { get; set; }
            /// <summary>
            /// Counts RequestStatusInfo calls, which shows that a request made on the proxy reached
            /// the demodulator.
            /// </summary>
            public int StatusRequests;
            public bool AccessEnabled { get { return true; } }
            public string NewFormatCode { get { return "NF"; } }
            public string ServiceCode { get { return "SC"; } }
            /// <summary>
            /// These values are read back from the proxy to show the list crossed the link intact.
            /// </summary>
            public List<int> RTCMMessageTypes { get; } = new List<int> { 1, 3 };
            public GeoGatingMode GeoGatingMode { get { return GeoGatingMode.Disabled; } }
            public GeoGatingStatus GeoGatingStatus { get { return GeoGatingStatus.Good; } }
            public ICollection<string> UserConfigurableBeams { get; } = new List<string>();
            public ICollection<string> StreamIDs { get; } = new List<string> { "Primary" };
            public int ChannelCount { get { return 0; } }
            /// <summary>
            /// No channel is active, which matches a ChannelCount of zero.
            /// </summary>
            public int ActiveChannelIndex { get; set; } = -1;
            public IChannel ActiveChannel { get; set; }
            public string OperatingMode { get; set; } = "Normal";
            public IWatchDog WatchDog { get; } = new WatchDogBase(true);
            public void RequestStatusInfo() { StatusRequests++; }
            /// <summary>
            /// Raising SignalLockChanged is what makes a stub react to the change; a test calls
            /// this instead of setting SignalLock directly.
            /// </summary>
            public void ReportSignalLock(bool on) { SignalLock = on; SignalLockChanged?.Invoke(); }
            public void RequestDemodInfo() { }
            public void RequestAccessInfo() { }
            public void StartStatusMonitor() { }
            public void StopStatusMonitor() { }
            public IChannel GetChannel(int channelIndex) { return null; }
            public void StartChannelMonitor(int channelIndex) { }
            public void StartChannelMonitor(IChannel channel) { }
            public void StopChannelMonitors() { }
            public void UpdateChannel(IChannel channel) { }
            public IStation GetStation(string uid) { return null; }
            public void UpdateStation(IStation station) { }
            public void UpdateStationForStream(string streamID, IStation station) { }
            public void SendMessage(IMessage message) { }
            /// <summary>
            /// Of these events only SignalLockChanged is raised by this class.
            /// </summary>
            public event DataUpdateHandler SignalLockChanged, FrameSyncChanged, AccessEnabledChanged, NewFormatCodeChanged,
                RTCMMessageTypesChanged, ServiceCodeChanged, GeoGatingModeChanged, GeoGatingStatusChanged, HardwareInfoChanged,
                ActiveChannelChanged, OperatingModeChanged;
            public event LBandMessageHandler LBandMessageReceived;
            public event IndexedDataUpdateHandler ChannelChanged;
            public event ChannelDeletedHandler ChannelDeleted;
            public event KeyedDataUpdateHandler<string> StationChanged;
            public event MessageHandler MessageReceived, MessageSent;
        }

        [Fact]
        public void StatusAndRequestsCrossTheLink()
        {
            var timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            var ends = Link.Pair(timer);
            // The static interval is saved here and restored in finally, so other tests keep the
            // original value even if an assertion fails; 50 lets the periodic status arrive within
            // a pump.
            int interval = DemodulatorStub.TelegramInterval;
            DemodulatorStub.TelegramInterval = 50;
            try
            {
                var demod = new Demod { SignalLock = true };
                var stub = new DemodulatorStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, Demodulator = demod };
                // stub.Cycle takes no arguments, so it is wrapped in a handler lambda, while
                // proxy.Cycle already fits the cycle handler signature.
                timer.AddCycle((s, e) => stub.Cycle());
                var proxy = new DemodulatorProxy { TelegramDevice = new TelegramDevice { Device = ends[1] } };
                timer.AddCycle(proxy.Cycle);

                // IsInitialised becomes true once the proxy has received the demodulator's initial
                // state, so the checks below read values that crossed the link.
                Assert.True(Link.Pump(timer, () => proxy.IsInitialised));
                Assert.True(proxy.SignalLock);
                Assert.False(proxy.FrameSync);
                Assert.Equal("SC", proxy.ServiceCode);
                Assert.Equal(new[] { 1, 3 }, proxy.RTCMMessageTypes);

                // Demodulator to client: the periodic status; client to demodulator: a request.
                demod.FrameSync = true;
                proxy.RequestStatusInfo();
                // Both conditions must hold in one pump: FrameSync arrives with the next periodic
                // status, and the request must reach the demodulator exactly once.
                Assert.True(Link.Pump(timer, () => proxy.FrameSync && demod.StatusRequests == 1));
            }
            finally
            {
                DemodulatorStub.TelegramInterval = interval;
                foreach (var end in ends) end.Close();
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }

        // The demodulator above with beams A, B, C, the last one active, that reports a beam table.
        class BeamDemod : Demod, IDemodulatorConfig
        {
            /// <summary>
            /// BeamDemod hides Demod's channel members with new and lists IDemodulatorConfig again,
            /// so calls made through the interface reach these members rather than Demod's.
            /// </summary>
            public List<IChannel> Beams = new List<IChannel> { new StdChannel("A"), new StdChannel("B"), new StdChannel("C") };
            public new int ChannelCount { get { return Beams.Count; } }
            /// <summary>
            /// Index 2 makes beam C the active one.
            /// </summary>
            public new int ActiveChannelIndex { get; set; } = 2;
            public new IChannel ActiveChannel { get { return Beams[ActiveChannelIndex]; } set { } }
            public new IChannel GetChannel(int channelIndex) { return Beams[channelIndex]; }
            /// <summary>
            /// Report raises this event without a null check, so it needs a subscriber, such as the
            /// stub, before it is called.
            /// </summary>
            public new event LBandMessageHandler LBandMessageReceived;
            public void Report(ILBandMessage message) { LBandMessageReceived(this, message); }
        }

        class Table : StdMessage, ILBandBeamTable
        {
            public List<BeamTableEntry> BeamTable { get; } = new List<BeamTableEntry>();
            /// <summary>
            /// Matches entries by ChannelId, not by Name.
            /// </summary>
            public bool BeamExists(string id) { return BeamTable.Exists(e => e.ChannelId == id); }
        }

        [Fact]
        public void ActiveBeamStaysWhenBeamTableDropsAnEarlierBeam()
        {
            Link.Run((timer, ends) =>
            {
                var demod = new BeamDemod();
                var stub = new DemodulatorStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, Demodulator = demod };
                timer.AddCycle((s, e) => stub.Cycle());
                var proxy = new DemodulatorProxy { TelegramDevice = new TelegramDevice { Device = ends[1] } };
                timer.AddCycle(proxy.Cycle);
                // Waits for all three beams as well as initialisation, since the channels may
                // arrive after the first state.
                Assert.True(Link.Pump(timer, () => proxy.IsInitialised && proxy.ChannelCount == 3));
                Assert.Equal("C", proxy.ActiveChannel.ChannelID);

                // Beam A leaves the demodulator's table: C is still the active beam.
                var table = new Table();
                // The table lists B and C only, so C moves from position 2 to position 1;
                // following index 2 would point past the end of the two-beam list.
                table.BeamTable.Add(new BeamTableEntry { ChannelId = "B", Name = "B", Enabled = true });
                table.BeamTable.Add(new BeamTableEntry { ChannelId = "C", Name = "C", Enabled = true });
                demod.Report(table);
                Assert.True(Link.Pump(timer, () => proxy.ChannelCount == 2));
                Assert.NotNull(proxy.ActiveChannel);
                Assert.Equal("C", proxy.ActiveChannel.ChannelID);
            });
        }

        class BeamInfo : StdMessage, ILBandBeamInfo
        {
            /// <summary>
            /// The stamp goes to StdMessage; default(DateTime) gives the unset stamp the next test
            /// needs.
            /// </summary>
            public BeamInfo(System.DateTime stamp) : base("Beam", new Bytes(), stamp) { }
            public string Index { get; set; }
            public string Name { get; set; }
            public byte RegionID { get; set; }
            public int Frequency { get; set; }
            public int DataRate { get; set; }
            public bool Enabled { get; set; }
        }

        [Fact]
        public void BeamInfoThatCannotBeWrittenIsNotSentCutShort()
        {
            Link.Run((timer, ends) =>
            {
                var demod = new BeamDemod();
                var stub = new DemodulatorStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, Demodulator = demod };
                timer.AddCycle((s, e) => stub.Cycle());
                var proxy = new DemodulatorProxy { TelegramDevice = new TelegramDevice { Device = ends[1] } };
                timer.AddCycle(proxy.Cycle);
                Assert.True(Link.Pump(timer, () => proxy.IsInitialised && proxy.ChannelCount == 3));

                // Beam X with its time stamp unset (it cannot be written), then beam D: only D
                // becomes a fourth channel.
                demod.Report(new BeamInfo(default(System.DateTime)) { Index = "X", Name = "X", Enabled = true });
                demod.Report(new BeamInfo(System.DateTime.Now) { Index = "D", Name = "D", Enabled = true });
                // If X had been added, position 3 would hold X and D would be fifth, so D at
                // position 3 shows X was dropped and not sent in part.
                Assert.True(Link.Pump(timer, () => proxy.ChannelCount == 4 && proxy.GetChannel(3).ChannelID == "D"));
            });
        }

        [Fact]
        public void ChannelMarkedForDeletionLeavesTheCorrectionDeviceProxy()
        {
            Link.Run((timer, ends) =>
            {
                // A BeamDemod acts as the correction device here, so this stub starts with the
                // same three beams.
                var stub = new CorrectionDeviceStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, CorrectionDevice = new BeamDemod() };
                timer.AddCycle((s, e) => stub.Cycle());
                var proxy = new CorrectionDeviceProxy { TelegramDevice = new TelegramDevice { Device = ends[1] } };
                timer.AddCycle(proxy.Cycle);
                // ActiveChannel may arrive after the channels, so both are awaited before
                // GetChannel is used.
                Assert.True(Link.Pump(timer, () => proxy.ChannelCount == 3 && proxy.ActiveChannel != null));

                // Channel B, as the remote driver's DeleteBeam marks it.
                var delete = new StdChannel(proxy.GetChannel(1));
                delete.ChannelExtrasConfig["channeldelete"] = "true";
                proxy.UpdateChannel(delete);
                // No pump comes before these checks: the proxy removes the channel on its own side
                // as soon as UpdateChannel returns, and A and C close up around the gap.
                Assert.Equal(2, proxy.ChannelCount);
                Assert.Equal("A", proxy.GetChannel(0).ChannelID);
                Assert.Equal("C", proxy.GetChannel(1).ChannelID);
            });
        }

        [Fact]
        public void SignalLockChangeSendsTheStatusToTheCorrectionDeviceProxy()
        {
            Link.Run((timer, ends) =>
            {
                var demod = new BeamDemod();
                var stub = new CorrectionDeviceStub { TelegramDevice = new TelegramDevice { Device = ends[0] }, CorrectionDevice = demod };
                timer.AddCycle((s, e) => stub.Cycle());
                var proxy = new CorrectionDeviceProxy { TelegramDevice = new TelegramDevice { Device = ends[1] } };
                timer.AddCycle(proxy.Cycle);
                Assert.True(Link.Pump(timer, () => proxy.ChannelCount == 3 && proxy.ActiveChannel != null));

                // The active beam's SNR, sent with the status when the demodulator gains lock.
                ((StdChannel)demod.ActiveChannel).SNRatio = 12.5;
                demod.ReportSignalLock(true);
                // The proxy's active channel shows 12.5 only after the status sent on the lock
                // change has crossed the link.
                Assert.True(Link.Pump(timer, () => proxy.ActiveChannel.SNRatio == 12.5));
            });
        }
    }
}
