/*
 * Correction or positioning services a fix can be attributed to, as one flat list of values.
 */
namespace Lorlerix.API
{
    public enum PositionService
    {

        /// <summary>
        /// Unknown is value zero, so an unset service reads as Unknown.
        /// </summary>
        Unknown,
        Extra,
        Ultra,
        StandardPlus,
        Standard,
        External,
        Glonass,
        PVT2D,
        PVT3D,
        Apex,
        MF,
        HF,
        UHF,
        Standalone,
        Uncorrected,
        Apex2,
        Ultra2,
        Apex5,
        thirdParty,
        VerifyDP,
        Reserved1,
        Reserved2,
        FreeToAir,
        None,
        // Names used by 012, 005 and 014 (appended so stored values keep their meaning).
        StaticRTK,
        OceanPPP,
        DLP,
        MSS,
        HP_Q,
        HP,
        HP_L,
        Island,
        Island_L,
        Island_old,
        RTIFF,
        GPS_SPS,
        AnyService,
        UNAVAILABLE,
        /// <summary>
        /// Names that differ only in prefix or case, such as Ultra and PPP_ULTRA, are still
        /// distinct values.
        /// </summary>
        PPP,
        PPP_APEX,
        PPP_ULTRA,
        PPP_GLONASS_APEX,
        PPP_GLONASS_ULTRA,
        PPP_MultiGNSS,
        DIFFERENTIAL_GPS,
        DIFFERENTIAL_GPS_GLONASS,
        SBAS_L1,
        SBASdGPS,
        RTCM_SBAS_GPS,
        RTCM_SBAS_GLONASS,
        Negotiated_GPS,
        Negotiated_GPSGlonass,
        Negotiated_GPSGlonass_Compat,
        InvalidSolServiceNone,
        APS_APEX,
        APS_NO_CORRECTIONS,
        APS_PXPLUSGA,
        APS_UNARS_ONLY,
        APS_VAR_AA,
        APS_VAR_BOTH,
        APS_VAR_PX,
        APS_VAR_QZSS,
        APS_XCHANGE,
        /// <summary>
        /// UNKNOWN is the only alias here and equals Unknown, value 0, so a switch can't have
        /// separate cases for the two.
        /// </summary>
        UNKNOWN = Unknown

    }

}
