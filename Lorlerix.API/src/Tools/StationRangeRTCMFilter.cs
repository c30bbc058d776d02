/*
 * Accepts an RTCM message by comparing its header station ID with one fixed limit, in the
 * direction chosen by LimitType.
 */
using IXMETRA.IO.RTCM;

namespace Lorlerix.API.Tools
{
    public class StationRangeRTCMFilter : IRTCMFilter
    {
        public enum LimitType
        {
            Lower,
            LowerInclusive,
            UpperInclusive,
            Upper
        }

        private LimitType type;
        private int limit;

        public StationRangeRTCMFilter(int limit, LimitType limitType)
        {
            this.limit = limit;
            type = limitType;
        }

        #region IRTCMFilter Members

        public bool AcceptMessage(Message message)
        {
            // With limit 100, Lower accepts 101 and up, LowerInclusive 100 and up, UpperInclusive
            // up to 100, and Upper up to 99.
            switch (type)
            {
                case LimitType.Lower:
                    return (message.TheHeader.stationID > limit);
                case LimitType.LowerInclusive:
                    return (message.TheHeader.stationID >= limit);
                case LimitType.UpperInclusive:
                    return (message.TheHeader.stationID <= limit);
                case LimitType.Upper:
                    return (message.TheHeader.stationID < limit);
                default:
                    // An undefined LimitType value rejects every message.
                    return false;
            }
        }
        #endregion
    }
}
