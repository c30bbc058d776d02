/*
 * Exercises the socket devices of IXMETRA.IO against real loopback TCP listeners: a client device
 * cycled by an IXMETRA.Timer before any server exists, a server device given a port another
 * listener already holds, and a blocking read on a connected device whose peer stays silent.
 * Link.FreePort supplies an unused port, and Link.Pump cycles the timer until a condition holds.
 * AcceptThreads reads the private static "all" map of IXMETRA.Timer by reflection and counts the
 * live threads whose names start with "Server accept thread". The taken-port test compares that
 * count before the server is built and after it is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IXMETRA.IO;
using Lorlerix.Tests.ApiTests;
using Xunit;

namespace Lorlerix.Tests
{
    public class SocketDeviceTests
    {
        // A client device cycled while nothing listens (its connects fail) connects once its
        // server starts listening.
        [Fact]
        public void ClientStartedBeforeItsServerConnectsOnceItListens()
        {
            var timer = new IXMETRA.Timer();
            int port = Link.FreePort();
            var client = new CheckedClientSocketDevice("localhost", port);
            timer.AddCycle((s, e) => client.Cycle());
            // A hundred cycles 10 ms apart give the client about a second of failed connects
            // before anything listens on the port.
            for (int i = 0; i < 100; i++) { timer.Cycle(); Thread.Sleep(10); }
            Assert.False(client.IsOpen);

            // The listener takes the same port only now, so the client must open on a later cycle
            // and not on its first attempt.
            var server = new TcpListener(IPAddress.Loopback, port);
            server.Start();
            try
            {
                Assert.True(Link.Pump(timer, () => client.IsOpen));
            }
            finally
            {
                client.Close();
                server.Stop();
            }
        }

        // A server whose port is taken does not open, and leaves no accept thread running after
        // it is closed.
        [Fact]
        public void ServerOnATakenPortLeavesNoAcceptThread()
        {
            // Port 0 lets the system pick a free port, and IPAddress.Any holds it on every
            // interface, so the server device finds it taken.
            var taken = new TcpListener(IPAddress.Any, 0);
            taken.Start();
            try
            {
                // Counted first, so accept threads already running elsewhere in the process cancel
                // out of the comparison.
                int before = AcceptThreads();
                var server = new ServerSocketDevice(((IPEndPoint)taken.LocalEndpoint).Port, true);
                Assert.False(server.IsOpen);
                server.Close();
                Assert.Equal(before, AcceptThreads());
            }
            finally
            {
                taken.Stop();
            }
        }

        // Read on a link whose peer sends nothing gives up with TimedOut after the device's 10 s.
        [Fact]
        public void ReadTimesOutWhenThePeerSendsNothing()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var peer = new TcpClient();
            peer.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var device = new ClientSocketDevice(listener.AcceptSocket());
            try
            {
                var watch = Stopwatch.StartNew();
                // The read runs on a task, so the test can bound its wait at 20 s instead of
                // blocking on the read itself.
                Task<int> read = Task.Run(() => device.Read(new byte[4], 0, 4));
                // Task.Wait wraps the read's failure in an AggregateException, and its inner
                // exception must be the SocketException with the timed-out code.
                var e = Assert.Throws<AggregateException>(() => read.Wait(20000));
                Assert.Equal(10060, ((SocketException)e.InnerException).ErrorCode);
                // 9 to 12 s leaves some slack on either side of the device's 10 s.
                Assert.InRange(watch.ElapsedMilliseconds, 9000, 12000);
            }
            finally
            {
                device.Close();
                peer.Close();
                listener.Stop();
            }
        }

        // Server accept threads still running, as registered with IXMETRA.Timer.
        private static int AcceptThreads()
        {
            var all = (Dictionary<Thread, IXMETRA.Timer>)typeof(IXMETRA.Timer)
                .GetField("all", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            int n = 0;
            // The keys are copied into a list before the loop, so the loop never enumerates the
            // live dictionary itself.
            foreach (Thread thread in new List<Thread>(all.Keys))
                if (thread.IsAlive && thread.Name != null && thread.Name.StartsWith("Server accept thread")) n++;
            return n;
        }
    }
}
