using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Lorlerix.Tests.Mmi
{
    [Collection("Mmi")]
    public class NmeaFilterTests
    {
        const string Gga = "$GPGGA,123519.00,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*69";

        /// <summary>
        /// Sentences ending CR LF on the card's DATA1 (9011), read by the filter that the Home
        /// screen starts: NMEA output A, set to GGA as commissioning sets it, sends only the GGA
        /// lines, each ending CR LF, here to its client side (29016, which Setup -> Routing bridges
        /// to a COM port). Every live program of this process that reads 9011 gets the input and
        /// sends on a connection of its own.
        /// </summary>
        [Fact]
        public void OutputAGetsOnlyItsSentencesEndingCrLf()
        {
            byte[] input = Encoding.ASCII.GetBytes(Gga + "\r\n$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K,A*25\r\n" +
                                                   "$GPZDA,123519.00,04,07,2024,00,00*6C\r\n");
            var card = new TcpListener(IPAddress.Loopback, 9011);
            var output = new TcpListener(IPAddress.Loopback, 29016);
            card.Start();
            output.Start();
            var readers = new List<Socket>();
            var got = new Dictionary<Socket, string>();
            try
            {
                MmiDomain.Start(true).OnUi(DefaultSubscriptions);
                var buffer = new byte[4096];
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (DateTime.UtcNow < end && !got.Values.Any(OnlyGga))
                {
                    while (card.Pending())
                        readers.Add(card.AcceptSocket());
                    while (output.Pending())
                        got[output.AcceptSocket()] = "";
                    foreach (Socket reader in readers)
                        try { reader.Send(input); } catch (SocketException) { }
                    foreach (Socket client in got.Keys.ToList())
                        if (client.Available > 0)
                            got[client] += Encoding.ASCII.GetString(buffer, 0, client.Receive(buffer));
                    Thread.Sleep(200);
                }
                Assert.True(got.Values.Any(OnlyGga), "output A: " + string.Join(" | ", got.Values));
            }
            finally
            {
                foreach (Socket socket in readers.Concat(got.Keys))
                    socket.Close();
                card.Stop();
                output.Stop();
            }
        }

        /// <summary>
        /// Sentence Filter A set to GGA, as its Apply does, while the card's DATA1 (9011) also
        /// carries a sentence of no known type: the check 5 s later finds the wanted sentences and
        /// sends the card SAVECONFIG on its control port (9013).
        /// </summary>
        [Fact]
        public void FilterAppliedWhileUnknownSentencesArriveIsSaved()
        {
            byte[] input = Encoding.ASCII.GetBytes(Gga + "\r\n$GPZDA,123519.00,04,07,2024,00,00*6C\r\n" +
                                                   "$GPTXT,01,01,02,hello*2F\r\n");
            var card = new TcpListener(IPAddress.Loopback, 9011);
            var control = new TcpListener(IPAddress.Loopback, 9013);
            card.Start();
            control.Start();
            var sockets = new List<Socket>();
            string commands = "";
            try
            {
                MmiDomain session = MmiDomain.Start(true);
                session.OnUi(DefaultSubscriptions);
                var buffer = new byte[4096];
                DateTime applied = DateTime.UtcNow.AddSeconds(3), end = applied.AddSeconds(20);
                while (DateTime.UtcNow < end && !commands.Contains("SAVECONFIG"))
                {
                    while (card.Pending())
                        sockets.Add(card.AcceptSocket());
                    while (control.Pending())
                        sockets.Add(control.AcceptSocket());
                    foreach (Socket socket in sockets)
                    {
                        try
                        {
                            if (((IPEndPoint)socket.LocalEndPoint).Port == 9011)
                                socket.Send(input);
                            else if (socket.Available > 0)
                                commands += Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
                        }
                        catch (SocketException) { }
                    }
                    if (applied != DateTime.MinValue && DateTime.UtcNow > applied)
                    {
                        session.OnUi(ApplyGgaToOutputA);
                        applied = DateTime.MinValue;
                    }
                    Thread.Sleep(200);
                }
                Assert.Contains("SAVECONFIG", commands);
            }
            finally
            {
                foreach (Socket socket in sockets)
                    socket.Close();
                card.Stop();
                control.Stop();
            }
        }

        static object ApplyGgaToOutputA()
        {
            var wanted = new Lorlerix.Mmi.Proxies.Subscriber();
            wanted.types.Add(Lorlerix.Mmi.Proxies.NMEAType.GGA);
            Lorlerix.Mmi.Proxies.NMEAFilterProxy.Instance.GetSubscriber(0).UpdateSubscription(wanted);
            return null;
        }

        static object DefaultSubscriptions()
        {
            Lorlerix.Mmi.Proxies.NMEAFilterProxy.Instance.setDefualtSubscriptions();
            return null;
        }

        /// <summary>Three lines or more, each the GGA sentence ending CR LF.</summary>
        static bool OnlyGga(string text)
        {
            string[] lines = text.Substring(0, text.LastIndexOf('\n') + 1).Split(new[] { "\r\n" }, StringSplitOptions.None);
            return lines.Length > 3 && lines.Take(lines.Length - 1).All(line => line == Gga) && lines.Last() == "";
        }
    }
}
