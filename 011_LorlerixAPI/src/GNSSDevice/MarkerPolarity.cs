namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Edge that marks an event or PPS pulse.
    /// </summary>
    public enum MarkerPolarity
    {

        RisingEdge, 
        FallingEdge

    }

}
