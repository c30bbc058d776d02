using System.Diagnostics.CodeAnalysis;

namespace Lorlerix.API
{
	/// <summary>
	/// The error level for a device.
	/// </summary>
	public enum ErrorLevelMode
	{
        /// <summary>
        /// Error level can not be calculated.
        /// </summary>
		Unknown,
        
        /// <summary>
        /// Alarm is disabled for the device.
        /// </summary>
		Disabled,
        
        /// <summary>
        /// The device is in good condition.
        /// </summary>
		Good,
        
        /// <summary>
        /// The device has hit a warning situation.
        /// </summary>
		Warning,
        
        /// <summary>
        /// The device is in an error condition.
        /// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "error")]
		Error,

        // Names used by 005: the same levels.
        Nominal = Good,
        Low = Warning,
        High = Error,
        Off = Disabled
	}
}
