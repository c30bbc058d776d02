namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Interface of the Device status.
    /// </summary>
    public interface ILBandStatus : ILBandMessage{
        /// <summary>
        /// The number of alarms.
        /// </summary>
        int NmrAlarms{ get; }
        
        /// <summary>
        /// Returns the quality percentage.
        /// </summary>
        double QualityPercent { get; }
        
        /// <summary>
        /// Returns a description of the quality level as a string.
        /// </summary>
        string QualityDescription { get; }

        /// <summary>
        /// AUTO Error or Warning
        /// </summary>
        bool IsError { get; }
        /// <summary>
        /// IF True it is a warning
        /// </summary>
        bool IsWarning { get; }
        /// <summary>
        /// IF True All is well
        /// </summary>
        bool IsGood { get; }//Connected, No alarms

        /// <summary>
        /// Returns the description of alarm i, where i runs from 0 to NmrAlarms - 1.
        /// </summary>
        string GetAlarmDescription(int i);

        /// <summary>
        /// Frame sync, signal lock and geo-gating state reported by the device.
        /// </summary>
        bool FrameSynch         { get; }
        bool SignalLock         { get; }
        GeoGatingMode GeoGatingMode{get;}
        GeoGatingStatus GeoGatingStatus{get;}
    }//ILBandStatus
}
