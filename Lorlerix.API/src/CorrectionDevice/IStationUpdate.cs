/*
 * Pushes a station's changes either overall or for one stream ID.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public interface IStationUpdate
    {

        void UpdateStation(IStation station);
        void UpdateStationForStream(string streamID, IStation station);

    }

}
