using System;
using System.Threading;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.HemisphereSBX4;
using Xunit;

namespace Lorlerix.Tests.Devices
{
    // IXMETRA.Timer keeps its per-thread timers in one static table: tests that register one run one at a time.
    [Collection("IXMETRA.Timer")]
    public class BeaconTests
    {
        [Fact]
        public void DriverReadsStatusAndTunesChannel()
        {
            var timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            try
            {
                using (var beacon = new StandIn("mf-beacon/mf_beacon.py", "--stations", "313.0:200:0461,287.5:100:0440",
                                                "--serial", "SB4242"))
                {
                    // As the menu program's beacon proxy sets it up.
                    var controller = new HemisphereSBX4(0);
                    controller.WatchdogHeartbeat = TimeSpan.FromSeconds(1);
                    bool initialised = false;
                    controller.Initialised += (s, e) => initialised = true;
                    controller.StartController(new StdConnectivity("127.0.0.1", beacon.Port));
                    timer.AddCycle((s, e) => controller.Cycle());

                    Assert.True(StandIn.Pump(timer, () => controller.SerialNumber == "SB4242"
                                                          && controller.ActiveChannel.Frequency == 313.0));
                    Assert.Equal(SBX4Mode.Automatic, controller.OperatingMode);
                    Assert.Equal(200, controller.ActiveChannel.TransmissionRate);

                    controller.OperatingMode = SBX4Mode.Manual;
                    Assert.True(StandIn.Pump(timer, () => controller.OperatingMode == SBX4Mode.Manual));

                    var tune = new StdChannel(controller.ActiveChannel) { Frequency = 287.5, TransmissionRate = 100 };
                    controller.UpdateChannel(tune);
                    Assert.True(StandIn.Pump(timer, () => controller.ActiveChannel.Frequency == 287.5
                                                          && controller.ActiveChannel.TransmissionRate == 100));
                    Assert.Equal(SBX4Mode.Manual, controller.OperatingMode);
                    Assert.True(StandIn.Pump(timer, () => initialised));
                }
            }
            finally
            {
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }
    }
}
