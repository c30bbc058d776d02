/*
 * Combines child status monitors into one error level: the worst level among the enabled children.
 * It logs the change and raises StatusChange whenever that level changes. Child status and enabled
 * changes arrive through subscriptions made in AddMonitor and trigger a recount. The GNSS classes
 * below build fixed sets of child monitors in their constructors. StartAll wires them to a device
 * controller and connection details, Cycle polls the communication monitors, and Stop tears
 * everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlerix.API.Logging;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class StatusMonitorSet : IStatusMonitorManagement
    {
        public StatusMonitorSet()
        {
            StatusName = "Status monitor set";
        }

        /// <summary>
        /// Each child is unsubscribed before it is stopped, so changes it raises while stopping do
        /// not reach this set. The overall errorLevel is left as it was.
        /// </summary>
        public virtual void Stop()
        {
            foreach (IStatusMonitorManagement slave in monitors)
            {
                slave.StatusChange -= OnStatusChanged;
                slave.EnabledChange -= OnEnabledChanged;
                slave.Stop();
            }
            monitors.Clear();
        }

        /// <summary>
        /// Returns the live list itself; adding to it directly skips the event subscriptions and
        /// the level update that AddMonitor performs.
        /// </summary>
        public ICollection<IStatusMonitorManagement> Monitors { get { return monitors; } }

        public IStatusMonitor this[int index]
        {
            get { return monitors[index];  }
        }

        public void AddMonitor(IStatusMonitorManagement monitor)
        {
            // The Contains check keeps a monitor from being added or subscribed twice.
            if (!monitors.Contains(monitor))
            {
                monitors.Add(monitor);
                monitor.StatusChange += OnStatusChanged;
                monitor.EnabledChange += OnEnabledChanged;
                UpdateLevel(monitor);
            }
        }

        public void RemoveMonitor(IStatusMonitorManagement monitor)
        {
            if (monitors.Contains(monitor))
            {
                monitor.StatusChange -= OnStatusChanged;
                monitor.EnabledChange -= OnEnabledChanged;
                monitors.Remove(monitor);
                // Recomputes from the remaining monitors, so removing the worst one can lower the
                // overall level.
                UpdateLevel(monitor);
            }
        }

        public event MonitorChangeHandler StatusChange;

        public event MonitorChangeHandler EnabledChange;

        public IEventLog Logger { get; set; }

        public string StatusName { get; set; }

        public string StatusReport
        {
            get
            {
                // Produces, for example, "Set report: " followed by one CRLF-separated line per
                // child, such as "NMEA - ...".
                string report = StatusName + " report: ";
                foreach (IStatusMonitor monitor in monitors)
                    report += "\r\n" + monitor.StatusName + " - " + monitor.StatusReport;
                return report;
            }
        }

        public ErrorLevelMode ErrorLevel { get { return errorLevel; } }

        /// <summary>
        /// Despite the local's name, this returns true as soon as any child is enabled, and false
        /// when none are or the set is empty.
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool allDisabled = false;
                for (int index = 0; !allDisabled && index < monitors.Count; index++)
                    allDisabled = allDisabled || monitors[index].Enabled;
                return allDisabled;
            }
        }

        /// <summary>
        /// Levels are rated Good 0, Unknown 1, Warning 2, Error 3, Disabled 4, so the highest
        /// rating is the worst level. An enabled child reporting Disabled therefore outranks all
        /// others.
        /// </summary>
        private static Dictionary<ErrorLevelMode, int> toRating = InitToRating();
        private static Dictionary<int, ErrorLevelMode> toMode = InitToMode();

        /// <summary>
        /// Starting at Error means the first AddMonitor logs and fires StatusChange unless the
        /// worst enabled level is already Error.
        /// </summary>
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;
        private List<IStatusMonitorManagement> monitors = new List<IStatusMonitorManagement>();

        private static Dictionary<ErrorLevelMode, int> InitToRating()
        {
            Dictionary<ErrorLevelMode, int> map = new Dictionary<ErrorLevelMode, int>();
            map[ErrorLevelMode.Good] = 0;
            map[ErrorLevelMode.Unknown] = 1;
            map[ErrorLevelMode.Warning] = 2;
            map[ErrorLevelMode.Error] = 3;
            map[ErrorLevelMode.Disabled] = 4;
            return map;
        }

        private static Dictionary<int, ErrorLevelMode> InitToMode()
        {
            Dictionary<int, ErrorLevelMode> map = new Dictionary<int, ErrorLevelMode>();
            map[0] = ErrorLevelMode.Good;
            map[1] = ErrorLevelMode.Unknown;
            map[2] = ErrorLevelMode.Warning;
            map[3] = ErrorLevelMode.Error;
            map[4] = ErrorLevelMode.Disabled;
            return map;
        }

        private void UpdateLevel(IStatusMonitor updated)
        {
            // Starting from Good means an empty or fully disabled set rates Good. For example,
            // children at Warning (enabled) and Error (disabled) give rating 2, which is Warning.
            int rating = toRating[ErrorLevelMode.Good];
            foreach (IStatusMonitor monitor in monitors)
            {
                if (monitor.Enabled)
                {
                    // A level missing from the map throws KeyNotFoundException here.
                    int monitorRating = toRating[monitor.ErrorLevel];
                    if (rating < monitorRating)
                        rating = monitorRating;
                }
            }
            ErrorLevelMode updatedLevel = toMode[rating];
            if (updatedLevel != errorLevel)
            {
                errorLevel = updatedLevel;
                Log("Status change", "Overall status now " + errorLevel.ToString(), errorLevel);
                FireEvent(StatusChange);
            }
        }

        protected void Log(string message, string details, ErrorLevelMode newMode)
        {
            // Logging is optional; with no Logger set, changes are only signalled through the
            // events.
            if (Logger == null)
                return;
            EventType severity = Utils.ModeToType(newMode);
            Logger.Add(new EventReport(message, severity, StatusName, details));
        }

        private void OnStatusChanged(IStatusMonitor monitor)
        {
            // Only enabled children get their own log entry, but the overall level is recomputed
            // either way.
            if (monitor.Enabled)
                Log("Status change", monitor.StatusName + " now " + monitor.ErrorLevel.ToString(), monitor.ErrorLevel);
            UpdateLevel(monitor);
        }

        private void OnEnabledChanged(IStatusMonitor monitor)
        {
            UpdateLevel(monitor);
            // EnabledChange is raised for every child enable change, even when the set's own
            // Enabled value does not change.
            FireEvent(EnabledChange);
        }

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            MonitorChangeHandler handler = eventToFire;
            if (handler != null)
                handler(this);
        }
    }

}namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// The four common monitors are created and added in the constructor, so the set's level tracks
    /// them before StartAll runs.
    /// </summary>
    public abstract class GNSSStatusMonitorBase : Tools.StatusMonitor.StatusMonitorSet
    {
        public GNSSStatusMonitorBase()
        {
            NMEAMonitor = new Tools.StatusMonitor.NMEAMonitor();
            NMEAMonitor.Thresholds.Update(20, 30, 300);
            AddMonitor(NMEAMonitor);

            RawMonitor = new Tools.StatusMonitor.CommsMonitor();
            RawMonitor.Thresholds.Update(20, 30, 300);
            AddMonitor(RawMonitor);

            SVCountMonitor = new Tools.StatusMonitor.RangedValueMonitor();
            SVCountMonitor.HighErrorLowGood = false;
            SVCountMonitor.Thresholds.Update(5, 3, 0);
            AddMonitor(SVCountMonitor);

            PositionMonitor = new Tools.StatusMonitor.PositionMonitor();
            PositionMonitor.Thresholds.Update(5, 15, 300);
            AddMonitor(PositionMonitor);
        }

        /// <summary>
        /// Detaches from the measurement event before stopping the named monitors. base.Stop then
        /// stops each child again, because they are still in the list, and clears the list. After
        /// Stop the monitor properties are null, so StartAll or Cycle would throw.
        /// </summary>
        public override void Stop()
        {
            if (gnss != null)
                gnss.Observation.MeasChanged -= MeasChanged;
            NMEAMonitor.Stop(); NMEAMonitor = null;
            RawMonitor.Stop(); RawMonitor = null;
            SVCountMonitor.Stop(); SVCountMonitor = null;
            PositionMonitor.Stop(); PositionMonitor = null;
            base.Stop();
        }

        public Tools.StatusMonitor.NMEAMonitor NMEAMonitor { get; private set; }
        public Tools.StatusMonitor.CommsMonitor RawMonitor { get; private set; }
        public Tools.StatusMonitor.PositionMonitor PositionMonitor { get; private set; }
        public Tools.StatusMonitor.RangedValueMonitor SVCountMonitor { get; private set; }

        /// <summary>
        /// Stores the controller so Stop can unsubscribe from it. Calling StartAll twice subscribes
        /// MeasChanged twice.
        /// </summary>
        public virtual void StartAll(IGNSSDeviceController gnss, Device.IConnectivity connections)
        {
            this.gnss = gnss;
            this.gnss.Observation.MeasChanged += MeasChanged;
            NMEAMonitor.Start(connections.Host, connections.PrimaryDataPort);
            RawMonitor.Start(connections.Host, connections.SecondaryDataPort);
            PositionMonitor.Observation = gnss.Observation;
            PositionMonitor.Start();
            SVCountMonitor.Start(0);
        }

        /// <summary>
        /// Only the two communication monitors are cycled; the satellite-count monitor is fed by
        /// MeasChanged.
        /// </summary>
        public virtual void Cycle()
        {
            NMEAMonitor.Cycle();
            RawMonitor.Cycle();
        }

        /// <summary>
        /// Sums satellites across the groups present, and a null group counts as zero. For example,
        /// GPS 8, GLONASS 6 and Other null give 14.
        /// </summary>
        private void MeasChanged(IXMETRA.GNSS.IGNSSMeasSet meas)
        {
            int nMonitoredSV = 0;
            if (meas.Glonass != null)
                nMonitoredSV += meas.Glonass.SV.NmrSV;
            if (meas.GPS != null)
                nMonitoredSV += meas.GPS.SV.NmrSV;
            if (meas.Other != null)
                nMonitoredSV += meas.Other.NmrSV;
            SVCountMonitor.MonitoredValue = nMonitoredSV;
        }

        private IGNSSDeviceController gnss;
    }

    public class GNSSStatusMonitor : GNSSStatusMonitorBase
    {
        public GNSSStatusMonitor()
        {
            // Adds a control monitor on top of the four base monitors; StartAll attaches it to the
            // controller's Control.Device.
            ControlMonitor = new Tools.StatusMonitor.DeviceDirectMonitor();
            ControlMonitor.Thresholds.Update(30, 30, 300);
            AddMonitor(ControlMonitor);
        }

        public Tools.StatusMonitor.DeviceDirectMonitor ControlMonitor { get; private set; }
        public override void StartAll(IGNSSDeviceController gnss, Device.IConnectivity connections)
        {
            // The base monitors start first, then the control monitor.
            base.StartAll(gnss, connections);
            ControlMonitor.Device = gnss.Control.Device;
            ControlMonitor.Start();
        }

        public override void Stop()
        {
            // The control monitor is stopped and cleared before the base teardown, which then
            // stops every child still in the list.
            ControlMonitor.Stop(); ControlMonitor = null;
            base.Stop();
        }
    }

    public class RemoteGNSSStatusMonitor : GNSSStatusMonitorBase
    {
        public RemoteGNSSStatusMonitor()
        {
            ControlMonitor = new Tools.StatusMonitor.CommsMonitor();
            ControlMonitor.StatusName = "Config Port";
            ControlMonitor.Thresholds.Update(30, 30, 300);
            AddMonitor(ControlMonitor);

            RemoteLinkMonitor = new Tools.StatusMonitor.WatchDogStatusMonitor();
            RemoteLinkMonitor.StatusName = "Remote Link";
            RemoteLinkMonitor.Thresholds.Update(30, 30, 300);
            // Enabled is set before AddMonitor, so this monitor counts toward the overall level
            // from the first UpdateLevel.
            RemoteLinkMonitor.Enabled = true;
            AddMonitor(RemoteLinkMonitor);
        }

        public Tools.StatusMonitor.CommsMonitor ControlMonitor { get; private set; }
        public Tools.StatusMonitor.WatchDogStatusMonitor RemoteLinkMonitor { get; private set; }

        public override void StartAll(IGNSSDeviceController gnss, Device.IConnectivity connections)
        {
            base.StartAll(gnss, connections);
            // The config-port monitor starts after the base monitors and uses the same host as the
            // data ports.
            ControlMonitor.Start(connections.Host, connections.ConfigPort);
            RemoteLinkMonitor.WatchDog = gnss.WatchDog;
            RemoteLinkMonitor.Start();
        }

        public override void Stop()
        {
            // The two remote monitors are stopped before the base teardown, which then stops every
            // child still in the list.
            RemoteLinkMonitor.Stop(); RemoteLinkMonitor = null;
            ControlMonitor.Stop(); ControlMonitor = null;
            base.Stop();
        }

        public override void Cycle()
        {
            base.Cycle();
            // The config-port monitor is polled after the base NMEA and raw monitors.
            ControlMonitor.Cycle();
        }
    }
}
