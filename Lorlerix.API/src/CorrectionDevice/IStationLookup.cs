/*
 * Finds a station by its string UID; StationChanged passes the UID of the station that changed.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public interface IStationLookup
    {

        IStation GetStation(string uid);
        event KeyedDataUpdateHandler<string> StationChanged;

    }

}
