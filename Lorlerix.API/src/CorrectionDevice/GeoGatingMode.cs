/*
 * Lists the geo-gating modes read through IDemodulator.GeoGatingMode; Unknown is value zero, so an
 * unset mode reads as Unknown.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public enum GeoGatingMode
    {
        Unknown,
        Onshore,
        Offshore,
        // Names used by 015.
        Disabled,
        Censor,
        Authorisation
    }
}
