/*
 * PPP solution kinds; the PPP_ aliases share the first four values, and LEVELG continues after
 * PPP_ULTRA, so LEVELG is 4.
 */
namespace Lorlerix.API.GNSSDevice
{
    public enum PPPSolutionType
    {

        Unknown,
        None,
        Apex,
        Ultra,
        // Names used by 005 and 014.
        PPP_UNDEFINED = Unknown,
        PPP_NONE = None,
        PPP_FAST = Apex,
        PPP_ULTRA = Ultra,
        LEVELG,
        LEVELX,
        UltraTight,
        Xp2,
        Xp9,
        eVARIPOS

    }

}
