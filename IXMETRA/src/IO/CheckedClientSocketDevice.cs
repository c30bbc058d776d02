using System;

namespace IXMETRA.IO
{
    public class CheckedClientSocketDevice : Device
    {
        /// <summary>
        /// Settings shared by both variants; the outer class's properties delegate straight to this
        /// interface.
        /// </summary>
        public interface ICheckedClientControl
        {
            string Host { get; }
            int Port { get; }
            TimeSpan KeepAlivePeriod { get; set; }
            TimeSpan TestDuration { get; set; }
        }
        private class LocalCheckedClient : Device, ICheckedClientControl
        {
            private ClientSocketDevice socket;
            /// <summary>
            /// The socket exists from construction on. TestDuration keeps its default of zero
            /// because this variant never reads it.
            /// </summary>
            public LocalCheckedClient(int port)
            {
                Port = port;
                CreateClient();
                KeepAlivePeriod = TimeSpan.FromSeconds(15);
            }

            public string Host { get { return "localhost"; } }
            public int Port { get; private set; }
            public TimeSpan KeepAlivePeriod { get; set; }
            public TimeSpan TestDuration { get; set; }

            public override void Close()
            {
                if (socket != null) CloseClient();
                base.Close();
            }

            public override bool IsOpen { get { return socket.IsOpen; } }
            public override void Cycle()
            {
                socket.Cycle();
                if (socket.IsOpen)
                {
                    // LastActivity is reset by sends and receives in the socket device. For
                    // example, with 20 s of silence and a 15 s period, CheckSocketConnection runs;
                    // it resets the activity time, so the next check is another 15 s later. A zero
                    // period turns checking off.
                    TimeSpan active = DateTime.Now - socket.LastActivity;
                    if (KeepAlivePeriod.TotalMilliseconds > 0f && active > KeepAlivePeriod)
                    {
                        socket.CheckSocketConnection();
                    }
                }
            }

            public override void SendBytes(Bytes bytes)
            {
                if (socket != null) socket.SendBytes(bytes);
            }

            /// <summary>
            /// Public so it can be attached to the socket's OnBytes; it passes the socket's data
            /// into this device's own receive path.
            /// </summary>
            public void HandleBytesReceived(Bytes bytes)
            {
                ReceiveBytes(bytes);
            }
            
            private void CreateClient()
            {
                socket = new ClientSocketDevice(Host, Port);
                socket.OnBytes += HandleBytesReceived;
                socket.IsOpenChanged += HandleIsOpenChanged;
            }
            private void CloseClient()
            {
                socket.OnBytes -= HandleBytesReceived;
                socket.IsOpenChanged -= HandleIsOpenChanged;
                socket.Close();
                socket = null;
            }
            /// <summary>
            /// A ClientSocketDevice that has shut down cannot reopen, so a closed socket is
            /// discarded and a fresh one is built; that new socket's Cycle then retries the
            /// connection. The change is reported after the replacement.
            /// </summary>
            private void HandleIsOpenChanged(object _object, EventArgs args)
            {
                if (!socket.IsOpen)
                {
                    CloseClient();
                    CreateClient();
                }
                OnIsOpenChanged();
            }
        }
        private class RemoteCheckedClient : Device, ICheckedClientControl
        {
            /// <summary>
            /// Carries all traffic; it is replaced by Reset or by TransferSockets.
            /// </summary>
            private ClientSocketDevice active;
            /// <summary>
            /// Spare connection that exists only while a test is running.
            /// </summary>
            private ClientSocketDevice tester;
            /// <summary>
            /// Timer.AgeMS of the last traffic, open-state change or test step; Cycle measures idle
            /// and test time from it.
            /// </summary>
            private double msLastTest;
            private bool testing;
            /// <summary>
            /// Set by traffic handlers during a test and acted on at the next Cycle.
            /// </summary>
            private bool abortTester;
            public RemoteCheckedClient(string host, int port)
            {
                Host = host;
                Port = port;
                active = new ClientSocketDevice(host, port);
                active.OnBytes += ReceiveActiveBytes;
                active.SocketBytesSent += HandleBytesSent;
                active.IsOpenChanged += HandleIsOpenChanged;
                tester = null;
                msLastTest = Timer.AgeMS;
                testing = false;
                abortTester = false;
                KeepAlivePeriod = TimeSpan.FromSeconds(15);
                TestDuration = TimeSpan.FromSeconds(5);
            }

            public string Host { get; private set; }
            public int Port { get; private set; }
            public TimeSpan KeepAlivePeriod { get; set; }
            public TimeSpan TestDuration { get; set; }

            public override void Close()
            {
                if (active != null)
                {
                    active.OnBytes -= ReceiveActiveBytes;
                    active.SocketBytesSent -= HandleBytesSent;
                    active.IsOpenChanged -= HandleIsOpenChanged; 
                    active.Close();
                    active = null;
                }
                if (tester != null)
                {
                    tester.Close();
                    tester = null;
                }
                base.Close();
            }

            public override bool IsOpen { get { return active.IsOpen; } }

            /// <summary>
            /// Example with a 15000 ms period and a 5000 ms duration: after 15001 ms of silence a
            /// tester is created and the clock restarts. If active traffic arrives within 5000 ms,
            /// the tester is closed. If none arrives, the tester becomes the active socket after
            /// 5000 ms.
            /// </summary>
            public override void Cycle()
            {
                active.Cycle();
                if (tester != null)
                {
                    tester.Cycle();
                }
                if (active.IsOpen)
                {
                    if (abortTester)
                    {
                        AbortTester();
                    }
                    double ms = Timer.AgeMS - msLastTest;
                    if (testing)
                    {
                        // A zero or negative period stops a running test from finishing by
                        // transfer; only traffic, closing or Reset end it then.
                        if (KeepAlivePeriod.TotalMilliseconds > 0)
                        {
                            if (ms > TestDuration.TotalMilliseconds)
                            {
                                TransferSockets();
                                testing = false;
                                msLastTest = Timer.AgeMS;
                            }
                        }
                    }
                    else
                    {
                        if (KeepAlivePeriod.TotalMilliseconds > 0)
                        {
                            if (ms > KeepAlivePeriod.TotalMilliseconds)
                            {
                                tester = new ClientSocketDevice(active.Host, active.Port);
                                testing = true;
                                msLastTest = Timer.AgeMS;
                            }
                        }
                    }
                }
                else if (active.HasShutdown)
                {
                    // Active is closed and has shut down, so it cannot reopen by itself. The pair
                    // is rebuilt, which also restores the 15 s and 5 s defaults and discards
                    // values set through the outer properties. A closed socket that has not shut
                    // down retries its own Open inside active.Cycle instead.
                    Reset();
                }
            }

            private void Reset()
            {
                if (active != null)
                {
                    active.IsOpenChanged -= HandleIsOpenChanged;
                    active.SocketBytesSent -= HandleBytesSent;
                    active.OnBytes -= ReceiveActiveBytes; 
                    active.Close();
                    active = null;
                }
                active = new ClientSocketDevice(Host, Port);
                active.OnBytes += ReceiveActiveBytes;
                active.SocketBytesSent += HandleBytesSent;
                active.IsOpenChanged += HandleIsOpenChanged;
                if (tester != null)
                {
                    tester.Close();
                    tester = null;
                }
                msLastTest = Timer.AgeMS;
                testing = false;
                abortTester = false;
                KeepAlivePeriod = TimeSpan.FromSeconds(15);
                TestDuration = TimeSpan.FromSeconds(5);
            }

            public override void SendBytes(Bytes bytes)
            {
                if (active != null)
                {
                    active.SendBytes(bytes);
                }
            }

            /// <summary>
            /// Any received data counts as proof of life: it restarts the idle clock and cancels a
            /// running test.
            /// </summary>
            public void ReceiveActiveBytes(Bytes bytes)
            {
                ResetConnectedTimer();
                ReceiveBytes(bytes);
            }
            private void HandleBytesSent(object sender, EventArgs args)
            {
                ResetConnectedTimer();
            }

            /// <summary>
            /// Restarting the clock gives a newly opened connection a full idle period before its
            /// first test. Losing the active link drops any test in progress.
            /// </summary>
            private void HandleIsOpenChanged(object _object, EventArgs args)
            {
                msLastTest = Timer.AgeMS;
                OnIsOpenChanged();
                if (active != null)
                {
                    if (!active.IsOpen)
                    {
                        AbortTester();
                    }
                }
            }

            private void ResetConnectedTimer()
            {
                msLastTest = Timer.AgeMS;
                if (testing)
                {
                    abortTester = true;
                }
            }
            private void AbortTester()
            {
                abortTester = false;
                testing = false;
                if (tester != null)
                {
                    tester.Close();
                    tester = null;
                }
            }
            /// <summary>
            /// Unhooks and closes the old active socket and gives the tester its handlers. A change
            /// is raised only when the open state differs; for example, if the old socket was open
            /// and the tester has not connected yet, listeners see it as closed.
            /// </summary>
            private void TransferSockets()
            {
                bool wasOpen = active.IsOpen;
                active.OnBytes -= ReceiveActiveBytes;
                active.SocketBytesSent -= HandleBytesSent;
                active.IsOpenChanged -= HandleIsOpenChanged;
                active.Close();
                active = null;
                active = tester;
                active.OnBytes += ReceiveActiveBytes;
                active.SocketBytesSent += HandleBytesSent;
                active.IsOpenChanged += HandleIsOpenChanged; 
                if (wasOpen != active.IsOpen)
                {
                    OnIsOpenChanged();
                }
                tester = null;
            }
        }

        ICheckedClientControl checkedControl;
        Device checkedDevice;

        public CheckedClientSocketDevice(string host, int port)
        {
            // ToLower makes "LOCALHOST" count as local, while the loopback address must match
            // exactly.
            bool local = host.ToLower() == "localhost" || host == "127.0.0.1";
            if (local)
            {
                LocalCheckedClient device = new LocalCheckedClient(port);
                checkedControl = device;
                checkedDevice = device;
            }
            else
            {
                RemoteCheckedClient device = new RemoteCheckedClient(host, port);
                checkedControl = device; 
                checkedDevice = device;
            }
            // The inner events are forwarded through this object; Close detaches them before
            // closing the inner device.
            checkedDevice.IsOpenChanged += HandleIsOpenChanged;
            checkedDevice.OnBytes += HandleOnBytes;
        }
        public string Host { get { return checkedControl.Host; } }
        public int Port { get { return checkedControl.Port; } }
        public TimeSpan KeepAlivePeriod { get { return checkedControl.KeepAlivePeriod; } set { checkedControl.KeepAlivePeriod = value; } }
        public TimeSpan TestDuration { get { return checkedControl.TestDuration; } set { checkedControl.TestDuration = value; } }

        public override void Close()
        {
            checkedDevice.IsOpenChanged -= HandleIsOpenChanged;
            checkedDevice.OnBytes -= HandleOnBytes;
            checkedDevice.Close();
            base.Close();
        }

        public override bool IsOpen { get { return checkedDevice.IsOpen; } }
        public override void Cycle()
        {
            checkedDevice.Cycle();
        }

        /// <summary>
        /// Null data is ignored. Data that is sent is also passed to EchoSendBytes after it goes to
        /// the inner device.
        /// </summary>
        public override void SendBytes(Bytes bytes)
        {
            if (bytes == null) return;
            checkedDevice.SendBytes(bytes);
            EchoSendBytes(bytes);
        }

        void HandleOnBytes(Bytes bytes) { ReceiveBytes(bytes); }
        void HandleIsOpenChanged(object sender, EventArgs e) { base.OnIsOpenChanged(); }
    }
}
