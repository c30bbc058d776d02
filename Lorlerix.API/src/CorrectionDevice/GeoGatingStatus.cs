/*
 * Lists the geo-gating states read through IDemodulator.GeoGatingStatus, which is paired with the
 * GeoGatingStatusChanged event.
 */
namespace Lorlerix.API.CorrectionDevice
{
    public enum GeoGatingStatus
    {
        /// <summary>
        /// Disabled is value zero, so an unset status reads as Disabled rather than None.
        /// </summary>
        Disabled,
        OnshoreBoundaryCheck,
        OnshoreIsOnshore,
        OffshoreBoundaryCheck,
        OffshoreIsOffshore,
        PositionTooOld,
        // Names used by 012 and 015.
        None,
        Fail,
        Good,
        BadCensor,
        BadAuthorisation,
        BadAuthorisationNoSignal,
        ReceiverError
    }
}
