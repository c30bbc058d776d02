/*
 * Writable extension of IGNSSDevice that exposes settings as separately named Config items, plus
 * configuration of one port at a time.
 */
using IXMETRA;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{

    public interface IGNSSDeviceControl : IGNSSDevice
    {

        /// <summary>
        /// Element types here don't all match IControl: PvtElevMaskConfig is double where IControl
        /// uses Degree, and SNRMaskConfig and PrecisionConfig are double where IControl uses int.
        /// </summary>
        IDataItemConfig<double> PvtElevMaskConfig { get; }
        IDataItemConfig<Degree> TrackingElevMaskConfig { get; }
        IDataItemConfig<Degree> PSRElevMaskConfig { get; }
        IDataItemConfig<Degree> PPPElevMaskConfig { get; }
        IDataItemConfig<double> DOPMaskConfig { get; }
        IDataItemConfig<double> SNRMaskConfig { get; }
        IDataItemConfig<double> PrecisionConfig { get; }
        /// <summary>
        /// Ports are picked by integer index here, not by name.
        /// </summary>
        IPortConfig GetPortConfig(int portIndex);
        IDataItemConfig<MarkerPolarity> EventMarkerConfig { get; }
        IDataItemConfig<string> AccessCodeConfig { get; }
        IDataItemConfig<string> SBASModeConfig { get; }
        IDataItemConfig<PPPSolutionType> PPPTypeConfig { get; }
        /// <summary>
        /// Precision and DQI keep plain names without the Config suffix; Precision is an int item,
        /// while PrecisionConfig holds a double.
        /// </summary>
        IDataItemConfig<int> Precision { get; }
        IDataItemConfig<uint> DQI { get; }

    }

}
