/*
 * Runs Router.exe end to end through RouterHarness. Each test creates the socat ptys for the COM
 * ports it uses, starts the router, connects to its TCP or control ports and checks by text what
 * reaches each side. Port numbers come from the harness's config, except for the fixed 29016 that
 * one test routes from. Bytes that should arrive are awaited with WaitFor's 15 s limit; bytes that
 * should not arrive are checked with an exact Received after a short wait.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Router.exe as a process (RouterHarness). One class, so its tests, which share the router's
    /// config file, run one after another.
    /// </summary>
    public class RouterTests
    {
        [Fact]
        public void TcpPortDataReachesItsComPortAndBack()
        {
            using (var h = new RouterHarness())
            {
                var com7 = h.Pty(7);
                h.Start();
                // GetOutputStreamInfo,COM7 reports COM7 as LBAND CONFIG on this socket, so the
                // config port and COM7 are the pair under test.
                var config = h.Connect(h.Config.LBand.Config.Port);

                // The full line with its "\r\n" is matched, showing the bytes pass through
                // unchanged.
                config.Write("exeResetReceiver,Hard,None\r\n");
                Assert.True(com7.WaitFor("exeResetReceiver,Hard,None\r\n"));

                com7.Write("SER1>");
                Assert.True(config.WaitFor("SER1>"));
            }
        }

        [Fact]
        public void UniDirectionalBridgeCopiesInputToOutputOnly()
        {
            using (var h = new RouterHarness())
            {
                var com9 = h.Pty(9);
                var com3 = h.Pty(3);
                h.Start();
                var data1 = h.Connect(h.Config.LBand.Data1.Port);
                var ext = h.Connect(h.Config.ExtCom.ExternalComs[0].Port);
                // Both sockets' clients are registered and both com ports open.
                data1.Write("a");
                ext.Write("b");
                Assert.True(com9.WaitFor("a"));
                Assert.True(com3.WaitFor("b"));

                // COM9's data goes to the Data1 client, and the harness's bridge from Data1 to the
                // first external port also copies it out through COM3.
                com9.Write("$GPGGA,1\r\n");
                Assert.True(com3.WaitFor("$GPGGA,1\r\n"));
                Assert.True(data1.WaitFor("$GPGGA,1\r\n"));

                // The bridge is one-way: COM3 data reaches the external client, and the exact
                // checks after the sleep show neither COM9 nor Data1 got anything extra.
                com3.Write("back");
                Assert.True(ext.WaitFor("back"));
                Thread.Sleep(300);
                Assert.Equal("a", com9.Received);
                Assert.Equal("$GPGGA,1\r\n", data1.Received);
            }
        }

        [Fact]
        public void RoutesAreAddedAndRemovedThroughTheControlPort()
        {
            using (var h = new RouterHarness())
            {
                // Data2 pairs with COM8 and the second external port with COM4, as the writes and
                // waits below show; COM9 and COM3 are opened too so the router finds all of them.
                var com8 = h.Pty(8);
                var com4 = h.Pty(4);
                var com9 = h.Pty(9);
                var com3 = h.Pty(3);
                var ttp = h.Start();
                int data2Port = h.Config.LBand.Data2.Port;
                int ext2Port = h.Config.ExtCom.ExternalComs[1].Port;
                var data1 = h.Connect(h.Config.LBand.Data1.Port);
                var data2 = h.Connect(data2Port);
                data1.Write("x");
                data2.Write("y");
                // With &&, com8 is only waited for once com9 has seen its byte.
                Assert.True(com9.WaitFor("x") && com8.WaitFor("y"));

                string add = "AddRoute," + data2Port + "," + ext2Port;
                // A successful reply echoes the command after RC000 and ends with the prompt
                // Request waits for.
                Assert.Equal("$TTP-RC000: " + add + "\r\nTTP>", ttp.Request(add));
                com8.Write("one");
                Assert.True(com4.WaitFor("one"));
                com4.Write("two");
                Assert.True(com8.WaitFor("two"));

                // After RemoveRoute and ClearAllRoutes, COM8 and COM9 traffic reaches only their
                // own clients. com4 keeps just "one" and com3 stays empty, so the Data1 bridge was
                // cleared too.
                Assert.Equal("$TTP-RC000: RemoveRoute," + data2Port + "\r\nTTP>", ttp.Request("RemoveRoute," + data2Port));
                Assert.Equal("$TTP-RC000: ClearAllRoutes\r\nTTP>", ttp.Request("ClearAllRoutes"));
                com8.Write("three");
                com9.Write("four");
                Assert.True(data2.WaitFor("three") && data1.WaitFor("four"));
                Assert.Equal("one", com4.Received);
                Assert.Equal("", com3.Received);
            }
        }

        [Fact]
        public void LoopbackInputBridgedToAPlainTcpPortStillReachesTheComPortRoutes()
        {
            using (var h = new RouterHarness())
            {
                var com9 = h.Pty(9);
                var ttp = h.Start();
                // 29016 is not one of the router's configured ports. The first route sends it to a
                // free port nobody listens on, the second to Data1.
                string plain = "AddRoute,29016," + ApiTests.Link.FreePort();
                string data1 = "AddRoute,29016," + h.Config.LBand.Data1.Port;
                Assert.Equal("$TTP-RC000: " + plain + "\r\nTTP>", ttp.Request(plain));
                Assert.Equal("$TTP-RC000: " + data1 + "\r\nTTP>", ttp.Request(data1));

                var loopback = h.Connect(29016);
                loopback.Write("x");
                // Bytes sent to 29016 still reach COM9 through the Data1 route, although the first
                // route's target has no listener.
                Assert.True(com9.WaitFor("x"));
            }
        }

        [Fact]
        public void ControlPortAnswersPrintableRequests()
        {
            using (var h = new RouterHarness())
            {
                var ttp = h.Start();

                Assert.Equal("$TTP-RC000: GetOutputStreamInfo,COM7\r\n" +
                    "   SerialInt, LBAND, CONFIG, COM7, baud115200, bits8, stop1, none\r\n" +
                    "   Socket, " + h.Config.LBand.Config.Port + "\r\nTTP>",
                    ttp.Request("GetOutputStreamInfo,COM7"));

                // Codes seen here: RC001 for an unknown command and RC003 for an unknown port,
                // each with the reason in brackets.
                Assert.Equal("$TTP-RC001: GetStatus,COM7 [Unrecognised Command]\r\nTTP>",
                    ttp.Request("GetStatus,COM7"));

                Assert.Equal("$TTP-RC003: GetOutputStreamInfo,COM6 [Unknown Port]\r\nTTP>",
                    ttp.Request("GetOutputStreamInfo,COM6"));

                // A line with a byte outside 32..126 is dropped unanswered.
                ttp.Write("GetOutputStreamInfo,COM9\u0001\r\n");
                // Had the dropped line been answered, Request would have returned that COM9 reply
                // first, so a COM8 reply shows nothing was sent for it.
                Assert.StartsWith("$TTP-RC000: GetOutputStreamInfo,COM8\r\n", ttp.Request("GetOutputStreamInfo,COM8"));
            }
        }

        [Fact]
        public void SetOutputStreamInfoIsSavedAndReadAtTheNextStart()
        {
            using (var h = new RouterHarness())
            {
                var ttp = h.Start();
                int ext = h.Config.ExtCom.ExternalComs[0].Port;
                // The expected body is shared by the Set reply and the Get reply after restart, so
                // both must match exactly.
                string changed = "   SerialExt, COM3, baud19200, bits7, stop2, even\r\n   Mode, RS422\r\n" +
                    "   Socket, " + ext + "\r\n   Bridge, " + h.Config.LBand.Data1.Port + ", " + ext + ", True\r\nTTP>";

                // The request has spaces after its commas, and the echo in the reply shows them
                // removed.
                Assert.Equal("$TTP-RC000: SetOutputStreamInfo,SerialExt,COM3,baud19200,bits7,stop2,even,RS422\r\n" + changed,
                    ttp.Request("SetOutputStreamInfo, SerialExt, COM3, baud19200, bits7, stop2, even, RS422"));
                Assert.StartsWith("$TTP-RC000: SetOutputStreamInfo,SerialInt,LBAND,DATA2,baud57600,bits8,stop1,odd\r\n",
                    ttp.Request("SetOutputStreamInfo,SerialInt,LBAND,DATA2,baud57600,bits8,stop1,odd"));
                // bits9 is refused with RC002, and the COM4 settings are not part of what is
                // checked after restart.
                Assert.Equal("$TTP-RC002: SetOutputStreamInfo,SerialExt,COM4,baud19200,bits9,stop1,none [Invalid Parameters]\r\nTTP>",
                    ttp.Request("SetOutputStreamInfo,SerialExt,COM4,baud19200,bits9,stop1,none"));
                Assert.Equal("$TTP-RC000: SaveConfig\r\nTTP>", ttp.Request("SaveConfig"));

                // Stop then Start re-reads the saved config file, which the harness restores in
                // Dispose.
                h.Stop();
                ttp = h.Start();
                Assert.Equal("$TTP-RC000: GetOutputStreamInfo,COM3\r\n" + changed, ttp.Request("GetOutputStreamInfo,COM3"));
                Assert.StartsWith("$TTP-RC000: GetOutputStreamInfo,COM8\r\n   SerialInt, LBAND, DATA2, COM8, baud57600, bits8, stop1, odd\r\n",
                    ttp.Request("GetOutputStreamInfo,COM8"));
            }
        }
    }
}
