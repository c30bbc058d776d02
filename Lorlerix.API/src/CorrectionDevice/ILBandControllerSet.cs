#region Import Namespaces
using System.Collections.Generic;
#endregion
namespace Lorlerix.API.CorrectionDevice{
    /// <summary>
    /// Encapsulate a set of Controllers.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "I would id collection, but didn't want to be different from everything else")]
    public interface ILBandControllerSet : IEnumerable<ILBandController>
    
    {
        /// <summary>
        /// How many controllers are in the set.
        /// </summary>
        int             Length          { get; }

        /// <summary>
        /// Returns the Ith member of the collection.
        /// </summary>
        /// <param name="i">The id within the controllers.</param>
        /// <returns>The controller at the specified location.  Throws a KeyNotFoundException if
        /// the id is invalid.</returns>
        ILBandController this[int i]    { get; }

        /// <summary>
        /// Returns the primary device in the set.  This should be the first device.  If the
        /// device is a demod, then this returns the same thing as PrimaryAPIConfig.
        /// </summary>
        ILBandController Primary{get;}

        /// <summary>
        /// Returns the device that manages station selection.  This has its STSelected and
        /// STNonSelected broadcasts fired whenever the station for this controller is changed
        /// by the user-selected method.  Users should not select any station but the one selected
        /// by this controller, and should select that station via this device alone.
        /// 
        /// This is almost always the primary device.
        /// </summary>
        IDemodulatorConfig PrimaryAPIConfig { get; }
    }
}
