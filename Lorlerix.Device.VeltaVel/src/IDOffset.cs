/*
 * Splits one receiver-wide satellite ID into a constellation and a 1-based ID within that
 * constellation, using fixed inclusive ranges that are checked in order.
 */
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
    public static class IDOffset
    {
        public const int MinGPS     = 1;
        public const int MinGlonass = 38;
        public const int MinGalileo = 71;
        public const int MinSBAS    = 120;

        /// <summary>
        /// The Max values are inclusive upper bounds, and the ranges leave gaps (62–70 and 107–119)
        /// that fall through to Unknown.
        /// </summary>
        private const int MaxGPS = 37;
        private const int MaxGlonass = 61;
        private const int MaxGalileo = 106;
        private const int MaxSBAS = 138;

        /// <summary>
        /// Return the satellite constellation and correct ID.
        /// </summary>
        /// <param name="id">The internal ID</param>
        /// <param name="realID">OUT parameter - the corrected ID</param>
        /// <param name="constellation">The constellation</param>
        public static void GetConstellation(int id, out int realID, out SVConstellation constellation)
        {
            if (id >= 1 && id <= MaxGPS)
            {
                // GPS IDs already start at 1, so they pass through unchanged.
                realID = id;
                constellation = SVConstellation.GPS;
                return;
            }

            if (id >= MinGlonass && id <= MaxGlonass)
            {
                constellation = SVConstellation.Glonass;
                // The range start maps to 1, so 38 becomes 1 and 61 becomes 24.
                realID = 1 + id - MinGlonass;
                return;
            }

            if (id >= MinGalileo && id <= MaxGalileo)
            {
                constellation = SVConstellation.Galileo;
                // For example, 71 becomes 1 and 106 becomes 36.
                realID = 1 + id - MinGalileo;
                return;

            }

            if (id >= MinSBAS && id <= MaxSBAS)
            {
                constellation = SVConstellation.SBAS;
                // For example, 120 becomes 1 and 138 becomes 19.
                realID = 1 + id - MinSBAS;
                return;

            }

            // Weirdness

            realID = 0;
            // IDs below 1, above 138, or in a gap end here with realID 0.
            constellation = SVConstellation.Unknown;
        }
    }
}
