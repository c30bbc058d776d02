/*
 * Defines how a GNSS receiver's settings are exposed. IControlViewer gives read-only data items
 * for masks, ports, PPS, access code and modes. IControl hides the same names with configurable
 * items and adds observation control and NMEA interval updates. IGNSSDevice bundles the module,
 * watchdog, viewer, position and observation.
 */
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Members reuse IControlViewer names with IDataItemConfig types, so callers get the writable
    /// form through an IControl reference and the read-only one through IControlViewer.
    /// </summary>
    public interface IControl : IControlViewer
    {

        IDataItemConfig<Degree> PvtElevMask { get; }
        IDataItemConfig<Degree> TrackingElevMask { get; }
        IDataItemConfig<Degree> PSRElevMask { get; }
        IDataItemConfig<Degree> PPPElevMask { get; }
        IDataItemConfig<double> DOPMask { get; }
        IDataItemConfig<int> SNRMask { get; }
        IDataItemConfig<int> Precision { get; }
        IDataItemConfig<uint> DQI { get; }

        /// <summary>
        /// Device is IDeviceDirect here, so a controller can send messages, while the viewer only
        /// listens through IDeviceListener.
        /// </summary>
        IDeviceDirect Device { get; }
        IPortsConfig Port { get;}
        IPPSParametersConfig PPS { get; }
        IDataItemConfig<string> AccessCode { get; }
        IObsControl ObsControl { get; }
        /// <summary>
        /// RTKEnabled, Com2DataInOut, RTCMv2Compatibility, the COM baud rates and ParserOutput get
        /// no writable form here and stay in the viewer only.
        /// </summary>
        IDataItemConfig<string> PVTMode { get; }
        IDataItemConfig<string> SBASMode { get; }
        IDataItemConfig<PPPSolutionType> PPPType { get; }
        IDataItemConfig<string> NmeaMsg { get; }
        IDataItemConfig<Degree> HeadOffset { get; }

        /// <summary>
        /// The port set is passed in explicitly, alongside the port name and the interval as
        /// strings.
        /// </summary>
        void UpdateNMEAInterval(string port, IPortsConfig ports, string interval);

        IDataItemConfig<uint> ConstellationChannel { get; }

    }

    /// <summary>
    /// Element types differ by setting: elevation masks and heading offset use Degree, DOP uses
    /// double, SNR and precision use int, and DQI uses uint.
    /// </summary>
    public interface IControlViewer
    {

        IDataItem<Degree> PvtElevMask { get; }
        IDataItem<Degree> TrackingElevMask { get; }
        IDataItem<Degree> PSRElevMask { get; }
        IDataItem<Degree> PPPElevMask { get; }
        IDataItem<double> DOPMask { get; }
        IDataItem<int> SNRMask { get; }
        IDataItem<int> Precision { get; }
        IDataItem<uint> DQI { get; }

        IDeviceListener Device { get; }
        event ParserBlockHandler ParserOutput;
        IPorts Port { get; }
        IPPSParameters PPS { get; }
        IDataItem<string> AccessCode { get; }
        IDataItem<PPPSolutionType> PPPType { get; }
        IDataItem<string> NmeaMsg { get; }
        IDataItem<Degree> HeadOffset { get; }

        IDataItem<string> PVTMode { get; }
        IDataItem<string> SBASMode { get; }
        IDataItem<string> RTKEnabled { get; }
        IDataItem<string> Com2DataInOut { get; }
        IDataItem<string> RTCMv2Compatibility { get; }
        IDataItem<string> COM1BaudRate { get; }
        IDataItem<string> COM2BaudRate { get; }

        IDataItem<uint> ConstellationChannel { get; }

    }

    /// <summary>
    /// IGNSSDevice exposes the read-only control view; IGNSSDeviceController hides Control with the
    /// writable IControl.
    /// </summary>
    public interface IGNSSDevice
    {

        IOemSixModuleInformation Module { get; }
        IWatchDog WatchDog { get; }
        IControlViewer Control { get; }
        IPosition Position { get; }
        IObservation Observation { get; }

    }

}
