/*
 * Tracking states of a satellite; NotTracked is zero and is the default.
 */
namespace Lorlerix.API.Positioning
{
    public enum TrackingStatus
    {

        NotTracked,
        Searching,
        Syching,
        Tracked

    }

}
