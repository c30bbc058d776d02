using System;
using System.Threading;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.SeptentrioLBR1;
using Lorlerix.Tests.ApiTests;
using Xunit;

namespace Lorlerix.Tests.Devices
{
    // IXMETRA.Timer keeps its per-thread timers in one static table: tests that register one run one at a time.
    [Collection("IXMETRA.Timer")]
    public class LBandTests
    {
        class LBandSettings : ILBandSettings, ILoggingSettings
        {
            public int ControlNmr { get { return 1; } }
            public string ControlHost { get { return "127.0.0.1"; } }
            public string ControlPort { get; set; }
            public string ControlLogging { get { return "false"; } }
            public string ControlType { get { return "SEPTENTRIO"; } }
            public double LBandErrorAge { get { return 90; } }
            public double LBandWarningAge { get { return 60; } }
            public string LBR1Port { get { return "ser1"; } }
            public string LoggingPath { get { return System.IO.Path.GetTempPath(); } }
            public double ReserveDiskSpaceGB { get { return 0; } }
            public int WriteEverySeconds { get { return 10; } }
        }

        // In a domain of its own: the L-band industry is one per process and calls back every
        // controller made in it, as the menu program's tests make one too.
        static void InOwnDomain(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("LBand", null, AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(test); }
            finally { AppDomain.Unload(domain); }
        }

        // The driver as the menu program's L-band driver sets it up, on a stand-in demodulator
        // started with these arguments, cycled by a timer of this thread.
        static void WithDriver(Action<IXMETRA.Timer, SeptentrioLBR1, StandIn> test, params string[] standInArgs)
        {
            var timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            try
            {
                using (var demod = new StandIn("lband/lband.py", standInArgs))
                {
                    StdLBandController.Industry.Add(new Factory());
                    var settings = new LBandSettings { ControlPort = demod.Port.ToString() };
                    var lbr1 = new SeptentrioLBR1(102, settings, settings, 0);
                    lbr1.InitStandalone();
                    timer.AddCycle((s, e) => lbr1.Cycle());
                    test(timer, lbr1, demod);
                }
            }
            finally
            {
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }

        static void ChooseBeam(SeptentrioLBR1 lbr1, string id)
        {
            for (int i = 0; i < lbr1.ChannelCount; i++)
                if (lbr1.GetChannel(i).ChannelID == id) lbr1.ActiveChannel = lbr1.GetChannel(i);
        }

        [Fact]
        public void DriverReadsIdentificationBeamsAndStatusAndSelectsBeam()
        {
            InOwnDomain(() => WithDriver((timer, lbr1, demod) =>
            {
                Assert.True(StandIn.Pump(timer, () => lbr1.SerialNumber == "3099" && lbr1.ChannelCount >= 4
                                                      && lbr1.ActiveChannel != null && lbr1.FrameSync && lbr1.SignalLock));
                Assert.Equal("1.3.0", lbr1.FirmwareVersion);
                Assert.Equal("98W", lbr1.ActiveChannel.ChannelID);

                ChooseBeam(lbr1, "IOR");
                Assert.True(StandIn.Pump(timer, () => lbr1.ActiveChannel != null && lbr1.ActiveChannel.ChannelID == "IOR"));
            }, "--serial", "3099", "--heard", "98W,IOR"));
        }

        [Fact]
        public void StatusMonitorReadsLockGoodAndLostLockError()
        {
            InOwnDomain(() => WithDriver((timer, lbr1, demod) =>
            {
                // As Home starts it on the L-band's first message.
                var monitor = new LBandStatusMonitor();
                monitor.StartAll(lbr1, new StdConnectivity("127.0.0.1", demod.Port, Link.FreePort(), Link.FreePort()));
                Assert.True(StandIn.Pump(timer, () => lbr1.ChannelCount >= 4 && lbr1.FrameSync && lbr1.SignalLock));
                Assert.Equal(ErrorLevelMode.Good, monitor.FrameSyncMonitor.ErrorLevel);
                Assert.Equal(ErrorLevelMode.Good, monitor.SignalLockMonitor.ErrorLevel);

                // A beam the demodulator does not hear: lock lost.
                ChooseBeam(lbr1, "AORE");
                Assert.True(StandIn.Pump(timer, () => !lbr1.FrameSync));
                Assert.Equal(ErrorLevelMode.Error, monitor.FrameSyncMonitor.ErrorLevel);
                Assert.Equal(ErrorLevelMode.Error, monitor.SignalLockMonitor.ErrorLevel);
                monitor.Stop();
            }, "--heard", "98W"));
        }
    }
}
