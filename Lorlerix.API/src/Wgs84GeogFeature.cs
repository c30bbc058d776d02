namespace Lorlerix.API
{
    /// <summary>
    /// Represents the WGS84 Geographical Coordinate of a position
    /// </summary>
    public class WGS84GeogFeature : GeogFeature
    {
        /// <summary>
        /// The Id used by WGS84GeogPosition features
        /// </summary>
        private const int WGS84GeogID = 102;
        /// <summary>
        /// Constructs a WGS84GeogFeature with empty values
        /// </summary>
        public WGS84GeogFeature() : base(WGS84GeogID, "WGS84 Geographical Coordinate")
        {
        }
    }
}
