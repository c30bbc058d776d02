/*
 * Wraps an IControl so that its configuration items and parser output can be used from another
 * thread. The constructor subscribes to the control's parser output and wraps each of the
 * control's sub-items in a threaded wrapper, giving each the same device timer and local timer.
 * When an item appears on both interfaces, the IControl property and the explicit IControlViewer
 * property return the same wrapper, except PPS, which the viewer side reports as null. Parser
 * blocks raised by the control are copied and queued on the local timer, then passed from there to
 * this class's own subscribers. UpdateNMEAInterval is the only call forwarded straight to the
 * wrapped control.
 */
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Implement the <see cref="IControlViewer"/> interface in a multi-threaded fashion.
    /// </summary>
    public class ThreadedControl : IControl, IControlViewer
    {
        /// <summary>
        /// Subscriber list for this class's own ParserOutput event, kept apart from the wrapped
        /// control's event, which only HandleControlParserOutput listens to. It starts as null,
        /// meaning no subscribers, and SendParserBlock checks for that.
        /// </summary>
        private ParserBlockHandler bs = null;
        /// <summary>
        /// The wrapped control: every wrapper below is built around one of its sub-items, and
        /// UpdateNMEAInterval calls it directly.
        /// </summary>
        private IControl control;
        /// <summary>
        /// Wraps control.Device and is handed out as IDeviceDirect through IControl and as
        /// IDeviceListener through IControlViewer.
        /// </summary>
        private ThreadedDeviceDirect deviceDirect;
        /// <summary>
        /// Each item wrapper below is created once in the constructor from the matching item of the
        /// wrapped control and is never replaced, so repeated property reads return the same
        /// instance.
        /// </summary>
        private ThreadedDataItemConfig<Degree> pvtElevMask;
        private ThreadedDataItemConfig<Degree> trackingElevMask;
        private ThreadedDataItemConfig<Degree> psrElevMask;
        private ThreadedDataItemConfig<Degree> pppElevMask;
        private ThreadedDataItemConfig<double> dopMask;
        private ThreadedDataItemConfig<int> snrMask;
        private ThreadedDataItemConfig<int> precision;
        private ThreadedDataItemConfig<uint> dqi;
        private ThreadedDataItemConfig<string> accessCode;
        private ThreadedDataItemConfig<PPPSolutionType> pppType;
        private ThreadedDataItemConfig<string> pvtMode;
        private ThreadedDataItemConfig<string> sbasMode;
        private ThreadedDataItemConfig<string> rtkEnabled;
        private ThreadedDataItemConfig<string> com2DataInOut;
        private ThreadedDataItemConfig<string> rtcmv2Compatibility;
        private ThreadedDataItemConfig<string> com1BaudRate;
        private ThreadedDataItemConfig<string> com2BaudRate;
        private ThreadedDataItemConfig<string> nmeaMsg;
        private ThreadedDataItemConfig<Degree> headingOffset;
        private ThreadedDataItemConfig<uint> constellationChannel;
        /// <summary>
        /// PPS, ports and observation control use their own threaded wrapper types instead of
        /// ThreadedDataItemConfig, but they take the same two timers.
        /// </summary>
        private ThreadedPPSParametersConfig pps;
        private ThreadedPortsConfig ports;
        private ThreadedObsControl obsControl;

        /// <summary>
        /// Acts as the local thread: HandleControlParserOutput queues onto it, so SendParserBlock,
        /// and with it every ParserOutput subscriber, runs in this timer's context.
        /// </summary>
        private Timer localThread;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadedControl"/> class.
        /// </summary>
        /// <param name="_control">The control.</param>
        /// <param name="deviceTimer">The device timer.</param>
        /// <param name="localTimer">The local timer.</param>
        public ThreadedControl(IControl _control, Timer deviceTimer, Timer localTimer)
        {
            // Store
            localThread = localTimer;
            // The control must be stored before the subscription and the wrapper construction
            // below, because all of them read it through this field.
            control = _control;

            // Subscribe
            control.ParserOutput += new ParserBlockHandler(HandleControlParserOutput);

            // create threaded versions
            deviceDirect = new ThreadedDeviceDirect(control.Device, deviceTimer, localTimer);
            // Every wrapper takes its arguments in the same order: the source item, then
            // deviceTimer, then localTimer.
            pvtElevMask = new ThreadedDataItemConfig<Degree>(control.PvtElevMask, deviceTimer, localTimer);
            trackingElevMask = new ThreadedDataItemConfig<Degree>(control.TrackingElevMask, deviceTimer, localTimer);
            psrElevMask = new ThreadedDataItemConfig<Degree>(control.PSRElevMask, deviceTimer, localTimer);
            pppElevMask = new ThreadedDataItemConfig<Degree>(control.PPPElevMask, deviceTimer, localTimer);
            dopMask = new ThreadedDataItemConfig<double>(control.DOPMask, deviceTimer, localTimer);
            snrMask = new ThreadedDataItemConfig<int>(control.SNRMask, deviceTimer, localTimer);
            precision = new ThreadedDataItemConfig<int>(control.Precision, deviceTimer, localTimer);
            accessCode = new ThreadedDataItemConfig<string>(control.AccessCode, deviceTimer, localTimer);
            pppType = new ThreadedDataItemConfig<PPPSolutionType>(control.PPPType, deviceTimer, localTimer);
            pvtMode = new ThreadedDataItemConfig<string>(control.PVTMode, deviceTimer, localTimer);
            dqi = new ThreadedDataItemConfig<uint>(control.DQI, deviceTimer, localTimer);
            sbasMode = new ThreadedDataItemConfig<string>(control.SBASMode, deviceTimer, localTimer);
            // RTKEnabled and the COM settings exist only on IControlViewer.
            rtkEnabled = new ThreadedDataItemConfig<string>(control.RTKEnabled, deviceTimer, localTimer);
            pps = new ThreadedPPSParametersConfig(control.PPS, deviceTimer, localTimer);
            ports = new ThreadedPortsConfig(control.Port, deviceTimer, localTimer);
            obsControl = new ThreadedObsControl(control.ObsControl, deviceTimer, localTimer);
            com2DataInOut = new ThreadedDataItemConfig<string>(control.Com2DataInOut, deviceTimer, localTimer);
            rtcmv2Compatibility = new ThreadedDataItemConfig<string>(control.RTCMv2Compatibility, deviceTimer, localTimer);
            com1BaudRate = new ThreadedDataItemConfig<string>(control.COM1BaudRate, deviceTimer, localTimer);
            com2BaudRate = new ThreadedDataItemConfig<string>(control.COM2BaudRate, deviceTimer, localTimer);
            nmeaMsg = new ThreadedDataItemConfig<string>(control.NmeaMsg, deviceTimer, localTimer);
            headingOffset = new ThreadedDataItemConfig<Degree>(control.HeadOffset, deviceTimer, localTimer);
            constellationChannel = new ThreadedDataItemConfig<uint>(control.ConstellationChannel, deviceTimer, localTimer);

        }

        /// <summary>
        /// Runs on whatever thread the wrapped control raises ParserOutput on. A new ParserBlock is
        /// built from the incoming block and queued to SendParserBlock on the local timer, so
        /// subscribers never receive the instance the control raised, and they run in the local
        /// thread's context.
        /// </summary>
        private void HandleControlParserOutput(ParserBlock block)
        {
            // Queue for delegation
            localThread.Call<ParserBlock>(SendParserBlock, new ParserBlock(block));
        }

        /// <summary>
        /// Occurs when parser output available.
        /// </summary>
        public event ParserBlockHandler ParserOutput
        {
            // Synchronized makes add and remove lock on this instance, so subscriptions from
            // different threads at the same time cannot lose an update to bs.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { bs += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { bs -= value; }

        }
        /// <summary>
        /// Thread only.
        /// Trigger the event.
        /// </summary>
        public void SendParserBlock(ParserBlock block)
        {
            // Delegates are immutable, so reading bs into a local once means an unsubscribe on
            // another thread between the null check and the call cannot make the call fail. A
            // handler removed at that moment may still receive this one block.
            ParserBlockHandler e = bs;
            if (e != null) e(block);
        }

        /// <summary>
        /// Updates the NMEA interval.
        /// Local thread only.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="ports">The ports.</param>
        /// <param name="interval">The interval.</param>
        /// <remarks>
        /// Don't actually have to thread proxy here.
        /// This method sends requests from local thread, resulting in the threaded port and control being invoked
        /// As the node is shared, message receptions will be thread delegated in correct context nonetheless.
        /// But rather be safe from updates to the Node types.
        /// </remarks>
        public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
        {
            // Forwarded on the caller's thread with no queuing, and the ports argument is passed
            // through exactly as given.
            control.UpdateNMEAInterval(port, ports, interval);
        }


        /// <summary>
        /// The IControl properties return the threaded wrappers typed as IDataItemConfig, so
        /// callers never touch the wrapped control's own items through this class.
        /// </summary>
        public IDataItemConfig<IXMETRA.Degree> PvtElevMask
        {
            get { return pvtElevMask; }
        }
        public IDataItemConfig<IXMETRA.Degree> TrackingElevMask
        {
            get { return trackingElevMask; }
        }
        public IDataItemConfig<IXMETRA.Degree> PSRElevMask
        {
            get { return psrElevMask; }
        }
        public IDataItemConfig<IXMETRA.Degree> PPPElevMask
        {
            get { return pppElevMask; }
        }
        public IDataItemConfig<double> DOPMask
        {
            get { return dopMask; }
        }
        public IDataItemConfig<int> SNRMask
        {
            get { return snrMask; }
        }
        public IDataItemConfig<int> Precision
        {
            get { return precision; }
        }
        public IDataItemConfig<uint> DQI
        {
            get { return dqi; }
        }
        public IDataItemConfig<string> AccessCode
        {
            get { return accessCode; }
        }
        /// <summary>
        /// Handed out as IDeviceDirect here and as IDeviceListener through IControlViewer; both are
        /// the same deviceDirect instance.
        /// </summary>
        public IDeviceDirect Device
        {
            get { return deviceDirect; }
        }
        /// <summary>
        /// Port and PPS return the dedicated threaded wrappers built from control.Port and
        /// control.PPS.
        /// </summary>
        public IPortsConfig Port
        {
            get { return ports; }
        }
        public IPPSParametersConfig PPS
        {
            get { return pps; }
        }
        /// <summary>
        /// ObsControl is exposed only through IControl; IControlViewer has no matching member in
        /// this class.
        /// </summary>
        public IObsControl ObsControl
        {
            get { return obsControl; }
        }
        public IDataItemConfig<string> PVTMode
        {
            get { return pvtMode; }
        }
        public IDataItemConfig<string> SBASMode
        {
            get { return sbasMode; }
        }
        public IDataItemConfig<PPPSolutionType> PPPType
        {
            get { return pppType; }
        }
        public IDataItemConfig<string> NmeaMsg
        {
            get { return nmeaMsg; }
        }
        public IDataItemConfig<Degree> HeadOffset
        {
            get { return headingOffset; }
        }
        public IDataItemConfig<uint> ConstellationChannel
        {
            get { return constellationChannel; }
        }

        /// <summary>
        /// Explicit IControlViewer members can be reached only through an IControlViewer reference.
        /// They return the same wrapper objects as the IControl properties above, typed as
        /// IDataItem.
        /// </summary>
        IDataItem<Degree> IControlViewer.PvtElevMask
        {
            get { return pvtElevMask; }
        }
        IDataItem<Degree> IControlViewer.TrackingElevMask
        {
            get { return trackingElevMask; }
        }
        IDataItem<Degree> IControlViewer.PSRElevMask
        {
            get { return psrElevMask; }
        }
        IDataItem<Degree> IControlViewer.PPPElevMask
        {
            get { return pppElevMask; }
        }
        IDataItem<double> IControlViewer.DOPMask
        {
            get { return dopMask; }
        }
        IDataItem<int> IControlViewer.SNRMask
        {
            get { return snrMask; }
        }
        IDataItem<int> IControlViewer.Precision
        {
            get { return precision; }
        }
        IDataItem<uint> IControlViewer.DQI
        {
            get { return dqi; }
        }
        IDataItem<string> IControlViewer.AccessCode
        {
            get { return accessCode; }
        }
        IDataItem<PPPSolutionType> IControlViewer.PPPType
        {
            get { return pppType; }
        }
        IDataItem<string> IControlViewer.PVTMode
        {
            get { return pvtMode; }
        }
        IDataItem<string> IControlViewer.SBASMode
        {
            get { return sbasMode; }
        }
        /// <summary>
        /// RTKEnabled has no IControl property here, so its wrapper is reachable only through the
        /// viewer interface.
        /// </summary>
        IDataItem<string> IControlViewer.RTKEnabled
        {
            get { return rtkEnabled; }
        }
        /// <summary>
        /// The same deviceDirect wrapper as IControl.Device, seen through its IDeviceListener
        /// interface.
        /// </summary>
        IDeviceListener IControlViewer.Device
        {
            get { return deviceDirect; }
        }
        /// <summary>
        /// The same ports wrapper as IControl.Port, typed as IPorts.
        /// </summary>
        IPorts IControlViewer.Port
        {
            get { return ports; }
        }
        /// <summary>
        /// Returns null rather than the pps wrapper, so viewer callers get no PPS item, while
        /// IControl.PPS returns the wrapper.
        /// </summary>
        IPPSParameters IControlViewer.PPS
        {
            get { return null; }
        }
        /// <summary>
        /// Com2DataInOut, RTCMv2Compatibility and the two baud-rate items are reachable only
        /// through these viewer members, even though their wrappers are built in the constructor
        /// like the others.
        /// </summary>
        IDataItem<string> IControlViewer.Com2DataInOut
        {
            get
            {
                return com2DataInOut;
            }
        }
        IDataItem<string> IControlViewer.RTCMv2Compatibility
        {
            get
            {
                return rtcmv2Compatibility;
            }
        }
        IDataItem<string> IControlViewer.COM1BaudRate
        {
            get
            {
                return com1BaudRate;
            }
        }
        IDataItem<string> IControlViewer.COM2BaudRate
        {
            get
            {
                return com2BaudRate;
            }
        }
        /// <summary>
        /// NmeaMsg, HeadOffset and ConstellationChannel also appear on IControl above; these return
        /// the same wrapper instances.
        /// </summary>
        IDataItem<string> IControlViewer.NmeaMsg
        {
            get
            {
                return nmeaMsg;
            }
        }
        IDataItem<Degree> IControlViewer.HeadOffset
        {
            get
            {
                return headingOffset;
            }
        }
        IDataItem<uint> IControlViewer.ConstellationChannel
        {
            get
            {
                return constellationChannel;
            }
        }
    }
}
