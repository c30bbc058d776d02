/*
 * Maps each station type name in StationTypes to the station info for that type.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IStationDatabase
    {

        ICollection<string> StationTypes { get; }    
        IStationInfo GetStationInfo(string type);

    }

}
