/*
 * Status surface of a correction demodulator: signal lock, frame sync, access, format and service
 * codes, RTCM message types and geo-gating each pair a getter with a change event. Request methods
 * and a start/stop status monitor drive the device, and L-band messages and hardware-info changes
 * arrive as further events.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IDemodulator : ICorrectionDevice
    {

        bool SignalLock { get; }
        event DataUpdateHandler SignalLockChanged;

        bool FrameSync { get; }
        event DataUpdateHandler FrameSyncChanged;

        bool AccessEnabled { get; }
        event DataUpdateHandler AccessEnabledChanged;

        string NewFormatCode { get; }
        event DataUpdateHandler NewFormatCodeChanged;

        List<int> RTCMMessageTypes { get; }
        event DataUpdateHandler RTCMMessageTypesChanged;

        string ServiceCode { get; }
        event DataUpdateHandler ServiceCodeChanged;

        GeoGatingMode GeoGatingMode { get; }
        event DataUpdateHandler GeoGatingModeChanged;
        GeoGatingStatus GeoGatingStatus { get; }
        event DataUpdateHandler GeoGatingStatusChanged;
        /// <summary>
        /// LBandMessageReceived passes the sender and the message itself, unlike the
        /// DataUpdateHandler events above.
        /// </summary>
        event LBandMessageHandler LBandMessageReceived;
        event DataUpdateHandler HardwareInfoChanged;

        /// <summary>
        /// These return void, so through this interface a caller learns any outcome only from the
        /// properties and their events.
        /// </summary>
        void RequestDemodInfo();
        void RequestStatusInfo();
        void RequestAccessInfo();

        void StartStatusMonitor();
        void StopStatusMonitor();
        /// <summary>
        /// UserConfigurableBeams has no change event, unlike the other state here.
        /// </summary>
        ICollection<string> UserConfigurableBeams { get; }

    }

    /// <summary>
    /// A demodulator that can also be configured as a correction device.
    /// </summary>
    public interface IDemodulatorConfig : IDemodulator, ICorrectionDeviceConfig { }

}
