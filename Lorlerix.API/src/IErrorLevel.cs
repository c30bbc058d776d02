namespace Lorlerix.API
{
	/// <summary>
    /// Represents a class that has an error level, meaning that it can be checked to
    /// see if something is wrong, and that error can be represented in an illumination or monitor-like way.
	/// </summary>
	public interface IErrorLevel
	{
        /// <summary>
        /// Acknowledge the error, if there is one.  This means that future errors will
        /// be displayed, but the unacknowledged error will not.
        /// </summary>
        void Acknowledge();
	    /// <summary>
        /// The mode the error is reporting.
        /// </summary>
	    ErrorLevelMode Mode { get; }
	    /// <summary>
        /// Whether the error has been acknowledged.
        /// </summary>
        bool IsAcknowledged { get; }
	    /// <summary>
        /// Whether the selected error has been disabled.
        /// </summary>
        bool IsDisabled { get; }
    }
}
