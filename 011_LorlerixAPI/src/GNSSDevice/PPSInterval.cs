namespace Lorlerix.API.GNSSDevice
{
    /// <summary>
    /// PPS period, with Off first so it is the default.
    /// </summary>
    public enum PPSInterval
    {

        Off,
        msec100,
        msec200,
        msec500,
        sec1,
        sec2,
        sec5,
        sec10

    }

}
