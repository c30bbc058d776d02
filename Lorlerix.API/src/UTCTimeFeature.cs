namespace Lorlerix.API
{
    /// <summary>
    /// Represents the position UTC Time stamp of a position
    /// </summary>
    public class UTCTimeFeature : DateTimeFeature
    {
        /// <summary>
        /// The Id used by the UTC Time feature
        /// </summary>
        private const int UTCTimeID = 101;
        /// <summary>
        /// Constructs a UTCTimeFeature
        /// </summary>
        public UTCTimeFeature()
            : base(UTCTimeID, "UTC Time")
        {
        }
    }
}
