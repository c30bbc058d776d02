using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXMETRA.IO;

namespace Lorlerix.Tests.ApiTests
{
    // Loopback plumbing shared by the API tests: free ports and a hand-cycled IXMETRA timer.
    static class Link
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Cycles the timer until the condition holds or 5 s pass; returns the condition.
        public static bool Pump(IXMETRA.Timer timer, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                timer.Cycle();
                if (done()) return true;
                Thread.Sleep(5);
            }
            return done();
        }

        // The two ends of a telegram link as the programs open them: a server socket device on a
        // free 127.0.0.1 port and a client socket device connected to it, both cycled by the timer.
        public static IXMETRA.IO.Device[] Pair(IXMETRA.Timer timer)
        {
            int port = FreePort();
            var server = new StandardDevice();
            server.SetServerSocket(port);
            var client = new CheckedClientSocketDevice("127.0.0.1", port);
            timer.AddCycle(server.Cycle);
            timer.AddCycle((s, e) => client.Cycle());
            Pump(timer, () => server.IsOpen && client.IsOpen);
            return new IXMETRA.IO.Device[] { server, client };
        }

        // Runs the body with a timer registered for this thread and a link cycled by it, then
        // closes the link and unregisters the timer.
        public static void Run(Action<IXMETRA.Timer, IXMETRA.IO.Device[]> body)
        {
            var timer = new IXMETRA.Timer();
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            var ends = Pair(timer);
            try
            {
                body(timer, ends);
            }
            finally
            {
                foreach (var end in ends) end.Close();
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }
    }
}
