/*
 * Station info for one type: lookup by UID plus nearby and full station ID lists, each with its
 * own change event.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IStationInfo : IStationLookup
    {

        ICollection<string> NearbyStationIDs { get; }
        event DataUpdateHandler NearbyStationIDsChanged;

        ICollection<string> AllStationIDs { get; }
        event DataUpdateHandler AllStationIDsChanged;

    }

}
