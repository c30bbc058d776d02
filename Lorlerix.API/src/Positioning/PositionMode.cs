namespace Lorlerix.API.Positioning
{
    /// <summary>
    /// Smaller set of modes than Lorlerix.API.PositionMode.
    /// </summary>
    public enum PositionMode
    {

        NoPosition,
        StandAlone,
        Differential,
        Precise

    }

}
