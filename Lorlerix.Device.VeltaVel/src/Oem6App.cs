/*
 * Runs one receiver connection on the caller's timer and turns its activity into a watchdog
 * status. The constructor ties the control socket to an Oem6Controller and subscribes to socket
 * bytes, connection changes and the controller's position and measurement events. Each event sets
 * a bit in watchDogFlags, and the status becomes ObsStart plus those bits, which indexes
 * StatusStrings. Cycle, run on every tick, expires stale position and measurement bits, adds
 * ephemeris and almanac bits from satellite counts, republishes the status every 500 ms and falls
 * back to NoData when bytes stop arriving. Most public members pass straight through to the
 * controller.
 */
using System;
using System.Diagnostics;
using System.IO;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.VeltaVel
{

    /// <summary>
    /// The object used to handle the application on-side.
    /// </summary>
    public class Oem6App : IOem6App
    {
        // States.
        private enum StatusCode
        {
            /// <summary>
            /// Codes above NoObs have no names; they are ObsStart plus the flag bits, cast to
            /// StatusCode.
            /// </summary>
            NotConnected = 0,
            NoData = 1,
            NoObs = 2,
        }

        /// <summary>
        /// Order must match StatusCode: entries 0 to 2 are the named codes and entry ObsStart +
        /// flags is the combination, e.g. position plus almanac gives 2 + (1|4) = 7, "POSN+ALM",
        /// and all four flags give 2 + 15 = 17, the last entry.
        /// </summary>
        private static readonly string[] StatusStrings = {
            "Not Connected",
            "No Data",
            "No Obs",
            "POSN", "MEAS", "POSN+MEAS", 
            "ALM", "POSN+ALM", "MEAS+ALM", "POSN+MEAS+ALM", 
            "EPHEM", "POSN+EPHEM", "MEAS+EPHEM", "POSN+MEAS+EPHEM",
            "ALM+EPHEM", "POSN+ALM+EPHEM", "MEAS+ALM+EPHEM", "POSN+MEAS+ALM+EPHEM"
        };

        /// <summary>
        /// Added to the flag bits so combinations land after the three named codes; with no flags
        /// set the status equals NoObs.
        /// </summary>
        private const int ObsStart = 2;
        /// <summary>
        /// Each flag is a separate bit, so every combination from 0 to 15 maps to exactly one
        /// StatusStrings entry.
        /// </summary>
        private const ushort PositionFlag = 1;
        private const ushort MeasurementFlag = 2;
        private const ushort AlmanacFlag = 4;
        private const ushort EphemerisFlag = 8;

        private Oem6Controller controller;
        private CheckedClientSocketDevice controlSocket;
        private CheckedClientSocketDevice dataSocket;

        private static string logSource = "GNSS Oem6";

        private GNSSLogger logger;
        private LoggerSetStub loggerStub;

        /// <summary>
        /// All timestamps and intervals here are milliseconds of Timer.AgeMS.
        /// </summary>
        private double msWatchDogSendInterval;
        private double msWatchDogSend;
        private double msWatchDogData;
        private double msWatchDogDataInterval;

        private StatusCode statusCode;

        private WatchDogBase watchDog;

        /// <summary>
        /// Holds the Position, Measurement, Almanac and Ephemeris bits that are currently
        /// considered fresh.
        /// </summary>
        private ushort watchDogFlags;

        private double msPositionTimeOutInterval;
        private double msMeasTimeOutInterval;
        /// <summary>
        /// Start at -1, so the first Cycle treats both position and measurements as expired.
        /// </summary>
        private double msPositionReceived;
        private double msMeasReceived;

        /// <summary>
        /// A relative path, so the file resolves against the process's current directory.
        /// </summary>
        private string almanacPath = ".\\almanac.data";
        public Oem6App(Timer timer, Settings settings)
        {
            controlSocket = new CheckedClientSocketDevice(settings.HostName, settings.HostPort);
            controlSocket.OnBytes += OnBytes;
            controlSocket.IsOpenChanged += OnConnectionChanged;

            // The controller is given the same socket whose bytes and connection changes this
            // object watches.
            controller = new Oem6Controller(timer, settings);
            controller.OutputLorlerixPositionService = settings.OutputLorlerixPositionService;
            controller.Device = controlSocket;

            timer.AddCycle(Cycle);

            controller.Observation.PositionReceived += PositionReceived;
            controller.Observation.MeasChanged += MeasChanged;

            msPositionTimeOutInterval = 5000;
            msMeasTimeOutInterval = 5000;
            msPositionReceived = -1;
            msMeasReceived = -1;

            msWatchDogSend = 0;
            msWatchDogSendInterval = 500;

            msWatchDogData = 0;
            // WatchDogDataTimeout is in seconds: a setting of 10 becomes 10000 ms.
            msWatchDogDataInterval = settings.WatchDogDataTimeout * 1000;

            statusCode = StatusCode.NotConnected;

            watchDogFlags = 0;
            watchDog = new WatchDogBase(true);
            watchDog.SetStatusCodes(StatusStrings);
        }

        /// <summary>
        /// Callback for incoming bytes.
        /// </summary>
        /// <param name="bytes"></param>
        private void OnBytes(Bytes bytes)
        {
            // Only NoData is lifted here, to NoObs; NotConnected waits for OnConnectionChanged and
            // higher codes are left to the flag logic.
            if (statusCode == StatusCode.NoData)
            {
                SetStatusCode(StatusCode.NoObs);
            }
            // Arrival time that Cycle compares against the data timeout.
            msWatchDogData = Timer.AgeMS;
        }

        // Subsidiary messages tell us about non-position info.
        /// <summary>
        /// Handle almanac change.
        /// </summary>
        private void AlmanacChanged(object sender, EventArgs e)
        {
            watchDogFlags |= AlmanacFlag;
            // Each handler recomputes the code from all current bits, so the order in which events
            // arrive does not matter.
            SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
            // The almanac file at almanacPath is rewritten on every almanac change.
            SaveAlmanac();
        }

        /// <summary>
        /// Handle ephemeris change.
        /// </summary>
        private void EphemerisChanged(object sender, EventArgs e)
        {
            watchDogFlags |= EphemerisFlag;
            SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
        }

        /// <summary>
        /// Handle receipt of new Meas data.
        /// </summary>
        /// <param name="meas"></param>
        private void MeasChanged(IGNSSMeasSet meas)
        {
            // Only sets with at least one GPS, GLONASS or Galileo entry count; empty sets neither
            // set the flag nor refresh its timestamp, so the flag can expire.
            if (meas.GPS.All.Count > 0 || meas.Glonass.All.Count > 0 || meas.Galileo.All.Count > 0)
            {
                watchDogFlags |= MeasurementFlag;
                SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
                msMeasReceived = Timer.AgeMS;
            }
        }

        /// <summary>
        /// Handle receipt of new position data.
        /// </summary>
        private void PositionReceived(IPosition position)
        {
            watchDogFlags |= PositionFlag;
            SetStatusCode((StatusCode)(ObsStart + watchDogFlags));
            msPositionReceived = Timer.AgeMS;
        }

        /// <summary>
        /// Stuff to be done on a timer cycle.
        /// </summary>
        private void Cycle(object sender, EventArgs args)
        {
            controlSocket.Cycle();

            double ms = Timer.AgeMS;

            // Position expiry.
            if (ms - msPositionReceived > msPositionTimeOutInterval)
            {
                // Clearing a bit does not change statusCode yet; the new code is published at the
                // next watchdog send. The byte mask keeps bits 1 to 7, so the other flags survive.
                watchDogFlags &= unchecked((byte)~PositionFlag);
            }

            // Meas expiry.
            if (ms - msMeasReceived > msMeasTimeOutInterval)
            {
                watchDogFlags &= unchecked((byte)~MeasurementFlag);
            }

            // Send watchdog message...
            if (ms - msWatchDogSend > msWatchDogSendInterval)
            {
                // ... but prepare it first.
                if (statusCode >= StatusCode.NoObs)
                {
                    // Ephemeris needs more than 2 satellites and almanac more than 5; these two
                    // bits never expire by timeout and are only cleared when a data timeout or
                    // connection change zeroes all flags.
                    if (controller.Observation.GPSEphemeris.NmrSV > 2)
                        watchDogFlags |= EphemerisFlag;

                    if (controller.Observation.Almanac.SV.NmrSV > 5)
                        watchDogFlags |= AlmanacFlag;

                    // Assigned directly rather than through SetStatusCode because the status is
                    // sent right below anyway.
                    statusCode = (StatusCode)(ObsStart + watchDogFlags);
                }

                // Sent every 500 ms even when unchanged, so the watchdog keeps getting a current
                // status.
                watchDog.SetStatus((ushort)statusCode);
                msWatchDogSend = Timer.AgeMS;
            }

            // msWatchDogData > 0 means bytes have arrived at least once, so a connection that
            // never delivered data is not flagged here. With a 10000 ms timeout and bytes last
            // seen at 20000 ms, NoData is set on the first tick after 30000 ms.
            if (statusCode != StatusCode.NotConnected && msWatchDogData > 0 && ms - msWatchDogData > msWatchDogDataInterval)
            {
                watchDogFlags = 0;
                SetStatusCode(StatusCode.NoData);
                // Resetting the timestamp stops this from firing on every tick; it repeats once
                // per interval, and SetStatusCode ignores an unchanged code.
                msWatchDogData = Timer.AgeMS;
            }
        }

        /// <summary>
        /// Callback for socket connection changes.
        /// </summary>
        private void OnConnectionChanged(object sender, EventArgs args)
        {
            watchDogFlags = 0;
            // A missing data socket counts as open, so then only the control socket decides.
            if (controlSocket.IsOpen && (dataSocket == null || dataSocket.IsOpen))
            {
                SetStatusCode(StatusCode.NoData);
            }
            else
            {
                SetStatusCode(StatusCode.NotConnected);
            }
        }

        /// <summary>
        /// Set the status code and signal a change.
        /// </summary>
        private void SetStatusCode(StatusCode code)
        {
            // Publishing only on change, and restarting the send timer, avoids a duplicate status
            // on the next tick.
            if (statusCode != code)
            {
                statusCode = code;
                watchDog.SetStatus((ushort)statusCode);
                msWatchDogSend = Timer.AgeMS;
            }
        }

        public void RequestAlmanac()
        {
            controller.RequestAlmanac();
        }

        public void RequestEphemeris()
        {
            controller.RequestEphemerides();
        }

        public void RequestVersion()
        {
            controller.RequestVersion();
        }

        public Oem6Controller Controller
        {
            get
            {
                return controller;
            }
        }

        public IOemSixModuleInformation Module
        {
            get
            {
                return controller.Module;
            }
        }

        #region IOem6App Members

        /// <summary>
        /// Handlers are added to the controller's own event, so the controller invokes them
        /// directly.
        /// </summary>
        public event ParserBlockHandler BlockOut
        {
            add
            {
                controller.BlockOut += value;
            }
            remove
            {
                controller.BlockOut -= value;
            }
        }


        public void SetSNRMask(double snrMask)
        {
            controller.SetSNRMask(snrMask);
        }


        public void SetPrecision(int precision)
        {
            controller.SetPrecision(precision);
        }

        /// <summary>
        /// Set the elevation mask for position calculation.
        /// </summary>
        public void SetPvtElevMask(Degree elevMask)
        {
            controller.SetPvtElevMask(elevMask);
        }

        /// <summary>
        /// Sets an elevation mask for tracking SVs.
        /// </summary>
        public void SetTrackingElevMask(Degree elevMask)
        {
            controller.SetTrackingElevMask(elevMask);
        }

        /// <summary>
        /// Set the elevation mask for normal PSR position.
        /// </summary>
        public void SetPSRElevMask(Degree psrElevMask)
        {
            controller.SetPSRElevMask(psrElevMask);
        }

        /// <summary>
        /// Set the elevation mask for PPP position.
        /// </summary>
        public void SetPPPElevMask(Degree pppElevMask)
        {
            controller.SetPPPElevMask(pppElevMask);
        }

        /// <summary>
        /// Send an ASCII command.
        /// </summary>
        public void SendAscii(string msg, string desc, int ident)
        {
            controller.SendAscii(msg, desc, ident);
        }

        /// <summary>
        /// Update serial port assignments.
        /// </summary>
        public void UpdatePort(string port, Oem6Ports ports)
        {
            controller.UpdatePort(port, ports);
        }

        /// <summary>
        /// Change the PPS settings.
        /// </summary>
        /// <param name="pps"></param>
        public void UpdatePPSParams(IPPSParameters pps)
        {
            controller.UpdatePPSParams(pps);
        }

        public IPosition Position
        {
            get
            {
                return controller.Observation.Position;
            }
        }

        /// <summary>
        /// GNSS control functionality.
        /// </summary>
        public IControl Control
        {
            get
            {
                return controller.Control;
            }
        }

        /// <summary>
        /// Observation functionality.
        /// </summary>
        public IObservation Observation
        {
            get
            {
                return controller.Observation;
            }
        }

        /// <summary>
        /// Direct device functionality.
        /// </summary>
        public IDeviceDirect DeviceDirect
        {
            get
            {
                return controller.DeviceDirect;
            }
        }

        /// <summary>
        /// Watch-dog information.
        /// </summary>
        public IWatchDog WatchDog
        {
            get
            {
                return watchDog;
            }
        }

        #endregion

        #region IGNSSDevice Members

        /// <summary>
        /// Explicit implementation so the IGNSSDevice view returns the same control object, typed
        /// as IControlViewer.
        /// </summary>
        IControlViewer IGNSSDevice.Control
        {
            get
            {
                return controller.Control;
            }
        }

        #endregion

        /// <summary>
        /// Load almanac semaphore file.
        /// </summary>
        private void LoadAlmanac()
        {
            if (File.Exists(almanacPath))
            {
                try
                {
                    // The reader uses its default byte order, which has to match what
                    // SaveAlmanac's writer produces.
                    using (Stream s = File.OpenRead(almanacPath))
                    {
                        OrderedBinaryReader r = new OrderedBinaryReader(s);
                        // After reading, the change notification goes through a cast to
                        // Observation; if the observation is another type the cast throws and is
                        // logged like a read error.
                        controller.Observation.Almanac.ReadFrom(r);
                    }
                    ((Observation)controller.Observation).OnAlmanacChanged();
                }
                catch (Exception ex)
                {
                    // The almanac is left as far as it was read; the failure is only logged.
                    Log("Caught exception", ex.ToString(), EventType.Error);
                }
            }
        }

        /// <summary>
        /// Save almanac as semaphore file.
        /// </summary>
        private void SaveAlmanac()
        {
            // Errors opening or writing the file are logged, not rethrown, so a failed save does
            // not interrupt AlmanacChanged.
            try
            {
                using (Stream s = File.Open(almanacPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    OrderedBinaryWriter w = new OrderedBinaryWriter(s);
                    controller.Observation.Almanac.WriteTo(w);
                }
            }
            catch (Exception ex)
            {
                Log("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        public static void Log(string message, object detail, EventType eventType)
        {
            // Each call reports to the event log under "GNSS Oem6" and to the trace output; detail
            // is converted with ToString.
            EventLogger.TheEventLog.ReportEvent(logSource, message, detail.ToString(), eventType);
            Trace.WriteLine(string.Format("Oem6 LOG: {0} = {1} - {2} ", eventType, message, detail));
        }

        public Oem6Device Oem6Device
        {
            get { return controller.Oem6Device; }
        }

    }
}
