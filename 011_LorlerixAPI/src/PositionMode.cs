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
        RTK

    }

}
