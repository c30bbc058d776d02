using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public delegate void GPSInfoHandler(GPSInfo info);
    public delegate void DataUpdateHandler();

    /// <summary>
    /// Tells which geoid model a separation value refers to.
    /// </summary>
    public enum GeoidModel
    {
        NotSet,
        IGS,
        User,
        Unknown,
        BesselUnknown
    };

    /// Represents a specific packet type encountered in a GPS stream.
    public interface GPSMessage
    {
        void Reset();
        /// <summary>
        /// True when the packet is a request and not a positioning update.
        /// </summary>
        bool IsQuery   // True and packet is a request, vs. a positioning update.
        {
            get;
        }

        IXMETRA.IO.Bytes Encode();

        /// <summary>
        /// This declaration hides object.GetType, so callers going through this interface get a
        /// string.
        /// </summary>
        String GetType();
    }
    

}// End of namespace Lorlerix
