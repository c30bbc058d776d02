#region NameSpaces
//=============================================================================

using Lorlerix.API;
using IXMETRA.IO;
using Lorlerix.API.Device;
//=============================================================================
#endregion
namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Settings for the L-Band.  Includes the Tris and RTCM/NTRIP settings.
    /// </summary>
    public interface ILBandSettings
    {
        /// <summary>
        /// The number of LBand DSF controllers to create
        /// </summary>
        int ControlNmr { get; }
        /// <summary>
        /// The host of the LBand Router device.
        /// </summary>
        string ControlHost { get; }
        /// <summary>
        /// The port of the LBand Router device.
        /// </summary>
        string ControlPort { get; }
        /// <summary>
        /// The logging setting.
        /// </summary>
        string ControlLogging { get; }
        /// <summary>
        /// The controller type string.
        /// </summary>
        string ControlType { get; }

        /// <summary>
        /// After what age LBand is reported as an error.
        /// </summary>
        double LBandErrorAge { get; }

        /// <summary>
        /// After what age the LBand is reported as a warning.
        /// </summary>
        double LBandWarningAge { get; }
        /// <summary>
        /// The port setting for LBR1.
        /// </summary>
        string LBR1Port { get; }
    }//ILBandSettings

}
