/*
 * Satellite systems a constellation can belong to; GPS is zero and is the default.
 */
namespace Lorlerix.API.Positioning
{
    public enum ConstellationType
    {

        GPS,
        GLONASS,
        SBAS,
        Galileo

    }
}
