using System;
using Lorlerix.Mmi.BaseClasses;
using Xunit;

namespace Lorlerix.Tests.Mmi
{
    [Collection("Mmi")]
    public class CommandTests
    {
        /// <summary>
        /// A setting sent to a device that reports its value back, in the way the program's
        /// commands (SBAS mode, PPS, ...) watch theirs.
        /// </summary>
        class SettingCommand : Command
        {
            public static string DeviceValue;
            readonly string wanted;

            public SettingCommand(IXMETRA.Timer timer, string wanted)
                : base(500, timer)
            {
                this.wanted = wanted;
            }

            public void DeviceReported()
            {
                CheckState();
            }

            protected override void CheckState()
            {
                if (DeviceValue == wanted)
                {
                    SetState(CommandState.Success);
                    OnComplete();
                }
            }
        }

        [Fact]
        public void CommandSucceedsWhenTheDeviceReportsAndFailsWhenItTimesOut()
        {
            var outcome = (string[])MmiDomain.Start(false).Run(RunCommands);
            Assert.Equal(new[]
            {
                "Waiting, 0",    // started, nothing reported yet
                "Success, 1",    // the device reported the value: completed once
                "Success, 1",    // its time-out no longer fires
                "Waiting, 0",    // a second command the device never confirms
                "Waiting, 0",    // still waiting just before the time-out
                "Fail, 1",       // failed and completed when the time-out ran out
            }, outcome);
        }

        static object RunCommands()
        {
            var timer = new IXMETRA.Timer();
            var outcome = new string[6];
            int completed = 0;

            SettingCommand.DeviceValue = "Off";
            var command = new SettingCommand(timer, "On");
            command.Completed += (s, e) => completed++;
            command.Start();
            timer.Cycle();
            outcome[0] = command.State + ", " + completed;
            SettingCommand.DeviceValue = "On";
            command.DeviceReported();
            outcome[1] = command.State + ", " + completed;
            MmiDomain.Here.PassTime(Command.TimeOut + TimeSpan.FromSeconds(1));
            timer.Cycle();
            outcome[2] = command.State + ", " + completed;

            completed = 0;
            var neverConfirmed = new SettingCommand(timer, "Off");
            neverConfirmed.Completed += (s, e) => completed++;
            neverConfirmed.Start();
            timer.Cycle();
            outcome[3] = neverConfirmed.State + ", " + completed;
            MmiDomain.Here.PassTime(Command.TimeOut - TimeSpan.FromSeconds(1));
            timer.Cycle();
            outcome[4] = neverConfirmed.State + ", " + completed;
            MmiDomain.Here.PassTime(TimeSpan.FromSeconds(2));
            timer.Cycle();
            outcome[5] = neverConfirmed.State + ", " + completed;
            return outcome;
        }
    }
}
