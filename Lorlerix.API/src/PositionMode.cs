namespace Lorlerix.API
{
    /// <summary>
    /// Kind of fix. Positioning.PositionMode is a smaller enum with the same name.
    /// </summary>
    public enum PositionMode
    {

        NoPosition,
        Standard, 
        StandAlone,
        Differential, 
        Precise,
        SBAS, 
        Uncorrected,
        Unknown,
        RTK_Fixed, 
        RTK_Float, 
        Apex, 
        Ultra, 
        RTK,
        // Names used by 012, 005 and 014. Another name for a fix kind above shares its value,
        // so a mode set under one name is read under the other.
        None = NoPosition,
        NONE = NoPosition,
        NoFix = NoPosition,
        No_Fix = NoPosition,
        Single = StandAlone,
        SINGLE = StandAlone,
        SPP = StandAlone,
        PSRDIFF = Differential,
        DPPS = Differential,
        MODE_DGPS = Differential,
        SBASNAV = SBAS,
        MODE_SBAS = SBAS,
        MODE_UNKNOWN = Unknown,
        MODE_RTK = RTK,
        LongBase_FIXED = RTK_Fixed,
        LongBase_FLOAT = RTK_Float,
        Error = 13,
        FloatSingleBasedVBS,
        IntegerFixedVBS,
        PPP,
        AVL = PPP,
        PPP_FIXD = PPP,
        PPPConv,
        PPP_CNVG = PPPConv,
        L1_FLOAT,
        MODE_CLIENT,
        MODE_ESTIMATED,
        MODE_NORMAL,
        UNAVAILABLE,
        WAAS,
        OMNISTAR

    }

}
