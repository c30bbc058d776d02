using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Tools;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    // IXMETRA.Timer.Register keeps a plain dictionary: tests that register a timer run one at a time.
    [Collection("IXMETRA.Timer")]
    public class CommissionerTests
    {
        // Runs an NMEA commissioning script, loaded from its XML as the menu program loads it, against
        // a receiver on the other end of a 127.0.0.1 connection that acknowledges what it is sent
        // (all but the commands named in `silent`). Returns the progress reports and the lines the
        // receiver got.
        static List<bool> Run(string xml, string silent, List<string> received)
        {
            var timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            var ends = Link.Pair(timer);
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, xml);
                // The device side as the receiver drivers join it: a client socket, its bytes parsed
                // into NMEA messages.
                var device = new SimpleDeviceDirect { Device = ends[1], Parser = new StdStreamParser() };
                device.ExternalMessage += device.OnMessageToSend;

                var line = new StringBuilder();
                ends[0].OnBytes += bytes =>
                {
                    foreach (byte b in bytes.Data)
                    {
                        if (b != '\n') { if (b != '\r') line.Append((char)b); continue; }
                        string cmd = line.ToString();
                        line.Length = 0;
                        received.Add(cmd);
                        if (silent == null || !cmd.Contains(silent))
                        {
                            var reply = new Bytes();
                            reply.Add(cmd + ",ACK\r\n");
                            ends[0].SendBytes(reply);
                        }
                    }
                };

                var progress = new List<bool>();
                bool complete = false;
                var commissioner = new Commissioner(device, "MF Device");
                commissioner.ScriptProgress += (sender, message, ok) => progress.Add(ok);
                commissioner.CommissioningComplete += (s, e) => complete = true;
                commissioner.StartScript(new NMEACommissioningScript().LoadFromXML(path));
                Assert.True(Link.Pump(timer, () => complete));
                return progress;
            }
            finally
            {
                File.Delete(path);
                foreach (var end in ends) end.Close();
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }

        [Fact]
        public void ScriptRunsAgainstAnsweringReceiver()
        {
            var received = new List<string>();
            var progress = Run("<script timeout=\"2000\">" +
                "<command><message>$PCSI,1,1</message><response>PCSI,1,1,ACK</response></command>" +
                "<command><message>$GPMSK,300.0,A,200,A,0</message><response>GPMSK.*ACK</response></command>" +
                "</script>", null, received);

            Assert.Equal(new[] { "$PCSI,1,1", "$GPMSK,300.0,A,200,A,0" }, received);
            Assert.Equal(new[] { true, true }, progress);
        }

        [Fact]
        public void UnansweredFatalCommandStopsScript()
        {
            var received = new List<string>();
            var progress = Run("<script timeout=\"300\">" +
                "<command fail=\"true\"><message>$PCSI,3</message><response>PCSI,3,ACK</response></command>" +
                "<command><message>$PCSI,1,1</message></command>" +
                "</script>", "PCSI,3", received);

            Assert.DoesNotContain("$PCSI,1,1", received);
            Assert.Equal(new[] { false }, progress);
        }
    }
}
