using System.Net;
using System.Net.Sockets;
using System.Threading;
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
            // About a second of cycles (100 × 10 ms) with no listener. Every connect fails, and
            // the client must stay closed.
            for (int i = 0; i < 100; i++) { timer.Cycle(); Thread.Sleep(10); }
            Assert.False(client.IsOpen);

            // The listener opens on the same port only now, so the connection can only come from a
            // retry made in a later cycle.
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
    }
}
