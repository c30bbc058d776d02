namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// Unknown means not yet read from the device; None means no PPP solution is in use.
    /// </summary>
    public enum PPPSolutionType
    {

        Unknown,
        None,
        Apex,
        Ultra

    }

}
