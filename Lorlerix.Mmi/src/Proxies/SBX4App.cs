/*
 * Runs a HemisphereSBX4 controller and reports its connection state through a watchdog. The
 * constructor configures the controller, loads a station database when the file exists, starts the
 * controller on the given connections and hooks its device's byte and open-state events. GNSS
 * positions are passed on only after moving more than 1.0 from the last one sent. Each timer cycle
 * runs the controller and resends the current status once msWatchDogInterval has passed since the
 * last send.
 */
using System;
using IXMETRA.IO;
using Lorlerix.Device.HemisphereSBX4;
using Lorlerix.Mmi.Configuration.Iala;
namespace Lorlerix.Mmi.Proxies
{
    public class SBX4App : Lorlerix.Device.HemisphereSBX4.ISBX4Proxy
    {
        HemisphereSBX4 controller;
        IXMETRA.Timer timer;
        private static readonly string[] StatusStrings =
            new string[]{ 
                "Not Connected", 
                "No Data", 
                "Data" 
            };
        private double msWatchDogInterval;
        private double msWatchDogSend;
        /// <summary>
        /// The status is NotConnected until the device opens, NoData once it is open, and Data from
        /// the first bytes received; only a change of open state moves it away from Data.
        /// </summary>
        StatusCode statusCode;

        private Lorlerix.API.WatchDogBase watchDog;
        private IXMETRA.Coord.Geog previousLocation;

        public SBX4App(IXMETRA.Timer timer, API.Device.IConnectivity connections)
        {
            this.timer = timer;
            controller = new HemisphereSBX4(0);

            // Configure Debug Watch
            controller.WatchdogHeartbeat = TimeSpan.FromSeconds(1);
            controller.WatchdogThresholds.Update(30, 30, 60);

            string stationDBPath = Configuration.Iala.Settings.App.StationsPath;
            if (System.IO.File.Exists(stationDBPath))
            {
                API.CorrectionDevice.StdStationDatabase sbx4DBLocal = new API.CorrectionDevice.StdStationDatabase(stationDBPath);
                controller.StationsDB = sbx4DBLocal;
            }

            GnssDriver.Instance.GNSSDevice.Observation.PositionReceived += Observation_PositionReceived;

            controller.StartController(connections);

            controller.IOComponent.Device.OnBytes += OnBytes;
            controller.IOComponent.Device.IsOpenChanged += OnConnectionChanged;

            msWatchDogInterval = 500.0;
            msWatchDogSend = 0.0;
            statusCode = StatusCode.NotConnected;
            watchDog = new API.WatchDogBase(true);
            watchDog.SetStatusCodes(StatusStrings);
            timer.AddCycle(Cycle);
        }

        private void Observation_PositionReceived(API.IPosition position)
        {
            IXMETRA.Coord.Geog pos = position.Geog;
            // The first position is always sent. Later ones are sent only beyond 1.0 of the last
            // position sent, not the last one received, so a drift of 0.4 per fix is sent on the
            // third fix.
            if (object.ReferenceEquals(this.previousLocation, null))
            {
                controller.UpdatePosition(position);
                this.previousLocation = pos.Clone();
            }
            else
            {
                if (this.previousLocation.ApproxKM(pos) > 1.0)
                {
                    controller.UpdatePosition(position);
                    this.previousLocation = pos.Clone();
                }
            }
        }

        public Lorlerix.API.CorrectionDevice.ICorrectionDeviceConfig CorrectionDeviceConfig
        {
            get { return controller; }
        }
        /// <summary>
        /// This returns the controller's own watchdog, not the watchDog field that this class
        /// updates.
        /// </summary>
        public Lorlerix.API.IWatchDog WatchDog
        {
            get { return controller.WatchDog; }
        }

        private void OnConnectionChanged(object sender, EventArgs args)
        {
            if (controller.IOComponent.Device.IsOpen)
            {
                SetStatusCode(StatusCode.NoData);
            }
            else
            {
                SetStatusCode(StatusCode.NotConnected);
            }
        }
        private void OnBytes(Bytes bytes)
        {
            if (this.statusCode != StatusCode.Data)
            {
                SetStatusCode(StatusCode.Data);
            }
        }
        private void SetStatusCode(StatusCode code)
        {
            // An unchanged code is ignored; a new one is sent at once and restarts the resend
            // interval.
            if (this.statusCode == code)
            {
                return;
            }

            statusCode = code;
            this.watchDog.SetStatus((ushort)statusCode);
            msWatchDogSend = IXMETRA.Timer.AgeMS;
        }

        private void Cycle(object sender, EventArgs args)
        {
            controller.Cycle();

            // send the watchdog every manytime ms
            double ms = IXMETRA.Timer.AgeMS;
            // For example, with a last send at 1000 and the 500 interval, a cycle at 1400 sends
            // nothing and one at 1501 resends.
            if (ms > msWatchDogSend + msWatchDogInterval)
            {
                watchDog.SetStatus((ushort)statusCode);
                msWatchDogSend = IXMETRA.Timer.AgeMS;
            }
        }
    }
}
